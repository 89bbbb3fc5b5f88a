/*
 * Caches a wrapped query handler's results in a distributed cache, keyed by the query's type name
 * and a hash of its contents. Handle builds the key and asks the wrapped handler, when it
 * implements the caching interfaces, whether to cache and whether misses may fetch at the same
 * time. It then reads the cache, and on a miss optionally takes a per-key lock before re-reading
 * and calling UnCachedFetch. UnCachedFetch times the real call and derives the expiry from that
 * time unless the handler supplies its own.
 */
using System;
using System.Diagnostics;
using Microsoft.Extensions.Caching.Distributed;
using Common.Cryptography;
using Common.Serialization;
using Common.Threading;
using Common.Threading.Tasks;

namespace Common.Queries
{
    /// <summary>
    /// all caching is relative by default. This means cache entries will expire based on roughly how expensive the fetch is. 
    /// you can jack this up by implementing ICachingQueryHandler in the implementation you want to be decorated.
    /// </summary>
    /// <typeparam name="TQuery"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    public class CachingQueryHandlerDecorator<TQuery, TResult> : IQueryHandler<TQuery, TResult>
    {
        private readonly IQueryHandler<TQuery, TResult> _handler;
        private IDistributedCache _cache;

        /// <summary>
        /// True lets concurrent misses on one key all fetch; false makes them queue on the per-key
        /// lock. A handler implementing ICachingQueryHandler overrides this.
        /// </summary>
        public bool AllowConcurrency { get; set; } = true;
        public DateTimeOffset? AbsoluteExpiration { get; set; }
        public TimeSpan? AbsoluteExpirationRelativeToNow { get; set; }
        public TimeSpan? SlidingExpiration { get; set; }

        public CachingQueryHandlerDecorator(IQueryHandler<TQuery, TResult> handler, IDistributedCache cache)
        {
            _handler = handler;
            _cache = cache;
        }

        public TResult Handle(TQuery query)
        {
            // Queries of the same type whose hashes match share an entry; a handler's custom key
            // is appended after a further colon to split them further.
            string key = query.GetType().FullName + ":" + query.GetMD5Hash();

            if(this._handler is ICachingQueryHandlerCustomKey custom)
            {
                key += ":" + custom.MakeCustomKey(query);
            }

            bool allowCache = true;
            bool allowConcurrency = AllowConcurrency;

            if (this._handler is ICachingQueryHandler control)
            {
                allowCache = control.AllowCache(query);                
                allowConcurrency = control.AllowConcurrency;
            }
            
            if (!allowCache)
            {
                // Bypassing the cache neither reads nor writes it.
                return _handler.Handle(query);
            }
            
            var data = _cache.Get(key);
            if (data == null)
            {
                if (!allowConcurrency)
                {
                    // Wait is outside the try, so the finally only releases a lock that was
                    // acquired.
                    Lock.Create(key).Wait();
                }
                try
                {
                    // Re-read after acquiring the lock so a caller that queued behind the first
                    // fetch uses the entry that fetch stored instead of fetching again.
                    data = _cache.Get(key);
                    if (data == null)
                    {
                        return UnCachedFetch(key, query);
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
        
        private TResult UnCachedFetch(string key, TQuery query)
        {
            var absoluteExpiry = this.AbsoluteExpiration;
            var absoluteExpiryRelativeToNow = this.AbsoluteExpirationRelativeToNow;
            var slidingExpiry = this.SlidingExpiration;

            const decimal multiplierPerSecond = 15;
            var timer = new Stopwatch();
            timer.Start();

            var result = _handler.Handle(query);

            timer.Stop();

            // A caching handler's three expiries replace the decorator's properties wholesale,
            // nulls included; if all three are null the result is returned but not stored.
            if (_handler is ICachingQueryHandler control)
            {
                absoluteExpiry = control.AbsoluteExpiration;
                absoluteExpiryRelativeToNow = control.AbsoluteExpirationRelativeToNow;
                slidingExpiry = control.SlidingExpiration;
            }
            else {
                // this is not exact because the MS Memory Cache uses DateTime.UtcNow which is accurate to around 15 milliseconds and not 1.
                //https://stackoverflow.com/questions/1569217/should-i-use-utcnow-instead-of-now
                var milliseconds = timer.ElapsedMilliseconds;
                if(milliseconds <=0) milliseconds = 1;
        
                // Fifteen seconds of cache per second of fetch time, rounded to whole seconds and
                // floored at one second: 1234 ms gives 18.51, stored for 19 s; 20 ms gives 0.3,
                // which rounds to 0 and becomes 1 s. This replaces the decorator's own
                // AbsoluteExpirationRelativeToNow.
                var value = System.Math.Round((multiplierPerSecond * milliseconds) / 1000, 0);
                absoluteExpiryRelativeToNow = TimeSpan.FromSeconds(double.Parse(value.ToString()));
                
                if (absoluteExpiryRelativeToNow <= TimeSpan.Zero)
                {
                    absoluteExpiryRelativeToNow = TimeSpan.FromSeconds(1);
                }    
            }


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
