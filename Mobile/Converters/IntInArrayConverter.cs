/*
 * Returns whether the int binding value is one of the ints passed as the converter parameter, such
 * as an int array. A parameter that is not a sequence of ints gives false. The value must be a
 * boxed int, and converting back throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Mobile.Converters
{
    public class IntInArrayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var arrayInts = parameter as IEnumerable<int>;
            if (arrayInts != null)
            {
                return arrayInts.Contains((int)value);

            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
