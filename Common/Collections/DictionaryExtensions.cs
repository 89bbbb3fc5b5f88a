/*
 * Extension methods that read an IDictionary value with a fallback, and that copy a dictionary
 * with dynamic values into a new one typed as object.
 */
using System.Collections.Generic;
using System.Linq;

namespace Common.Collections
{
    public static class DictionaryExtensions
    {
        public static IDictionary<T, object> FromDynamic<T>(this IDictionary<T, dynamic> input)
        {
            return input.ToDictionary(x => x.Key, y => (object)y.Value);
        }

        /// <summary>
        /// The stored dynamic value is converted to TValue at run time on return, so a value of an
        /// incompatible type throws rather than yielding defaultValue.
        /// </summary>
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, dynamic> input, TKey key,
            TValue defaultValue = default)
        {
            // A key present with a null value returns that null, not defaultValue.
            if (!input.ContainsKey(key))
            {
                return defaultValue;
            }
            else
            {
                return input[key];
            }
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> input, TKey key,
            TValue defaultValue = default)
        {
            if (!input.ContainsKey(key))
            {
                return defaultValue;
            }
            else
            {
                return input[key];
            }
        }
    }
}
