/*
 * Maps a SOLAS method name to a description: "Method 2", in any letter case, becomes "Cargo
 * Weighed", and any other non-blank string becomes "Weighbridge". Null, blank and non-string
 * values pass through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Converters
{
    public class SolasMethodToDescriptionValueConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string stringValue && !string.IsNullOrWhiteSpace(stringValue))
            {
                return stringValue.Equals("Method 2", StringComparison.InvariantCultureIgnoreCase)
                    ? "Cargo Weighed"
                    : "Weighbridge";
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
