using System;
using System.Globalization;
using Xamarin.Forms;

namespace Common.Converters
{
    /// <summary>
    /// Shows a date in local time with the format given as parameter ("g" when none); a missing
    /// date shows as empty text.
    /// </summary>
    public class DateToStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var format = parameter as string ?? "g";
            switch (value)
            {
                case DateTimeOffset offset:
                    return offset.LocalDateTime.ToString(format, culture);
                case DateTime date:
                    return date.ToString(format, culture);
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Shows a flag as "Yes" or "No".
    /// </summary>
    public class BooleanToYesNoValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? "Yes" : "No";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "Yes".Equals(value as string, StringComparison.OrdinalIgnoreCase);
        }
    }
}
