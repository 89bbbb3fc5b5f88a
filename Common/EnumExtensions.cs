using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Every helper unboxes through object to int, so only enums with an int underlying type work.
    /// Has and Is return false for others; Add and Remove rethrow as ArgumentException.
    /// </summary>
    public static class EnumExtensions
    {
        /// <summary>
        /// Verifies that a flag-enabled enum value has any of a series of supplied values
        /// </summary>
        public static bool HasAny<T>(this Enum type, params T[] values)
        {
            // An empty values array gives false here and true in HasAll.
            return values.Any(val => type.Has(val));
        }

        /// <summary>
        /// Verifies that a flag-enabled enum value has all of a series of supplied values
        /// </summary>
        public static bool HasAll<T>(this Enum type, params T[] values)
        {
            return values.All(val => type.Has(val));
        }

        /// <summary>
        /// Verifies that a flag-enabled enum value has a supplied value
        /// </summary>
        public static bool Has<T>(this Enum type, T value)
        {
            try
            {
                // True when every bit of value is set in type: 3 (Read|Write) has 2 (Write) since
                // 3 & 2 = 2. A zero value is always reported as present.
                return (((int)(object)type & (int)(object)value) == (int)(object)value);
            }
            catch
            {
                return false;
            }
        }
        public static bool Is<T>(this Enum type, T value)
        {
            try
            {
                // Compares whole numeric values with no bit test. Members of different enum types
                // with equal numbers count as equal.
                return (int)(object)type == (int)(object)value;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Append a value to a flag-enabled enum
        /// </summary>
        public static T Add<T>(this Enum type, T value)
        {
            try
            {
                // The int result is unboxed back to T, so T must be the enum type itself (or int).
                return (T)(object)((int)(object)type | (int)(object)value);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(
                    string.Format(
                        "Could not append value from enumerated type '{0}'."
                        , typeof(T).Name
                        ), ex);
            }
        }

        /// <summary>
        /// Remove a value from a flag-enabled enum
        /// </summary>
        public static T Remove<T>(this Enum type, T value)
        {
            try
            {
                // Clears value's bits: 7 & ~2 = 5.
                return (T)(object)((int)(object)type & ~(int)(object)value);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(
                    string.Format(
                        "Could not remove value from enumerated type '{0}'."
                        , typeof(T).Name
                        ), ex);
            }
        }

        /// <summary>
        /// This is useful for Flag enums
        /// Get All Flags in the enum using the value of the enum.
        /// </summary>
        public static T[] GetFlags<T>(this Enum enumeration)
        {
            // Returns every defined member whose bits are all set, including a zero member and
            // composite members. With None=0, Read=1, Write=2, ReadWrite=3, the value 3 yields all
            // four.
            return Enum.GetValues(enumeration.GetType())
                       .Cast<object>()
                       .Where(possibleValue => enumeration.Has(possibleValue))
                       .Select(possibleValue => (T)(possibleValue))
                       .ToArray();
        }

        public static T CombineAsEnumerationFlags<T>(this IEnumerable<T> enumerationList)
            where T : struct, IComparable
        {
            // The generic constraint admits non-enum structs, so the enum requirement is checked
            // at run time.
            if (!typeof(T).IsEnum) throw new Exception(string.Format("{0} is not an Enumeration", typeof(T).FullName));
            // An empty list throws because there is no value to start from.
            if (!enumerationList.Any()) throw new Exception("No items to combine");

            //combine the list into a single integer by or'ing the current value with the previous value
            var currentEnumerationValue = enumerationList.First();
            // Except also drops repeats of the first value and other duplicates. OR is idempotent,
            // so the result is unchanged.
            foreach (var value in enumerationList.Except(new[] { currentEnumerationValue }))
            {
                currentEnumerationValue = (T)(object)((int)(object)currentEnumerationValue | (int)(object)value);
            }

            return currentEnumerationValue;
        }
    }
}
