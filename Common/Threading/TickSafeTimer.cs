/*
 * Runs an asynchronous callback on a System.Threading.Timer and never lets two runs overlap. Each
 * tick blocks a pool thread until the callback's task finishes. A tick that arrives while another
 * is still running is dropped, not queued. Exceptions go to the optional handler and are logged,
 * so the timer keeps firing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;

namespace Common.Threading
{
  /// <summary>
  /// Creates a new timer that wraps a tick safe action and executes it asynchonously.
  /// prevents reentrency issues caused by long running actions.
  /// </summary>
  public class TickSafeTimer : IDisposable
  {
    private Timer _timer;
    /// <summary>
    /// Holds 1 while a callback runs and 0 otherwise. It is changed only through Interlocked calls.
    /// </summary>
    private int _ticking;
    private Action<Exception> _onException;

    public bool IsTicking => _ticking != 0;

    public TickSafeTimer( Func<Task> onTick, TimeSpan dueTime, TimeSpan period, Action<Exception> onException = null )
    {
      // The callback is passed as the timer's state and is read back in Tick.
      _timer = new Timer( Tick, onTick, dueTime, period );
      _onException = onException;
    }

    public TickSafeTimer( Func<Task> onTick, Action<Exception> onException = null )
    {
      // The timer is created disarmed and does nothing until Change is called with real times.
      _timer = new Timer( Tick, onTick, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan );
      _onException = onException;
    }

	  private void Tick(object state )
	  {
		  // Taken atomically, so a callback on another pool thread can't also start the action.
		  if (Interlocked.CompareExchange(ref _ticking, 1, 0) != 0)
		  {
			  // The tick is skipped, not delayed, when a run is still in progress.
			  return;
		  }

		  try
		  {
			  var onTick = state as Func<Task>;
			  onTick().GetAwaiter().GetResult();
		  }
		  catch (Exception e)
		  {
			  _onException?.Invoke(e);
			  LoggingManager.LogError<TickSafeTimer>("Timer exception", e);
		  }
		  finally
		  {
			  // The flag is reset in finally, so a failed run does not block later ticks.
			  Interlocked.Exchange(ref _ticking, 0);
		  }
	  }

    public void Change( TimeSpan dueTime, TimeSpan period )
    {
      _timer.Change( dueTime, period );
    }

    public void Stop()
    {
      // Disarms the timer, but a tick that is already running still finishes.
      _timer.Change( Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan );
    }

    public void Dispose()
    {
      _timer?.Dispose();
    }
  }
}
