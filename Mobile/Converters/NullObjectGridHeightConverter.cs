/*
 * Collapses a grid row to zero height when the bound value is null or its text form is empty, and
 * otherwise sizes the row to its content with Auto. Converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Converters
{
    public class NullObjectGridHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (object.Equals(value, null) || string.IsNullOrEmpty(value.ToString())) ? new GridLength(0) : new GridLength(1, GridUnitType.Auto);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
