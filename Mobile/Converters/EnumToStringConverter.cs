/*
 * Shows a JobStatus as its member name and parses text back into a JobStatus. Convert expects a
 * JobStatus value, and ConvertBack expects a string that matches a member name or number.
 */
using Contracts.Enumerations;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Converters
{
    public class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((JobStatus)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {

            return Enum.Parse(typeof(JobStatus), value.ToString());
        }
    }
}
