/*
 * Shared state for a long-running step: a cancellation token, progress and completion published as
 * reactive properties, and outcome flags. Subclasses do their work in RunAsync and push progress
 * through UpdateProgress. When the work ends they copy the finished task's state with
 * SetTaskResult and then call SetCompleted. Dispose cancels the token so that running work can
 * stop.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace PowerPointConverter4Quamefen
{
    using static Reactive.Bindings.ReadOnlyReactiveProperty;
    using Reactive.Bindings;

    internal abstract class ProcessBase<T> : IProcess<T>, IDisposable
    {
        readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        protected CancellationToken CancellationToken => _cancellationTokenSource.Token;

        protected bool _disposed;

        public ReadOnlyReactiveProperty<ProgressInfo> Progress { get; }
        readonly Subject<ProgressInfo> _progressSubject = new Subject<ProgressInfo>();

        public bool IsProcessing { get; protected set; }

        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Derived rather than stored, so it is also true before any run has finished.
        /// </summary>
        public bool IsSucceeded => !IsCanceled && !IsFaulted;

        public bool IsFaulted { get; private set; }

        public bool IsCanceled { get; private set; }

        public Exception Exception { get; private set; }

        public ReadOnlyReactiveProperty<bool> IsCompletedReactive { get; }

        readonly Subject<bool> _isCompletedSubject = new Subject<bool>();

        protected ProcessBase()
        {
            // Starts false and replays the latest value to each new subscriber, so a late
            // subscriber still learns of completion.
            IsCompletedReactive = _isCompletedSubject
                .ToReadOnlyReactiveProperty(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

            Progress = _progressSubject.ToReadOnlyReactiveProperty();
        }

        protected void SetCompleted()
        {
            IsCompleted = true;
            // The subject stays open, since a completed source makes the property answer late
            // subscribers with completion alone; DistinctUntilChanged publishes true only once.
            _isCompletedSubject.OnNext(true);
        }

        ~ProcessBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose cancels the token; the finalizer path leaves managed objects
        /// alone. Repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _cancellationTokenSource.Cancel();
            }

            _disposed = true;
        }

        public abstract bool Equals(IProcess<T> other);

        public abstract Task<T> RunAsync();

        protected void SetTaskResult<TAny>(Task<TAny> t)
        {
            // Exception holds the task's AggregateException, or null when the task didn't fault.
            IsCanceled = t.IsCanceled;
            IsFaulted = t.IsFaulted;
            Exception = t.Exception;
        }

        public void SetFaulted(Exception e)
        {
            // Only the first completion counts; faulting an already completed process changes
            // nothing.
            if (!IsCompleted)
            {
                IsCompleted = true;
                IsFaulted = true;
                Exception = e;
                _isCompletedSubject.OnNext(true);
            }
        }

        protected void UpdateProgress(ProgressInfo progress)
        {
            _progressSubject.OnNext(progress);
        }
    }
}
