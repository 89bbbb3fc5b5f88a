/*
 * Polls a predicate on a pool thread about every millisecond until its result changes or the
 * timeout passes. The Until variants negate the predicate to reuse the While loop. The synchronous
 * variants block on the same loop.
 */
using System;
using System.Threading.Tasks;

namespace Common.Threading
{
  public static class Wait
  {
    public static void Until( Func<bool> until, TimeSpan timeout )
    {
	    // Reaching the timeout ends the wait silently with no exception, so callers must check the
	    // condition again themselves.
	    Tasks.AsyncHelper.RunSynchronously(() => WhileAsync(() => !until(), timeout));
    }

    public static void Until( Func<bool> until, int timeoutMilliseconds )
    {
      While( () => !until(), timeoutMilliseconds );
    }

    public static void While( Func<bool> @while, TimeSpan timeout )
    {
			Tasks.AsyncHelper.RunSynchronously(() => WhileAsync(@while, timeout));
	  }

    public static void While( Func<bool> @while, int timeoutMilliseconds )
    {
      While( @while, TimeSpan.FromMilliseconds( timeoutMilliseconds ) );
    }

    public static Task WhileAsync( Func<bool> @while, TimeSpan timeout )
    {
      // The stopwatch starts when the method is called, so time spent waiting for Task.Run to
      // schedule the loop counts against the timeout.
      var sw = new System.Diagnostics.Stopwatch();
      sw.Start();
      return Task.Run(async () =>
      {
        while ( @while() )
        {
          // The check comes after the predicate, so a condition that is already met returns
          // without waiting, even when the timeout is zero.
          if ( sw.Elapsed >= timeout )
          {
            break;
          }

          // Task.Delay(1) waits at least one millisecond and often longer, depending on the system
          // timer resolution.
          await Task.Delay( 1 );
        }
      });
    }

    public static Task WhileAsync( Func<bool> @while, int timeoutMilliseconds )
    {
      return Wait.WhileAsync( @while, TimeSpan.FromMilliseconds( timeoutMilliseconds ) );
    }

    public static Task UntilAsync( Func<bool> until, TimeSpan timeout )
    {
      return Wait.WhileAsync( () => !until(), timeout );
    }

    public static Task UntilAsync( Func<bool> until, int timeoutMilliseconds )
    {
      return Wait.WhileAsync( () => !until(), timeoutMilliseconds );
    }
  }

}
