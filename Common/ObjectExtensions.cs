/*
 * Provides extension helpers on object for null checks, loose numeric parsing, type tests and
 * conversions, and for turning an object's properties into a query string. IsCastableTo is the
 * core type test: IsA, CanChangeToType and ChangeToType all go through it, and ChangeToType falls
 * back to Convert.ChangeType when it says no. ToQueryString reflects over public properties, drops
 * ignored ones by exact or wildcard match, and joins key=value pairs with '&'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Common
{
    public static partial class ObjectExtensions
    {
        #region Instance Methods

        public static T ValueOrDefault<T>(this T current, T defaultValue)
        {
            // IsNull uses object.Equals, so a null reference or an empty Nullable counts as null,
            // while a value such as 0 never does.
            if (current.IsNull())
            {
                return defaultValue;
            }
            return current;
        }

        public static bool IsNotNull(this object current)
        {
            return (current.IsNull() == false);
        }

        public static bool IsNull(this object current)
        {
            return object.Equals(current, null);
        }

        public static int? ExtractInteger(this object current)
        {
            // Takes the first run of digits in the text and parses it. For example, 'abc-123x45'
            // gives 123 and the minus sign is not kept. Text with no digits gives null, and so
            // does a run too long for int, such as 99999999999.
            if (current.IsNullOrEmpty())
            {
                return null;
            }

            var numberFormated = System.Text.RegularExpressions.Regex.Match(current.ToString(), @"\d+").Value;
            return numberFormated.ToInteger();
        }

        public static int? ToInteger(this object current)
        {
            return current.ToInteger(null);
        }

        public static int? ToInteger(this object current, int? defaultValue)
        {
            int converted = 0;

            // A boxed int is returned directly. Anything else is parsed from its ToString text, so
            // the string '42' gives 42, while the double 3.7, whose text is '3.7', fails int
            // parsing and gives defaultValue.
            if (current.IsA<int>())
            {
                return (int)current;
            }
            if (int.TryParse(current.ToString(), out converted))
            {
                return converted;
            }

            return defaultValue;
        }

        public static double? ToNumber(this object current)
        {
            return current.ToNumber(null);
        }

        public static double? ToNumber(this object current, double? defaultValue)
        {
            double converted = 0;

            // Parsed from the value's ToString text with double.TryParse, so the current culture's
            // number format applies.
            if (double.TryParse(current.ToString(), out converted))
            {
                return converted;
            }

            return defaultValue;
        }

        public static bool ToStringEquals(this object current, object other, bool case_sensitive)
        {
            if (current == null)
            {
                return false;
            }
            if (other == null)
            {
                return false;
            }

            return current.ToString().EqualTo(other.ToString(), case_sensitive);
        }

        public static bool ToStringEquals(this object current, object other)
        {
            if (current == null)
            {
                return false;
            }
            if (other == null)
            {
                return false;
            }

            return current.ToString().EqualTo(other.ToString());
        }

        public static string ToStringOrEmpty(this object current)
        {
            return current.ToStringOrOther(string.Empty);
        }

        public static string ToStringOrOther(this object current, string other)
        {
            // ToStringOrEmpty passes string.Empty here, so a null value yields an empty string
            // instead of a call on null.
            if (current == null)
            {
                return other;
            }
            return current.ToString();
        }

        public static T As<T>(this object value) where T : class
        {
            return (value as T);
        }

        public static bool IsA<T>(this object value)
        {
            return IsCastableTo<T>(value);
        }

        public static bool IsA(this object value, Type baseType)
        {
            return IsCastableTo(value, baseType);
        }

        public static T CastTo<T>(this object value)
        {
            return (T)value;
        }

        public static bool IsCastableTo<T>(this object value)
        {
            return IsCastableTo(value, typeof(T));
        }

        public static bool IsCastableTo(this object value, Type baseType)
        {
            if (value == null)
            {
                return false;
            }

            if (baseType == null)
            {
                return false;
            }

            if (value.GetType() == baseType)
            {
                return true;
            }

            // Each type that GetParentTypes yields for the runtime type is compared with baseType
            // by exact equality.
            Type[] parentTypes = value.GetType().GetParentTypes().ToArray();

            foreach (Type type in parentTypes)
            {
                if (type == baseType)
                {
                    return true;
                }
            }
             
            // Any boxed integral value counts as castable to any enum type, whatever members the
            // enum defines: a boxed int 7 passes for every enum, and ChangeToType then turns it
            // into that enum through Enum.ToObject.
            if(IsPotentialEnum(value) && baseType.IsEnum)
            {
               return true;
            }

            return false;
        }

        private static bool IsPotentialEnum(this object value)
        {
            return (value is sbyte)
                || (value is byte)
                || (value is short)
                || (value is ushort)
                || (value is int)
                || (value is uint)
                || (value is long)
                || (value is ulong);
        }

        /// <summary>
        /// Unlike IsPotentialEnum, this also accepts float, double and decimal; char and bool do
        /// not count.
        /// </summary>
        public static bool IsNumeric(this object value)
        {
            return (value is sbyte)
                || (value is byte)
                || (value is short)
                || (value is ushort)
                || (value is int)
                || (value is uint)
                || (value is long)
                || (value is ulong)
                || (value is float)
                || (value is double)
                || (value is decimal);
        }

        public static bool CanChangeToType<T>(this object value)
        {
            if (value == null)
            {
                return false;
            }

            // A castable value succeeds without conversion. Otherwise the answer comes from trying
            // Convert.ChangeType and discarding the result, so the string '12' counts as
            // convertible to int but 'abc' does not.
            if (value.IsCastableTo<T>())
            {
                return true;
            }

            try
            {
                Convert.ChangeType(value, typeof(T));
                return true;
            }
            catch (System.Exception)
            { }

            return false;
        }

        public static T ChangeToType<T>(this object value)
        {
            return ChangeToType<T>(value, default(T));
        }

        public static T ChangeToType<T>(this object value, T defaultValue)
        {
            if (value.IsCastableTo<T>())
            {
                // An integral value of another width than the enum's cannot be unboxed to it.
                return typeof(T).IsEnum ? (T)Enum.ToObject(typeof(T), value) : (T)value;
            }

            // A null value, or one whose trial conversion failed, returns defaultValue without
            // throwing.
            if(CanChangeToType<T>(value) == false)
            {
                return defaultValue;
            }

            try
            {
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception)
            {
                // Reached only if the conversion throws here. The exception is rethrown when the
                // caller's default equals default(T), including the overload that passes no
                // default; otherwise that default is returned.
                if (object.Equals(defaultValue, default(T)))
                {
                    throw;
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        public static T ConvertTo<T>(this object value)
        {
            return value.ChangeToType<T>();
        }

        public static T ConvertTo<T>(this object value, T defaultValue)
        {
            return value.ChangeToType<T>(defaultValue);
        }

        public static bool IsNullOrEqualTo(this object o, object or)
        {
            // Null counts as a match before any comparison. Otherwise object.Equals decides, so a
            // boxed 1 and a boxed 1L are not equal.
            if (o.IsNull())
            {
                return true;
            }
            return object.Equals(o, or);
        }

        public static bool IsNullOrEmpty(this object o)
        {
            if (o.IsNull())
            {
                return true;
            }
            return string.IsNullOrEmpty(o.ToString());
        }

        #endregion Instance Methods

        private static string _WildCardToRegular(string value)
        {
            // Escapes the pattern, then turns the escaped ? and * back into . and .*, anchored at
            // both ends: 'Get*' becomes ^Get.*$, which matches 'GetName' but not 'TryGet'.
            return "^" + System.Text.RegularExpressions.Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }

        /// <summary>
        /// Convert an object to a query string.
        /// </summary>
        /// 
        /// <param name="obj">The object to be converted.</param>
        /// <param name="optionsConfiguration"></param>
        public static string ToQueryString(this object obj, Action<QueryStringSerializationOptions> optionsConfiguration = null)
        {
            // The caller's configuration runs first, so the defaults below fill only an OnKey or
            // OnValue it left unset.
            var options = new QueryStringSerializationOptions();

            if (optionsConfiguration != null)
            {
                optionsConfiguration(options);
            }

            // OnKey is applied to every key and OnValue to every value, collection items included.
            if (options.OnValue == null)
            {
                options.OnValue = s => s.ToString();
            }
            if (options.OnKey == null)
            {
                options.OnKey = s => s;
            }

            var query = new List<string>();

            // Only properties whose value is non-null at this point take part; the getter of each
            // remaining property is called again below.
            var properties = obj.GetType().GetTypeInfo()
                .GetProperties()
                .Where(p => p.GetValue(obj, null) != null);

            foreach (var prop in properties)
            {
                // Attributes are compared by assembly-qualified type name, exactly or as a
                // wildcard pattern, so an entry such as '*Ignore*' skips any property carrying an
                // attribute whose full name contains Ignore.
                var attributes = prop.GetCustomAttributes().Select(c => c.GetType().AssemblyQualifiedName).ToArray();

                var propertyIgnoredBecauseOfWildCharMatchingAnAttribute = options.AttributesToIgnore.Where(s => !string.IsNullOrWhiteSpace(s))
                                                                                                    .Any(s => attributes.Contains(s) || attributes.Any(a => System.Text.RegularExpressions.Regex.IsMatch(a, _WildCardToRegular(s))));
                // Property names match case-sensitively, either exactly or by wildcard; blank
                // ignore entries are skipped.
                var propertyToIgnoreWildCharMatch = options.PropertiesToIgnore.Where(s => !string.IsNullOrWhiteSpace(s))
                                                                                .Any(s => string.Equals(prop.Name, s) || System.Text.RegularExpressions.Regex.IsMatch(prop.Name, _WildCardToRegular(s)));

                if (propertyIgnoredBecauseOfWildCharMatchingAnAttribute || propertyToIgnoreWildCharMatch == true)
                {
                    continue;
                }

                var key = options.OnKey(prop.Name);
                var value = prop.GetValue(obj, null);

                if (value is System.Collections.ICollection collection)
                {
                    // Each non-null collection item becomes its own key=value pair, for example
                    // Ids=1&Ids=2. Values are not URL-encoded.
                    query.AddRange(collection.Cast<object>().Where(v => v != null).Select(v => key + "=" + options.OnValue(v)));
                }
                else if (value != null)
                {
                    query.Add(string.Format("{0}={1}", key, options.OnValue(value)));
                }
            }

            // An object with no usable properties gives an empty string, and no leading '?' is
            // added.
            return string.Join("&", query.ToArray());
        }
    }
}
