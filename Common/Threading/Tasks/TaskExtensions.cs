/*
 * Adds a deadline to an awaited task: it races the task against a cancellable delay and throws
 * TimeoutException if the delay finishes first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Threading.Tasks
{
	public static class TaskExtensions
	{
	  public static async Task<TResult> TimeoutAfter<TResult>( this Task<TResult> task, TimeSpan timeout )
	  {
			using ( var timeoutCancellationTokenSource = new CancellationTokenSource() )
			{
				var completedTask = await Task.WhenAny( task, Task.Delay( timeout, timeoutCancellationTokenSource.Token ) );
				 
				// When the task wins, the delay is cancelled so its timer is released. Awaiting
				// the task, which has already finished, returns its result or rethrows its own
				// exception.
				if ( completedTask == task )
				{
					timeoutCancellationTokenSource.Cancel();
					return await task;
				}
				else
					throw new TimeoutException( "The operation has timed out." );
			}
		}


	  /// <summary>
	  /// Same race as the generic overload, for tasks that have no result.
	  /// </summary>
	  public static async Task TimeoutAfter( this Task task, TimeSpan timeout )
	  {
		  using ( var timeoutCancellationTokenSource = new CancellationTokenSource() )
		  {
			  var completedTask = await Task.WhenAny( task, Task.Delay( timeout, timeoutCancellationTokenSource.Token ) );

			  if ( completedTask == task )
			  {
				  timeoutCancellationTokenSource.Cancel();
				  await task;
			  }
			  else
				  throw new TimeoutException( "The operation has timed out." );
		  }
	  }

	}
}
