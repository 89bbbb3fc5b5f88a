/*
 * Numbers the months from January = 1 to December = 12, matching DateTime.Month.
 */
namespace Common
{
    public enum Month
    {
        January = 1,
        February,
        March,
        April,
        May,
        June,
        July,
        August,
        September,
        October,
        November,
        December
    }
}
