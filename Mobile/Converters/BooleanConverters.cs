using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Converters
{
    /// <summary>
    /// True when the value is not null.
    /// </summary>
    public class NotNullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// True when the value is null.
    /// </summary>
    public class NullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Turns true into false and false into true, both ways.
    /// </summary>
    public class BooleanInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool flag && flag);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool flag && flag);
    }

    /// <summary>
    /// True when the value's text is neither null nor empty.
    /// </summary>
    public class StringIsNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value?.ToString());

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// True when the value's text is null or empty.
    /// </summary>
    public class StringIsNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => string.IsNullOrEmpty(value?.ToString());

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The opposite of <see cref="ArrayContainsValueConverter"/>: true when the enum value's name
    /// is not in the array passed as parameter.
    /// </summary>
    public class ArrayExcludesValueConverter : IValueConverter
    {
        private readonly ArrayContainsValueConverter _contains = new ArrayContainsValueConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)_contains.Convert(value, targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Shows TrueColor for true and FalseColor otherwise.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; }

        public Color FalseColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool flag && flag ? TrueColor : FalseColor;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
