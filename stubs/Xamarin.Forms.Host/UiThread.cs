// Stand-in for the Android main (UI) thread and its looper, as Xamarin.Forms' Android platform provides it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Host
{
    /// <summary>
    /// One dedicated thread draining a queue of work; it is the app's main thread and its
    /// SynchronizationContext, so awaits started on it resume on it.
    /// </summary>
    public sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread _thread;
        private int _pending;

        public UiThread()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        /// <summary>
        /// Raised on this thread with an exception that escapes posted work (e.g. an async void handler).
        /// As on Android, that ends the app: the thread runs nothing more. The host decides what
        /// else ends with it; the console start ends the process.
        /// </summary>
        public event Action<Exception> Crashed;

        /// <summary>
        /// True when called on the UI thread.
        /// </summary>
        public bool IsCurrent => Thread.CurrentThread == _thread;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add((d, state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            InvokeAsync(() => d(state)).GetAwaiter().GetResult();
        }

        public override SynchronizationContext CreateCopy() => this;

        public Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return true; });

        public Task<T> InvokeAsync<T>(Func<T> func) => InvokeAsync(() => Task.FromResult(func()));

        public Task InvokeAsync(Func<Task> func) => InvokeAsync(async () => { await func(); return true; });

        /// <summary>
        /// Runs the work on the UI thread and hands back its outcome, exceptions included.
        /// </summary>
        public Task<T> InvokeAsync<T>(Func<Task<T>> func)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async _ =>
            {
                try
                {
                    result.SetResult(await func());
                }
                catch (Exception ex)
                {
                    result.SetException(ex);
                }
            }, null);
            return result.Task;
        }

        /// <summary>
        /// Completes once the queue has stayed empty for a short while (running timers are not waited for).
        /// </summary>
        public async Task WhenIdleAsync()
        {
            var quiet = 0;
            while (quiet < 3)
            {
                await Task.Delay(5).ConfigureAwait(false);
                quiet = Volatile.Read(ref _pending) == 0 ? quiet + 1 : 0;
            }
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception ex)
                {
                    Crashed?.Invoke(ex);
                    return;
                }
                finally
                {
                    Interlocked.Decrement(ref _pending);
                }
            }
        }
    }
}
