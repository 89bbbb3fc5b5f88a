/*
 * Upper-cases the text form of a value in both directions using the current culture; a null value
 * stays null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Converters
{
    public class StringToUpper : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => value?.ToString()?.ToUpper();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => this.Convert(value, targetType, parameter, culture);
    }
}
