/*
 * Flags for time-span parts start at bit 1 (value 2), and Default combines all four into 30.
 */
namespace Common
{
    using System;

    [Flags]
    public enum TimeSpanFormat
    {
        Default = Days | Hours | Minutes | Seconds,
        Days = 1 << 1,
        Hours = 1 << 2,
        Minutes = 1 << 3,
        Seconds = 1 << 4
    }
}
