/*
 * Stores objects in an IDistributedCache as JSON and reads them back, under a key built from a
 * query object and a result type or under a key the caller gives. Each value is written as a
 * JsonCacheObject envelope that holds the type's assembly-qualified name and the object's own
 * JSON. That lets a read rebuild the object without a compile-time type and return it as object.
 * Entries get a 3-second sliding and 5-second absolute expiration unless the caller passes others.
 */
namespace Common.Caching
{
    using Microsoft.Extensions.Caching.Distributed;
    using Newtonsoft.Json;
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading.Tasks;

    public class DistributedCacheService : IDistributedCacheService
    {
        readonly IDistributedCache _distributedCache;


        public DistributedCacheService(
            IDistributedCache distributedCache)
        {
            _distributedCache = distributedCache;
        }



        /// <summary>
        /// Returns the SHA-256 of the UTF-8 text as 64 lowercase hex characters, two per byte.
        /// </summary>
        string Hash(string text)
        {
            using (var hasher = new SHA256Managed())
            {
                var hash = hasher.ComputeHash(Encoding.UTF8.GetBytes(text));
                return string.Concat(Array.ConvertAll(hash, b => b.ToString("x2")));
            }
        }



        byte[] GetValue<R>(R result)
        {
            if (result == null)
                return null;

            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(result));
        }



        /// <summary>
        /// Serializes twice: the instance becomes a JSON string stored inside the envelope, and the
        /// envelope is serialized again; a null instance gives null bytes.
        /// </summary>
        byte[] GetValue(object instance, Type type)
        {
            if (instance == null)
                return null;

            return Encoding.UTF8.GetBytes(
                JsonConvert.SerializeObject(
                new JsonCacheObject
                {
                    Type = type.AssemblyQualifiedName,
                    Value = JsonConvert.SerializeObject(instance)
                }));
        }



        /// <summary>
        /// Reverses GetValue(object, Type): null bytes or a null envelope give null; otherwise
        /// Type.GetType resolves the stored assembly-qualified name and the inner JSON is
        /// deserialized to that type.
        /// </summary>
        object GetResult(byte[] value)
        {
            if (value == null)
                return null;

            var serializedResult = JsonConvert.DeserializeObject<JsonCacheObject>(Encoding.UTF8.GetString(value));

            if (serializedResult == null)
                return null;

            return JsonConvert.DeserializeObject(serializedResult.Value, Type.GetType(serializedResult.Type));
        }



        /// <summary>
        /// Builds the result type's full name, a colon, then the hash of the query's JSON, e.g.
        /// "System.String:" followed by 64 hex digits. Queries with equal JSON share one key per
        /// result type, and a null query throws ArgumentNullException.
        /// </summary>
        string CreateKey<T, R>(T instance)
        {
            if (instance != null)
            {
                return typeof(R).FullName + ":" + Hash(JsonConvert.SerializeObject(instance));
            }
            else
            {
                throw new ArgumentNullException();
            }
        }



        /// <summary>
        /// With the defaults, an entry that is not read expires after 3 seconds, and one that keeps
        /// being read lasts at most 5 seconds from when it was set.
        /// </summary>
        DistributedCacheEntryOptions GetOptions(TimeSpan? slidingExpiration = null, TimeSpan? absoluteExpiration = null)
        {
            var opt = new DistributedCacheEntryOptions();
            opt.SetSlidingExpiration(slidingExpiration ?? TimeSpan.FromSeconds(3));
            opt.SetAbsoluteExpiration(absoluteExpiration ?? TimeSpan.FromSeconds(5));

            return opt;
        }



        public async Task Cache<T, R>(T query, R result, TimeSpan? slidingExpiration = null, TimeSpan? absoluteExpiration = null)
            where T : class
        {
            await _distributedCache.SetAsync(
                CreateKey<T, R>(query),
                GetValue(result, typeof(R)),
                GetOptions(slidingExpiration, absoluteExpiration));
        }



        /// <summary>
        /// The value comes back typed as object, or null on a miss, so callers must cast it to R
        /// themselves.
        /// </summary>
        public async Task<object> Retrieve<T, R>(T query)
            where T : class
        {
            var value = await _distributedCache.GetAsync(CreateKey<T, R>(query));

            return GetResult(value);
        }



        /// <summary>
        /// Unlike the generic overload, the key is used exactly as given, with no hashing.
        /// </summary>
        public async Task Cache(object o, Type type, string key, TimeSpan? slidingExpiration = null, TimeSpan? absoluteExpiration = null)
        {
            await _distributedCache.SetAsync(
                key,
                GetValue(o, type),
                GetOptions(slidingExpiration, absoluteExpiration));
        }



        public async Task<object> Retrieve(string key)
        {
            var value = await _distributedCache.GetAsync(key);

            return GetResult(value);
        }
    }



    public class JsonCacheObject
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }
}
