/*
 * Calendar helpers for DateTime: range tests, period boundaries, weekday stepping and elapsed-time
 * measures. The elapsed-time measures put their two arguments in order with Min and Max first, so
 * swapping the arguments does not change the result. MonthsBetween is the exception and returns a
 * signed difference. The millisecond-to-week measures form a chain, each one dividing the next
 * smaller unit, while months and years are counted by stepping whole calendar months. The Count*
 * extension methods forward to these statics. Boundary helpers end a period at its last
 * millisecond, 23:59:59.999, not at the next period's midnight.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{

    public static class DateTimeExtensions
    {
        /// <summary>
        /// This is not timezone aware
        /// </summary>
        public static int DaysBetween(this DateTime d1, DateTime d2)
        {
            // Counts every one-day step from the earlier value up to and including the later one,
            // so equal values give 1 and 1 Jan 00:00 to 3 Jan 00:00 gives 3. The time of day
            // counts too: 1 Jan 13:00 to 3 Jan 12:00 gives 2, because the step that lands on 3 Jan
            // 13:00 is already past the end. The list only serves as the counter.
            List<int> differences = new List<int>();
            var min = Min(d1, d2);
            int i = 1;
            for (; min <= Max(d1, d2); min = min.AddDays(1))
            {
                differences.Add(i);
                i++;
            }

            return differences.Count;
        }
        public static DateTime Next(this DateTime dt, DayOfWeek day)
        {
            // Starts one day ahead, so the result is strictly after dt. If dt already falls on the
            // given day, the result is the same weekday a week later. The time of day is kept.
            var retVal = dt.AddDays(1);

            while (retVal.DayOfWeek != day)
                retVal = retVal.AddDays(1);

            return retVal;
        }
        public static DateTime Last(this DateTime dt, DayOfWeek day)
        {
            // Mirror of Next: the result is strictly before dt, a full week back when dt is
            // already on the given day, with the time of day kept.
            var retVal = dt.AddDays(-1);

            while (retVal.DayOfWeek != day)
                retVal = retVal.AddDays(-1);

            return retVal;
        }
        public static bool Between(this DateTime dt, DateTime? first, DateTime? second, bool includeFirst = true, bool includeSecond = false)
        {
            // With both bounds missing there is no range and the answer is false. With one bound
            // missing, that side becomes DateTime.MinValue or MaxValue, so the range is open on
            // that side.
            if (first == null && second == null)
                return false;

            var date1 = first ?? DateTime.MinValue;
            var date2 = second ?? DateTime.MaxValue;
            // The bounds are reordered, so includeFirst applies to the earlier bound and
            // includeSecond to the later one, whichever argument each came from. The default is
            // half-open: Between(d, 1 Jan, 1 Feb) is true for 1 Jan itself and false for 1 Feb.
            var min = Min(date1, date2);
            var max = Max(date1, date2);

            if (includeFirst && includeSecond)
                return dt >= min && dt <= max;
            if (includeFirst && !includeSecond)
                return dt >= min && dt < max;
            if (!includeFirst && includeSecond)
                return dt > min && dt <= max;
            return dt > min && dt < max;
        }

        public static bool BetweenOrEquals(this DateTime dt, DateTime? first, DateTime? second)
        {
            return dt.Between(first, second, true, true);
        }

        public static DateDifference Difference(this DateTime dt, DateTime to)
        {
            return new DateDifference(dt, to);
        }

        public static bool IsNear(this DateTime dt, DateTime other, TimeSpan window)
        {
            // Uses the absolute gap and a strict test, so two values exactly one window apart are
            // not near.
            DateTime max = Max(dt, other);
            DateTime min = Min(dt, other);

            var diff = max.Subtract(min);
            return (diff < window);
        }

        //static methods

        /// <summary>
        /// Checks if the given Range has a leap year 
        /// within it (is a leap year or contains a leap year)
        /// </summary>
        public static bool ContainsLeapYear(DateTime from, DateTime dt)
        {
            // Walks month by month from `from` while it is still before dt, and returns true as
            // soon as a step lands in a 29-day February. Example: 15 Jan 2024 to 1 Mar 2024 visits
            // 15 Feb 2024 and returns true. When from is not before dt, the result is false
            // without any check.
            for (; from < dt; from = from.AddMonths(1))//loop dates by months
            {
                if (from.Month == 2 && DateTime.DaysInMonth(from.Year, from.Month) > 28)
                    return true;
            }

            return false;
        }

        public static double MillisecondsDifference(DateTime from, DateTime to)
        {
            // Returns the absolute difference. The Seconds through Weeks methods below divide this
            // result further, so all of them return fractional values: 36 hours gives
            // DaysDifference 1.5.
            return (Max(from, to).Subtract(Min(from, to)).TotalMilliseconds);
        }
        public static double SecondsDifference(DateTime from, DateTime to)
        {
            return (MillisecondsDifference(from, to) / 1000);
        }
        public static double MinutesDifference(DateTime from, DateTime to)
        {
            return (SecondsDifference(from, to) / 60);
        }
        public static double HoursDifference(DateTime from, DateTime to)
        {
            return (MinutesDifference(from, to) / 60);
        }
        public static double DaysDifference(DateTime from, DateTime to)
        {
            return (HoursDifference(from, to) / 24);
        }
        public static double WeeksDifference(DateTime from, DateTime to)
        {
            return (DaysDifference(from, to) / 7);
        }

        public static double YearsDifference(DateTime from, DateTime to)
        {
            // Built on the whole-month count, so 13 counted months give 13 / 12 ≈ 1.083 years.
            return (MonthsDifference(from,to) / 12);
        }

        public static double MonthsDifference(DateTime from, DateTime to)
        {
            double count = 0;
            // Counts month steps from the earlier value that are still before the later one, so
            // any month that has started counts in full. 1 Jan to 1 Feb gives 1, 1 Jan to 2 Feb
            // gives 2, and equal values give 0.
            for (var dt = Min(from, to); dt < Max(from, to); dt = dt.AddMonths(1))
            {
                count++;
            }
            return (count);
        }

        public static DateTime Max(DateTime dt1, DateTime dt2)
        {
            // On a tie the first argument is returned, and Min does the same.
            return (dt1 >= dt2 ? dt1 : dt2);
        }
        public static DateTime Min(DateTime dt1, DateTime dt2)
        {
            return (dt1 <= dt2 ? dt1 : dt2);
        }

        /// <summary>
        /// The Count* methods are extension-method forms of the static differences above and return
        /// the same absolute, fractional results.
        /// </summary>
        public static double CountMilliseconds(this DateTime from, DateTime to)
        {
            return (DateTimeExtensions.MillisecondsDifference(from, to));
        }
        public static double CountSeconds(this DateTime from, DateTime to)
        {
            return (DateTimeExtensions.SecondsDifference(from, to));
        }
        public static double CountMinutes(this DateTime from, DateTime to)
        {
            return (DateTimeExtensions.MinutesDifference(from, to));
        }
        public static double CountHours(this DateTime from, DateTime to)
        {
            return (DateTimeExtensions.HoursDifference(from, to));
        }
        public static double CountDays(this DateTime from, DateTime to)
        {
            return (DateTimeExtensions.DaysDifference(from, to));
        }
        public static double CountWeeks(this DateTime from, DateTime to)
        {
            return (DateTimeExtensions.WeeksDifference(from, to));
        }
        public static double CountYears(this DateTime from, DateTime to)
        {
            return (DateTimeExtensions.YearsDifference(from, to));
        }

        public static double CountMonths(this DateTime from, DateTime to)
        {
            return (DateTimeExtensions.MonthsDifference(from, to));
        }

        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            // Adding 7 before the modulo keeps the day offset in 0..6, since C# % can return a
            // negative number. With a Monday start, a Wednesday gives (7 + 3 - 1) % 7 = 2 days
            // back. A Sunday gives (7 + 0 - 1) % 7 = 6, the Monday before it.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.AddDays(-1 * diff).Date;
        }

        public static DateTime EndOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            // Six days after the start of the week, at 23:59:59.999.
            return dt.StartOfWeek(startOfWeek).AddDays(6).EndOfDay();
        }

        public static DateTime BeginningOfMonth(this DateTime  dt)
        {
            // Steps back Day - 1 days and drops the time, so 17 Mar 10:30 becomes 1 Mar 00:00.
            return dt.AddDays(-(dt.Day - 1)).Date;
        }

        public static DateTime BeginningOfNextMonth(this DateTime dt)
        {
            // The month's last millisecond plus one day lands on the next month's first day, and
            // Date trims that to midnight.
            return dt.EndOfMonth().AddDays(1).Date;
        }

        public static DateTime EndOfMonth(this DateTime dt)
        {
            var daysInMonth = DateTime.DaysInMonth(dt.Year, dt.Month);
            // Moves to the last day of the month, then on to the following midnight, then one
            // millisecond back. Example: 10 Feb 2024 moves 19 days to 29 Feb, then to 1 Mar 00:00,
            // and ends at 29 Feb 23:59:59.999.
            return dt.Date.AddDays(daysInMonth - dt.Day).AddDays(1).AddMilliseconds(-1);
        }

        public static DateTime BeginningOfYear(this DateTime dt)
        {
            // Keeps dt's Kind, so UTC and local values stay as they were.
            return new DateTime(dt.Year, 1, 1, 0, 0, 0, dt.Kind);
        }

        public static DateTime EndOfYear(this DateTime dt)
        {
            // The next year's first midnight minus one millisecond. For year 9999 the constructor
            // throws, because year 10000 is out of range.
            return new DateTime(dt.Year + 1, 1, 1, 0, 0, 0, dt.Kind).AddMilliseconds(-1);
        }

        public static DateTime Yesterday(this DateTime dt)
        {
            return dt.AddDays(-1);
        }

        public static DateTime Tomorrow(this DateTime dt)
        {
            return dt.AddDays(1);
        }

        public static DateTime EndOfDay(this DateTime dt)
        {
            return dt.Date.AddDays(1).AddMilliseconds(-1);
        }

        public static DateTime SetTime(this DateTime dt, TimeSpan time)
        {
            // Replaces the time of day with `time` counted from midnight. A span longer than 24
            // hours carries into later days.
            return dt.Date.Add(time);
        }

        public static Int32 MonthsBetween(this DateTime d1, DateTime d2)
        {
            // Signed difference of calendar month numbers, d1 minus d2, ignoring the day. March
            // 2024 against November 2023 gives (24288 + 3) - (24276 + 11) = 4, and any two dates
            // in the same month give 0.
            return (((d1.Year * 12) + d1.Month) - ((d2.Year * 12) + d2.Month));
        }

        public static DateTime SetTime(this DateTime dt, TimeSpan time, TimeZoneInfo timeZone)
        {
            // The time of day is set on the UTC date, so `time` is read as a UTC clock time before
            // the result is shown in timeZone. ToUniversalTime treats a value of unspecified Kind
            // as local.
            return TimeZoneInfo.ConvertTimeFromUtc(dt.ToUniversalTime().SetTime(time), timeZone);
        }
        public static DateTime ForTimeZone(this DateTime dt, TimeZoneInfo timeZone)
        {
            // Converts through UTC, so dt's Kind decides how it is read: local and unspecified
            // values are first shifted from the machine's local time.
            return (TimeZoneInfo.ConvertTimeFromUtc(dt.ToUniversalTime(), timeZone));
        }
    }
}
