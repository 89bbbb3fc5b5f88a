/*
 * Offset-keeping counterparts of the DateTime boundary helpers. Each result keeps dt's own Offset,
 * and periods are worked out on dt's wall-clock date in that offset, not in UTC or the machine's
 * zone. Results that go through .Date are rebuilt as a DateTimeOffset from that date with
 * dt.Offset.
 */
using System;

namespace Common
{
    public static class DateTimeOffsetExtensions
    {
        public static DateTimeOffset BeginningOfWeek(this DateTimeOffset dt, DayOfWeek startOfWeek)
        {
            // Same wrap-around day count as the DateTime version: with a Monday start, a Sunday
            // steps back 6 days.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            // .Date yields a DateTime, so it is given dt.Offset back rather than the local one.
            return new DateTimeOffset(dt.AddDays(-1 * diff).Date, dt.Offset);
        }

        public static DateTimeOffset EndOfWeek(this DateTimeOffset dt, DayOfWeek startOfWeek)
        {
            return dt.BeginningOfWeek(startOfWeek).AddDays(6).EndOfDay();
        }
        
        public static DateTimeOffset BeginningOfMonth(this DateTimeOffset dt)
        {
            return new DateTimeOffset(dt.AddDays(-(dt.Day - 1)).Date, dt.Offset);
        }

        public static DateTimeOffset BeginningOfNextMonth(this DateTimeOffset dt)
        {
            return new DateTimeOffset(dt.EndOfMonth().AddDays(1).Date, dt.Offset);
        }

        public static DateTimeOffset EndOfMonth(this DateTimeOffset dt)
        {
            var daysInMonth = DateTime.DaysInMonth(dt.Year, dt.Month);
            // Rebuilt at midnight in dt's offset before moving to the last day's 23:59:59.999, so
            // the end falls on dt's own calendar.
            return new DateTimeOffset(dt.Date, dt.Offset).AddDays(daysInMonth - dt.Day).AddDays(1).AddMilliseconds(-1);
        }

        public static DateTimeOffset BeginningOfYear(this DateTimeOffset dt)
        {
            return new DateTimeOffset(dt.Year, 1, 1, 0, 0, 0, dt.Offset);
        }

        public static DateTimeOffset EndOfYear(this DateTimeOffset dt)
        {
            // Year 9999 throws here, because the following year is out of range.
            return new DateTimeOffset(dt.Year + 1, 1, 1, 0, 0, 0, dt.Offset).AddMilliseconds(-1);
        }

        public static DateTimeOffset Yesterday(this DateTimeOffset dt)
        {
            return dt.AddDays(-1);
        }

        public static DateTimeOffset Tomorrow(this DateTimeOffset dt)
        {
            return dt.AddDays(1);
        }

        public static DateTimeOffset EndOfDay(this DateTimeOffset dt)
        {
            return new DateTimeOffset(dt.Date, dt.Offset).AddDays(1).AddMilliseconds(-1);
        }

        public static DateTimeOffset SetTime(this DateTimeOffset dt, TimeSpan time)
        {
            return new DateTimeOffset(dt.Date, dt.Offset).Add(time);
        }

        public static int MonthsBetween(this DateTimeOffset d1, DateTimeOffset d2)
        {
            // Signed month-number difference, d1 minus d2. It uses each value's own local year and
            // month, so the two offsets are never compared.
            return (((d1.Year * 12) + d1.Month) - ((d2.Year * 12) + d2.Month));
        }
    }
}
