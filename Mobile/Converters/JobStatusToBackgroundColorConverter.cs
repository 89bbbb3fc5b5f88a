/*
 * Picks a background colour from a JobStatus: Completed and Submitted share one fixed colour,
 * Accepted has another, and every other status uses Color.Default. The bound value must be a
 * JobStatus, and converting back throws.
 */
using Contracts.Enumerations;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile.Converters
{
    public class JobStatusToBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var jobStatus = (JobStatus)value;
            switch (jobStatus)
            {
                case JobStatus.Completed:
                case JobStatus.Submitted:
                    return Color.FromHex("#c5e0d3");
                case JobStatus.Accepted:
                    return Color.FromHex("#eed3c5");
                default:
                    return Color.Default;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
