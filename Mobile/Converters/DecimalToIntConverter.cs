/*
 * Rounds a value to a whole int for display, returning 0 when the value is null or cannot be
 * parsed. In the other direction it parses text to a decimal, falling back to zero.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Converters
{
    public class DecimalToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int returnValue = 0;
            if (value != null)
            {
                if (decimal.TryParse(value?.ToString(), out decimal decimalValue))
                {
                    // The "f0" format drops the decimals with rounding, e.g. 12.6 becomes "13" and
                    // then 13; a value outside the int range fails to parse and leaves 0.
                    int.TryParse(decimalValue.ToString("f0"), out returnValue);
                }
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => decimal.TryParse(value.ToString(), out var number) ? number : decimal.Zero;
    }
}
