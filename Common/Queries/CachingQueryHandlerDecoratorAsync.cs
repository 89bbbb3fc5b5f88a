/*
 * Asynchronous counterpart of the caching decorator: results of a wrapped async query handler are
 * stored in a distributed cache, keyed by query type and content hash. HandleAsync decides whether
 * to cache and reads the cache. On a miss it may await a per-key lock before re-reading and
 * calling UnCachedFetchAsync, which times the real call and derives an expiry from it unless the
 * handler supplies one. Cache reads and writes use the synchronous Get and Set.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Distributed;
using Common.Cryptography;
using Common.Serialization;
using Common.Threading;

namespace Common.Queries
{
    /// <summary>
    /// all caching is relative by default. This means cache entries will expire based on roughly how expensive the fetch is. 
    /// you can jack this up by implementing ICachingQueryHandler in the implementation you want to be decorated.
    /// </summary>
    /// <typeparam name="TQuery"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    public class CachingQueryHandlerDecoratorAsync<TQuery, TResult> : IQueryHandlerAsync<TQuery, TResult>
    {
        private readonly IQueryHandlerAsync<TQuery, TResult> _handler;
        private IDistributedCache _cache;

        public bool AllowConcurrency { get; set; } = true;
        public DateTimeOffset? AbsoluteExpiration { get; set; }
        public TimeSpan? AbsoluteExpirationRelativeToNow { get; set; }
        public TimeSpan? SlidingExpiration { get; set; }
        
        public CachingQueryHandlerDecoratorAsync(IQueryHandlerAsync<TQuery, TResult> handler, IDistributedCache cache)
        {
            _handler = handler;
            _cache = cache;
        }

        public async Task<TResult> HandleAsync(TQuery query)
        {
            string key = query.GetType().FullName + ":" + query.GetMD5Hash();

            if(this._handler is ICachingQueryHandlerCustomKey custom)
            {
                // Here a handler's custom key replaces the type-and-hash key instead of being
                // appended, so it alone must keep different queries apart; a null custom key
                // becomes the empty string.
                key = custom.MakeCustomKey(query) ?? "";
            }

            bool allowCache = true;
            bool allowConcurrency = AllowConcurrency;

            if(this._handler is ICachingQueryHandler control)
            {
                allowCache = control.AllowCache(query);
                allowConcurrency = control.AllowConcurrency;
            }
            
            if (!allowCache)
            {
                // Bypassing the cache neither reads nor writes it.
                return await _handler.HandleAsync(query);
            }

            var data = _cache.Get(key);

            if (data == null)
            {
                if (!allowConcurrency)
                {
                    // Awaited rather than blocking; the wait stays outside the try so the finally
                    // releases only an acquired lock.
                    await Lock.Create(key).WaitAsync();
                }
                
                try
                {
                    // Re-checked under the lock so callers that queued behind the first fetch take
                    // its stored entry.
                    data = _cache.Get(key);
                    if (data == null)
                    {
                        return await UnCachedFetchAsync(key, query);
                    }
                } finally
                {
                    if (!allowConcurrency)
                    {
                        Lock.Create(key).Release();
                    }
                }
                
            }

            return data.Deserialize<TResult>();
        }
        
        private async Task<TResult> UnCachedFetchAsync(string key, TQuery query)
        {
            var absoluteExpiry = this.AbsoluteExpiration;
            var absoluteExpiryRelativeToNow = this.AbsoluteExpirationRelativeToNow;
            var slidingExpiry = this.SlidingExpiration;

            const decimal multiplierPerSecond = 15;
            var timer = new Stopwatch();
            timer.Start();

            var result = await _handler.HandleAsync(query);

            timer.Stop();

            // Handler-supplied expiries replace all three decorator settings; with all three null
            // the result is returned uncached.
            if (_handler is ICachingQueryHandler control)
            {
                absoluteExpiry = control.AbsoluteExpiration;
                absoluteExpiryRelativeToNow = control.AbsoluteExpirationRelativeToNow;
                slidingExpiry = control.SlidingExpiration;
            }
            else { 
                var milliseconds = timer.ElapsedMilliseconds;
                if(milliseconds <=0) milliseconds = 1;
                
                // Fifteen seconds of cache per second of fetch: 600 ms gives 9 s, 2000 ms gives 30
                // s, and anything under 34 ms rounds to 0 and is raised to 1 s. The decorator's
                // own relative expiry is replaced here.
                var value = System.Math.Round((multiplierPerSecond * milliseconds) / 1000, 0);               
                absoluteExpiryRelativeToNow = TimeSpan.FromSeconds(double.Parse(value.ToString()));

                if (absoluteExpiryRelativeToNow <= TimeSpan.Zero)
                {
                    absoluteExpiryRelativeToNow = TimeSpan.FromSeconds(1);
                }    
            }


            // In the timed branch the relative expiry is always set, so timed results are always
            // stored.
            if (absoluteExpiry != null || absoluteExpiryRelativeToNow != null || slidingExpiry != null)
            {
                _cache.Set(key, result.AsBytes(), new DistributedCacheEntryOptions
                {
                    AbsoluteExpiration = absoluteExpiry,
                    AbsoluteExpirationRelativeToNow = absoluteExpiryRelativeToNow,
                    SlidingExpiration = slidingExpiry
                });
            }

            return result;
        }
    }
}
