using System;

namespace Common
{
    /// <summary>
    /// Represents date difference between to date instance to another date instance along with the time span comparison.
    /// </summary>
    public sealed class DateDifference
    {
        DateTime fromDate;
        DateTime toDate;
        int year;
        int month;
        int day;
        /// <summary>
        /// The -1 stands for February, whose length is resolved from the leap year of the start
        /// date.
        /// </summary>
        int[] monthDay = { 31, -1, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };

        /// <summary>
        /// Initializes a new instance of the <see cref="DateDifference"/> class.
        /// </summary>
        public DateDifference(DateTime d1, DateTime d2)
        {
            // The dates are ordered so that fromDate is never later than toDate, and every
            // component comes out non-negative.
            if (d1 > d2)
            {
                this.fromDate = d2;
                this.toDate = d1;
            }
            else
            {
                this.fromDate = d1;
                this.toDate = d2;
            }

            int extraMonthDay = 0;

            // When the end day is earlier than the start day, a month's worth of days is borrowed
            // using the length of the start month. For example, Jan 31 to Mar 1 in a non-leap year
            // gives 1 + 31 - 31 = 1 day.
            if (this.fromDate.Day > this.toDate.Day)
            {
                extraMonthDay = this.monthDay[this.fromDate.Month - 1];
            }

            if (extraMonthDay == -1)
            {
                if (DateTime.IsLeapYear(this.fromDate.Year))
                {
                    extraMonthDay = 29;
                }
                else
                {
                    extraMonthDay = 28;
                }
            }

            if (extraMonthDay != 0)
            {
                this.day = (this.toDate.Day + extraMonthDay) - this.fromDate.Day;
                // After a borrow, extraMonthDay becomes a carry of one month for the next step.
                extraMonthDay = 1;
            }
            else
            {
                this.day = this.toDate.Day - this.fromDate.Day;
            }

            // Months borrow from the year in the same way. Continuing the example, 3 - (1 + 1) = 1
            // month and 0 years, so the result is 0y 1m 1d.
            if ((this.fromDate.Month + extraMonthDay) > this.toDate.Month)
            {
                this.month = (this.toDate.Month + 12) - (this.fromDate.Month + extraMonthDay);
                extraMonthDay = 1;
            }
            else
            {
                this.month = this.toDate.Month - (this.fromDate.Month + extraMonthDay);
                extraMonthDay = 0;
            }

            this.year = this.toDate.Year - (this.fromDate.Year + extraMonthDay);
        }

        /// <summary>
        /// Returns a string representation of the interval
        /// </summary>
        /// <returns>
        /// The <see cref="string"/> representation of this instance.
        /// </returns>
        public override string ToString()
        {
            return this.year.ToString() + " Year(s), " + this.month.ToString() + " month(s), " + this.day.ToString() + " day(s)";
        }

        /// <summary>
        /// Gets the number of years between the two provided dates.
        /// </summary>
        public int Years
        {
            get
            {
                return this.year;
            }
        }

        /// <summary>
        /// Gets the number of months between the two provided dates.
        /// </summary>
        public int Months
        {
            get
            {
                return this.month;
            }
        }

        /// <summary>
        /// Gets the number of days between the two provided dates.
        /// </summary>
        public int Days
        {
            get
            {
                return this.day;
            }
        }

        /// <summary>
        /// Gets a <see cref="TimeSpan"/> instance representing the difference between the two provided dates.
        /// </summary>
        public TimeSpan ToTimeSpan()
        {
            // The span is never negative because the dates were ordered on construction.
            return toDate.Subtract(fromDate);
        }

        /// <summary>
        /// Implicitly converts a <see cref="DateDifference"/> instance to a <see cref="TimeSpan"/> instance, representing the difference between the two dates.
        /// </summary>
        public static implicit operator TimeSpan(DateDifference difference)
        {
            return difference.ToTimeSpan();
        }

        /// <summary>
        /// Returns a value indicatng whether the first specified <see cref="DateDifference"/> instance is
        /// lesser than the second <see cref="DateDifference"/>.
        /// </summary>
        public static bool operator <(DateDifference c1, DateDifference c2)
        {
            // Comparisons use the exact time spans, not the year, month and day components, so two
            // differences with equal components but different February lengths can differ.
            return c1.ToTimeSpan() < c2.ToTimeSpan();
        }

        /// <summary>
        /// Returns a value indicatng whether the first specified <see cref="DateDifference"/> instance is
        /// greater than the second <see cref="DateDifference"/>.
        /// </summary>
        public static bool operator >(DateDifference c1, DateDifference c2)
        {
            return c1.ToTimeSpan() > c2.ToTimeSpan();
        }

        /// <summary>
        /// Returns a value indicatng whether the first specified <see cref="DateDifference"/> instance is
        /// equal to the second <see cref="DateDifference"/>.
        /// </summary>
        public static bool operator ==(DateDifference c1, DateDifference c2)
        {
            return c1?.ToTimeSpan() == c2?.ToTimeSpan();
        }

        /// <summary>
        /// Returns a value indicatng whether the first specified <see cref="DateDifference"/> instance is
        /// not equal to the second <see cref="DateDifference"/>.
        /// </summary>
        public static bool operator !=(DateDifference c1, DateDifference c2)
        {
            return c1?.ToTimeSpan() != c2?.ToTimeSpan();
        }
    }
}
