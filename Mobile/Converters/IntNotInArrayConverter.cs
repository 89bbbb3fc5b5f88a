/*
 * Returns true when the int binding value is absent from the ints passed as the converter
 * parameter, such as an int array. A parameter that is not a sequence of ints also gives true. The
 * value must be a boxed int, and converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Mobile.Converters
{
    public class IntNotInArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var arrayInts = parameter as IEnumerable<int>;
            if (arrayInts != null)
            {
                return false == arrayInts.Contains((int)value);

            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
