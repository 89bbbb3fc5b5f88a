using System;
using System.Collections.Generic;
using System.Linq;

namespace Common {
    public static class TimeSpanExtensionMethods {
        /// <summary>
        ///   Renders a TimeSpan to a 00:00:00 (hhhh:mm:ss) format
        /// </summary>
        /// <param name="span"> </param>
        /// <returns> String </returns>
        public static string ToTimeString(this TimeSpan span) {
            // Days are folded into the hours, which can run past two digits: 1 day 2:03:04 gives
            // "26:03:04". Milliseconds are dropped.
            var totalHours = span.Days*24;
            return
                (totalHours + span.Hours).ToString("00")
                + ":" + span.Minutes.ToString("00")
                + ":" + span.Seconds.ToString("00");
        }

        /// <summary>
        ///   Modifies a TimeSpan to display as 2 days, 4 hours, 9 minutes.
        /// </summary>
        /// <param name="span"> </param>
        /// <returns> String </returns>
        public static string ToReadableString(this TimeSpan span) {
            // Seconds and smaller units are dropped, so spans under a minute and negative spans
            // give an empty string. Units are always plural: 9 days 4 hours gives "1 weeks, 2
            // days, 4 hours".
            var formatted = string.Format("{0}{1}{2}{3}",
                span.Days/7 > 0 ? string.Format("{0:0} weeks, ", span.Days/7) : string.Empty,
                span.Days%7 > 0 ? string.Format("{0:0} days, ", span.Days%7) : string.Empty,
                span.Hours > 0 ? string.Format("{0:0} hours, ", span.Hours) : string.Empty,
                span.Minutes > 0 ? string.Format("{0:0} minutes, ", span.Minutes) : string.Empty);

            if (formatted.EndsWith(", ")) formatted = formatted.Substring(0, formatted.Length - 2);

            return formatted;
        }

        /// <summary>
        ///   Conversion between time formats
        /// </summary>
        /// <param name="span"> </param>
        /// <param name="format"> </param>
        /// <param name="formatString"> If null, format will be '{0}:{1}:{2}' and the value at the beginning will graduate in days, hours and mins according to the specified Format. </param>
        /// <returns> </returns>
        public static string ToString(this TimeSpan span, TimeSpanFormat format, string formatString) {
            // Units left out of the format are folded into their neighbours. With only hours and
            // minutes, 1 day 2:30:45 gives hours 26 and minutes 30.75, printed as "26:30.75".
            var list = new List<double>();
            double days = span.Days;
            if (!format.Has(TimeSpanFormat.Hours))
                days += span.Hours/24d;
            double hours = span.Hours;
            if (!format.Has(TimeSpanFormat.Days))
                hours += span.Days*24d;
            if (!format.Has(TimeSpanFormat.Minutes))
                hours += span.Minutes/60d;
            double minutes = span.Minutes;
            if (!format.Has(TimeSpanFormat.Hours))
                minutes += span.Hours*60d;
            if (!format.Has(TimeSpanFormat.Seconds))
                minutes += span.Seconds/60d;
            double seconds = span.Seconds;
            if (!format.Has(TimeSpanFormat.Minutes))
                seconds += span.Minutes*60d;
            if (format.Has(TimeSpanFormat.Days))
                list.Add(days);
            if (format.Has(TimeSpanFormat.Hours))
                list.Add(hours);
            if (format.Has(TimeSpanFormat.Minutes))
                list.Add(minutes);
            // Seconds are rounded to whole numbers only when formatString is null or empty.
            if (format.Has(TimeSpanFormat.Seconds))
                list.Add(formatString.IsNullOrEmpty() ? Math.Round(seconds, 0) : seconds);
            return formatString == null
                ? string.Join(":", list.Select(input => input.ToString("00.##")).ToArray())
                : string.Format(formatString, list.Select(input => (object) input).ToArray());
        }

        /// <summary>
        ///   Conversion between time formats
        /// </summary>
        /// <param name="span"> </param>
        /// <param name="format"> </param>
        /// <returns> </returns>
        public static string ToString(this TimeSpan span, TimeSpanFormat format) {
            return ToString(span, format, null);
        }
    }
}
