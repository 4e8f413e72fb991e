/*
 * Contracts for disposable queue items and for disposable processes that compare by equality and
 * run asynchronously to produce a T.
 */
using System;
using System.Threading.Tasks;

namespace PowerPointConverter4Quamefen
{
    /// <summary>
    /// キューの項目
    /// </summary>
    interface IQueueItem : IDisposable
    {
        bool Equals(IQueueItem other);
    }

    /// <summary>
    /// キューの項目の処理
    /// </summary>
    interface IProcess<T> : IDisposable
    {
        bool Equals(IProcess<T> other);
        Task<T> RunAsync();
    }
}
