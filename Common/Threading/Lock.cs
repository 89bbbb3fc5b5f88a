/*
 * Hands out one SemaphoreSlim per string key, shared across the whole process, so callers can
 * serialise work by key. A process-wide dictionary holds the semaphores. Every lookup, creation
 * and removal also takes a single monitor, so the check and the add or remove happen as one step.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Common.Threading
{
  public static class Lock
  {
    /// <summary>
    /// A single lazily created instance. Every Lock method works on this one dictionary.
    /// </summary>
    internal sealed class LockDictionary : ConcurrentDictionary<string, SemaphoreSlim>
    {
      private LockDictionary( ConcurrentDictionary<string, SemaphoreSlim> dictionary ) :base(dictionary)
      {
      }

      private static LockDictionary Create()
      {
        return new LockDictionary( new ConcurrentDictionary<string, SemaphoreSlim>() );
      }

      private static readonly System.Lazy<LockDictionary> lazy =
        new System.Lazy<LockDictionary>(() => Create());

      internal static LockDictionary Instance { get { return lazy.Value; } }
    }

    private static LockDictionary _locks = LockDictionary.Instance;
    private static readonly object _cacheLock = new object();

    /// <summary>
    /// Returns null when no semaphore has been created for the key. The caller has to use Create to
    /// get one.
    /// </summary>
    public static SemaphoreSlim Get( string key )
    {
      lock (_cacheLock)
      {
          if ( !_locks.ContainsKey( GetLockKey( key ) ) )
          {
            return null;
          }
          return _locks[GetLockKey( key )];
      }
    }

    /// <summary>
    /// Repeated calls with the same key return the same semaphore. It admits one holder at a time,
    /// so it acts as a mutex for that key.
    /// </summary>
    public static SemaphoreSlim Create( string key )
    {
      lock ( _cacheLock )
      {
        if ( !_locks.ContainsKey( GetLockKey( key ) ) )
        {
          _locks.TryAdd( GetLockKey( key ), new SemaphoreSlim( 1, 1 ) );
        }
        return _locks[GetLockKey( key )];
      }
    }

    /// <summary>
    /// The removed semaphore is not disposed. A later Create for the key makes a new semaphore that
    /// is separate from any holder of the old one.
    /// </summary>
    public static void Remove(string key)
    {
      lock (_cacheLock)
      {
        if (_locks.ContainsKey(GetLockKey(key)))
        {
          SemaphoreSlim semaphore;
          _locks.TryRemove(GetLockKey(key), out semaphore);
        }
      }
    }

    private static string GetLockKey(string key)
    {
      // A null key maps to "", so null and "" share one semaphore.
      return key ?? "";
    }
  }
}
