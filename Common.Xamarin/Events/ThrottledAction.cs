using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Events
{
    /// <summary>
    /// Collapses a burst of calls into one run. By default the last call of the burst runs once
    /// the window has passed without another; with runFirst the first call runs at once and the
    /// others within its window are dropped.
    /// </summary>
    public class ThrottledAction
    {
        private readonly bool _runFirst;
        private readonly object _lock = new object();
        private CancellationTokenSource _pending;
        private DateTime _lastRun = DateTime.MinValue;

        public ThrottledAction()
            : this(false)
        {
        }

        public ThrottledAction(bool runFirst)
        {
            _runFirst = runFirst;
        }

        public async Task Throttle(Func<Task> action, TimeSpan window)
        {
            if (_runFirst)
            {
                lock (_lock)
                {
                    if (DateTime.UtcNow - _lastRun < window)
                    {
                        return;
                    }

                    _lastRun = DateTime.UtcNow;
                }

                await action();
                return;
            }

            var pending = new CancellationTokenSource();
            lock (_lock)
            {
                _pending?.Cancel();
                _pending = pending;
            }

            try
            {
                await Task.Delay(window, pending.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            await action();
        }
    }
}
