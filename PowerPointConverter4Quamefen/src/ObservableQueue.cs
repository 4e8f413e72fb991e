/*
 * Queue that hands items to subscribers one at a time: each RunNext call dequeues one item,
 * publishes it synchronously and then disposes it.
 */
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace PowerPointConverter4Quamefen {
  internal class ObservableQueue<T> : Queue<T>, IObservable<T> where T : IQueueItem {
    private bool _disposed;
    private readonly Subject<T> _subject = new Subject<T>();

    public ObservableQueue() {
    }

    /// <summary>
    /// Calls to this are dropped from non-DEBUG builds.
    /// </summary>
    [Conditional("DEBUG")]
    public void SubscribeToSubject() {
      this._subject.Finally(() => {}).Subscribe(_ => {}, e => {}, () => {});
    }

    public void Dispose() {
      if (this._disposed)
        return;
      this._disposed = true;
      this._subject.Dispose();
      this.Clear();
    }

    public void Finish() {
      this.Dispose();
    }

    public bool CanRunNext { get; set; }

    public bool RunNext() {
      if (this._disposed || !this.CanRunNext)
        return false;
      // Dequeue returns default on an empty queue, so that case ends this call without publishing.
      T item = this.Dequeue();
      if (item == null)
        return false;
      // Disposed after all observers return, so they must not keep using the item afterwards.
      using (item)
        this._subject.OnNext(item);
      return true;
    }

    public IDisposable Subscribe(IObserver<T> observer) {
      return this._subject.Subscribe(observer);
    }
  }
}
