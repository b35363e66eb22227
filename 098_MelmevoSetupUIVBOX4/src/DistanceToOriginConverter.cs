/*
 * One-way binding converter that puts a distance, formatted with two decimals, into a resource
 * format string.
 */
using Melmevo.SetupUI.VBOX4.Properties;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    class DistanceToOriginConverter : IValueConverter
    {
        public object Convert(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Only a boxed double passes this test, so null or a boxed int such as 3 shows three
            // dashes, while 1.5 becomes "1.50".
            string distanceToOriginInMeters = value is double ? ((double)value).ToString("0.00") : "---";

            return string.Format(AdasResources.DistanceToOrigin, distanceToOriginInMeters);
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
