/*
 * Returns true when an enum binding value appears in the array passed as the converter parameter,
 * matching elements by their ToString form. Non-enum values, null values and parameters that are
 * not arrays all give false, and converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Converters
{
	public class ArrayContainsValueConverter : IValueConverter
	{
		private bool TryParseEnumExact(Type type, string value, out object result)
		{
			result = null;

			try
			{
				result = Enum.Parse(type, value);
			}
			catch (Exception) { }

			return result != null;
		}

		private bool ArrayContains(object value, Array array, Func<object, string> comparer)
		{
			var contains = false;

			if (value != null)
			{
				// The match is by string, so JobStatus.Accepted matches either an element
				// "Accepted" or the enum value itself; null elements are skipped.
				var test = comparer.Invoke(value);

				foreach (var item in array)
				{
					if (item != null && comparer.Invoke(item) == test)
					{
						contains = true;
						break;
					}
				}
			}

			return contains;
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var result = false;

			if (value != null)
			{
				var valueType = value.GetType();
				if (parameter != null && parameter.GetType().IsArray && parameter is Array array)
				{
					object parsed = null;
					if (valueType.IsEnum && TryParseEnumExact(valueType, value.ToString(), out parsed))
					{
						result = ArrayContains(parsed, array, o => o.ToString());
					}
				}
			}

			return result;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
