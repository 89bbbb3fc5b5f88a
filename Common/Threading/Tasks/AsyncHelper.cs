/*
 * Blocks the calling thread until a task from the factory finishes, and rethrows its exception
 * unwrapped.
 */
using System;
using System.Threading.Tasks;

namespace Common.Threading.Tasks
{
  public static class AsyncHelper
  {
    public static TResult RunSynchronously<TResult>( Func<Task<TResult>> func )
    {
	    return func().GetAwaiter().GetResult();
    }

	  public static void RunSynchronously( Func<Task> func )
    {
	    func().GetAwaiter().GetResult();
    }
  }
}
