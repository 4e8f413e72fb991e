/*
 * Thread-safe, duplicate-free first-in first-out list; a lazily created shared instance exists for
 * each item type, and ObservableQueue builds on this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PowerPointConverter4Quamefen {
  internal class Queue<T> where T : IQueueItem {
    private static readonly Lazy<Queue<T>> lazy = new Lazy<Queue<T>>(() => new Queue<T>());
    private readonly List<T> _queue = new List<T>();

    public static Queue<T> Instance => Queue<T>.lazy.Value;

    public Queue() {
    }

    /// <summary>
    /// Count and IsEmpty read without the lock, so they may be stale while other threads enqueue or
    /// dequeue.
    /// </summary>
    public int Count => this._queue.Count;

    public bool IsEmpty => this._queue.Count == 0;

    public void Clear() {
      lock (this._queue)
        this._queue.Clear();
    }

    public T Remove(T item) {
      if (item == null)
        throw new ArgumentNullException(nameof (item));
      lock (this._queue) {
        if (item != null)
          this._queue.Remove(item);
        return item;
      }
    }

    public virtual bool Enqueue(T item) {
      if (item == null)
        throw new ArgumentNullException(nameof (item));
      lock (this._queue) {
        // Duplicates are found through each item's Equals(IQueueItem) in a linear scan; a rejected
        // item returns false and isn't added.
        if (this._queue.FirstOrDefault(v => v.Equals(item)) != null)
          return false;
        this._queue.Add(item);
        return true;
      }
    }

    public virtual T Dequeue() {
      lock (this._queue) {
        // An empty queue yields default rather than throwing.
        if (!this._queue.Any())
          return default (T);
        T first = this._queue.First();
        this._queue.RemoveAt(0);
        return first;
      }
    }
  }
}
