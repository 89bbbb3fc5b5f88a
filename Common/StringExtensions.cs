/*
 * Extension methods on string that parse text into numbers, dates, GUIDs and nullable values,
 * compare strings with optional case folding or * and ? wildcards, replace or remove sets of
 * substrings or characters, count words and occurrences, and add separators at capital letters.
 * Most methods work alone on their input. A few reuse each other: Remove delegates to the array
 * Replace overloads, WordCount to ToWords, and ParseToObject uses CheckThousands to reject numbers
 * whose group separators are misplaced.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Common.Collections;

namespace Common {
    public static class StringExtensions {

        /// <summary>
        /// Convert.ToInt64 reads the text with the current culture and returns 0 for a null string,
        /// so null counts as an integer. Text that is not numeric or overflows a long is caught and
        /// gives false.
        /// </summary>
        public static bool IsInteger(this string s) {
            try { Convert.ToInt64(s); return true; } catch { return false; }
        }

        /// <summary>
        /// Same pattern with Convert.ToSingle, which also accepts the current culture's decimal
        /// point, exponents and group separators, so "1.5e3" gives true.
        /// </summary>
        public static bool IsNumber(this string s) {
            try { Convert.ToSingle(s); return true; } catch { return false; }
        }

        public static bool StartsWithIgnoreCase(this string s1, string s2) {
            if (string.IsNullOrEmpty(s1)) return false;
            if (string.IsNullOrEmpty(s2)) return false;
            // A prefix longer than s1 can never match, so this returns before comparing.
            if (s2.Length > s1.Length) return false;
            return string.Compare(s1, 0, s2, 0, s2.Length, StringComparison.OrdinalIgnoreCase) == 0;
        }

        public static bool EqualTo(this string str, string otherString) {
            return EqualTo(str, otherString, true);
        }

        /// <summary>
        /// When case does not matter, both strings are lowered with the current culture and then
        /// compared with Equals.
        /// </summary>
        public static bool EqualTo(this string str, string otherString, bool case_sensitive) {
            if (str.IsNull()) return false;
            if (otherString.IsNull()) return false;
            return case_sensitive
                ? str.Equals(otherString)
                : str.ToLower().Equals(otherString.ToLower());
        }

        public static bool EqualTo(this string str, string otherString, bool case_sensitive, bool allowWildcards) {
            if (!allowWildcards) {
                return str.EqualTo(otherString, case_sensitive);
            }
            if (str.IsNull()) return false;
            if (otherString.IsNull()) return false;
            // Regex.Escape turns * and ? into \* and \?, which are then replaced by .* and . so
            // that every other character matches literally. The anchors force a whole-string
            // match: "data*.c?v" matches "data2024.csv" but not "old data1.csv".
            var pattern = "^" +
                          Regex.Escape(otherString)
                              .Replace(@"\*", ".*")
                              .Replace(@"\?", ".") +
                          "$";
            var r = case_sensitive
                ? new Regex(pattern)
                : new Regex(pattern, RegexOptions.IgnoreCase);
            return r.IsMatch(str);
        }

        public static bool IsHTML(this string str) {
            // string.Contains is case-sensitive, so text whose only tag is "<HTML>" gives false.
            return str.ContainsAny(new[] { "<html>", "<body>", "<head>", "<p>" });
        }

        public static bool IsXML(this string str) {
            return str.StartsWith("<?xml");
        }

        /// <summary>
        /// Empty pieces are dropped, so "a,,b" split on "," gives two items.
        /// </summary>
        public static string[] SplitExact(this string str, params string[] separators) {
            return str.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Only digits (by Char.IsNumber) and dots are kept before double.Parse, so "$1,234.50"
        /// becomes 1234.5 and "-5" becomes 5 because the sign is removed.
        /// </summary>
        public static double? ToNumeric(this string str) {
            return string.IsNullOrEmpty(str)
                       ? (double?)null
                       : double.Parse(new string(str.Where(ch => Char.IsNumber(ch) || ch == '.').ToArray()));
        }

        public static double? ToDouble(this string str) {
            return string.IsNullOrEmpty(str)
                       ? (double?)null
                       : double.Parse(str);
        }

        public static decimal? ToDecimal(this string str) {
            return string.IsNullOrEmpty(str)
                       ? (decimal?)null
                       : Convert.ToDecimal(str);
        }

        public static float? ToFloat(this string str) {
            return string.IsNullOrEmpty(str)
                       ? (float?)null
                       : Convert.ToSingle(str);
        }

        public static short? ToInt16(this string str) {
            return string.IsNullOrEmpty(str)
                       ? (short?)null
                       : Convert.ToInt16(str);
        }

        public static int? ToInt32(this string str) {
            return string.IsNullOrEmpty(str)
                       ? (int?)null
                       : Convert.ToInt32(str);
        }

        public static long? ToLong(this string str) {
            return string.IsNullOrEmpty(str)
                       ? (long?)null
                       : Convert.ToInt64(str);
        }

        /// <summary>
        /// The trails count toward length: "Hello world" with 8 and "..." gives "Hello...", eight
        /// characters in all. The length must be at least the length of trails.
        /// </summary>
        public static string Shorten(this string str, int length, string trails) {
            if (str.IsNull()) return str;
            if (str.Length <= length) return str;

            if (trails == null) trails = string.Empty;

            return str.Substring(0, length - trails.Length) + trails;
        }

        /// <summary>
        /// With no values, All returns true here, while Any in ContainsAny returns false.
        /// </summary>
        public static bool ContainsAll(this string str, params string[] values) {
            return values.All(str.Contains);
        }

        public static bool ContainsAny(this string str, params string[] values) {
            return values.Any(str.Contains);
        }

        /// <summary>
        /// Replacements run in array order on the changing result, so a later entry can match text
        /// an earlier one produced: "abb" with {"ab","b"} and "x" becomes "xb", then "xx".
        /// </summary>
        public static string Replace(this string str, string[] toReplace, string with) {
            if (str.IsNull()) return null;

            var sb = new StringBuilder(str);

            foreach (var s in toReplace)
                sb.Replace(s, with);

            return sb.ToString();
        }

        public static string Replace(this string str, char[] toReplace, char with) {
            if (str.IsNull()) return null;

            var sb = new StringBuilder(str);

            foreach (var c in toReplace)
                sb.Replace(c, with);

            return sb.ToString();
        }

        /// <summary>
        /// Each character is replaced by a whole string, which is how Remove(params char[]) deletes
        /// characters by passing the empty string.
        /// </summary>
        public static string Replace(this string str, char[] toReplace, string with) {
            if (str.IsNull()) return null;

            var sb = new StringBuilder(str);

            foreach (var c in toReplace)
                sb.Replace(c.ToString(CultureInfo.InvariantCulture), with);

            return sb.ToString();
        }

        public static string Replace(this string str, char toReplace, string with) {
            return str.Replace(toReplace.ToString(CultureInfo.InvariantCulture), with);
        }

        public static string Remove(this string str, params string[] toRemove) {
            return Replace(str, toRemove, string.Empty);
        }

        public static string Remove(this string str, params char[] toRemove) {
            return Replace(str, toRemove, string.Empty);
        }

        public static int WordCount(this string str) {
            return str.ToWords().Length;
        }

        /// <summary>
        /// Counts non-overlapping matches of each word separately and adds the counts. For "aaaa"
        /// and "aa", the first match ends at 2 and that prefix is cut; the next match again ends at
        /// 2, giving 2.
        /// </summary>
        public static int OccurencesOf(this string str, params string[] words) {
            var count = 0;

            foreach (var t in words) {
                var sb = new StringBuilder(str);

                while (sb.Length > 0) {
                    // When the word is absent, the index stays at the full length, so the whole
                    // buffer is removed and the loop ends.
                    var index = sb.Length;

                    if (sb.ToString().Contains(t)) {
                        index = sb.ToString().IndexOf(t) + t.Length;
                        count++;
                    }

                    sb.Remove(0, index);
                }
            }

            return count;
        }

        /// <summary>
        /// Splits only on spaces, dots and question marks and drops empty pieces, so commas stay
        /// attached: "Hi, you." gives "Hi," and "you".
        /// </summary>
        public static string[] ToWords(this string str) {
            return string.IsNullOrEmpty(str)
                       ? new string[] { }
                       : str.Split(new[] { ' ', '.', '?' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static IDictionary<string, string> FromConnectionString(this string input) {
            var output = new Dictionary<string, string>();

            if (string.IsNullOrEmpty(input)) return output;

            foreach (var tupleString in input.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries)) {
                // Empty pieces are removed, so a pair with nothing after = has one piece and is
                // skipped. In "Key=a=b", only "a", the text between the first and second =,
                // becomes the value.
                var tuple = tupleString.Trim().Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

                // A repeated key keeps its last value. Keys are trimmed only on the left by the
                // earlier Trim, so "Key =v" stores the key "Key ".
                if (tuple.Length > 1) output[tuple[0]] = tuple[1];
            }

            return output;
        }

        public static string ValueOrEmpty(this string str) {
            return str ?? string.Empty;
        }

        public static Guid AsGuid(this string s) {
            return new Guid(s);
        }

        public static bool IsGuid(this string s) {
            var result = Guid.Empty;
            return Guid.TryParse(s, out result);
        }

        /// <summary>
        /// Only the first character is lowered, using the invariant culture, so "FirstName" becomes
        /// "firstName".
        /// </summary>
        public static string ToCamelCase(this string value) {
            return string.Concat(char.ToLowerInvariant(value[0]).ToString(), value.Substring(1));
        }

        /// <summary>
        /// Capitalizes the first character and inserts the separator before every later uppercase
        /// letter, so "firstName" becomes "First Name" and "getURL" becomes "Get U R L". A
        /// one-character string is just uppercased.
        /// </summary>
        public static string FromCamelCase(this string value, string separator = " ") {
            if (value == null) {
                return value;
            }

            if (value.Length < 2) {
                return value.ToUpper();
            }

            var result = value.Substring(0, 1).ToUpper();

            for (var x = 1; x < value.Length; x++) {
                if (char.IsUpper(value[x])) {
                    result += separator;
                }

                result += value[x].ToString();
            }

            return result;
        }

        public static string UnPascalCase(this string str, string separator = " ") {
            var sb = new StringBuilder();
            var index = 0;
            foreach (var ch in str) {
                var next = str.GetAtIndex(index + 1);

                // A capital gets the separator only when next, the character GetAtIndex returns
                // for the following position, is not uppercase, so a run of capitals stays
                // together until the capital that starts the next word.
                if (char.IsUpper(ch) && !char.IsUpper(next)) sb.Append(separator + ch.ToString());
                else sb.Append(ch.ToString());

                index++;
            }

            // With the default space separator, Trim removes the separator added before a leading
            // capital.
            return sb.ToString().Trim();
        }

        public static string FromPascalCase(this string str, string separator = " ") {
            return str.UnPascalCase(separator);
        }

        public static string EmptyIfNull(this string s) {
            return s ?? string.Empty;
        }
        /// <summary>
        /// Uses the TypeDescriptor converter for T, so ToNullable&lt;int&gt;("42") gives 42. Blank
        /// input, or any exception thrown while converting, leaves the result null.
        /// </summary>
        public static T? ToNullable<T>(this string s) where T: struct
        {
            var result = new T?();
            try
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    var conv = TypeDescriptor.GetConverter(typeof (T));
                    result = (T) conv.ConvertFrom(s);
                }
            }
            catch { }
            return result;
        }

        /// <summary>
        /// Tries types from narrowest to widest, and the first that parses wins. "42" becomes an
        /// int, "5000000000" a long, "1.5" a decimal, and "1e300" a double because it overflows
        /// decimal. After the numbers come bool, date and Guid, and otherwise the trimmed text is
        /// returned.
        /// </summary>
        public static object ParseToObject(this string input) {
            if (string.IsNullOrWhiteSpace(input))
                return null;

            input = input.Trim();

            var culture = CultureInfo.InvariantCulture;

            int intValue;
            // NumberStyles.Any lets TryParse accept group separators in any position, so it is
            // CheckThousands that rejects "1,23" here.
            if (int.TryParse(input, NumberStyles.Any, culture, out intValue) && CheckThousands(input, culture))
                return intValue;

            long longValue;
            if (long.TryParse(input, NumberStyles.Any, culture, out longValue) && CheckThousands(input, culture))
                return longValue;

            decimal decimalValue;
            if (decimal.TryParse(input, NumberStyles.Any, culture, out decimalValue) && CheckThousands(input, culture))
                return decimalValue;

            double doubleValue;
            if (double.TryParse(input, NumberStyles.Any, culture, out doubleValue) && CheckThousands(input, culture))
                return doubleValue;

            float floatValue;
            if (float.TryParse(input, NumberStyles.Any, culture, out floatValue) && CheckThousands(input, culture))
                return floatValue;

            bool boolValue;
            if (bool.TryParse(input, out boolValue))
                return boolValue;

            DateTimeOffset dateTimeOffsetValue;
            // AssumeUniversal makes text without an offset be read as UTC.
            if (DateTimeOffset.TryParse(input, culture, DateTimeStyles.AssumeUniversal, out dateTimeOffsetValue))
                return dateTimeOffsetValue;

            DateTime dateTimeValue;
            if (DateTime.TryParse(input, culture, DateTimeStyles.AssumeUniversal, out dateTimeValue))
                return dateTimeValue;

            Guid guidValue;
            if (Guid.TryParse(input, out guidValue))
                return guidValue;

            return input;
        }

        /// <summary>
        /// Every group after the first must have a length listed in NumberGroupSizes (3 for the
        /// invariant culture), not counting a decimal part; the first group may be shorter, but
        /// not longer. "1,234.5" passes, but "1,23" and "1234,567" fail. Text without a separator
        /// always passes.
        /// </summary>
        private static bool CheckThousands(string value, CultureInfo culture) {
            var groups = value.Split(new[] { culture.NumberFormat.NumberGroupSeparator }, StringSplitOptions.None);
            if (groups.Length <= 1) return true;

            // Only digits count in the first group, so a leading sign or currency symbol, as in
            // "-123,456", does not push it past the group size.
            if (groups[0].Count(char.IsDigit) > culture.NumberFormat.NumberGroupSizes.Max()) return false;
            foreach (var group in groups.Skip(1)) {
                // Everything from the decimal separator on is ignored, so the last group of
                // "1,234.56" is measured as "234".
                var length = @group.Split(new[] { culture.NumberFormat.NumberDecimalSeparator }, StringSplitOptions.None)[0].Length;
                if (!culture.NumberFormat.NumberGroupSizes.Contains(length)) return false;
            }
            return true;
        }
    }
}
