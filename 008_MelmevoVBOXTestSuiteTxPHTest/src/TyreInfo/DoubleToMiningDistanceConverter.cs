/*
 * Shows a distance stored in kilometres as text and parses edited text back to kilometres. Miles
 * are used whenever the speed unit setting is miles per hour, in both directions. Non-double
 * input, blank text and unparsable text all give null.
 */
using System.Globalization;
using System.Windows.Data;
using Melmevo.DataSource;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.TxPHTest.TyreInfo
{
    /// <summary>
    /// Double to mining distance converter
    /// </summary>
    internal class DoubleToMiningDistanceConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            double? distance = value as double?;
            if (distance.HasValue)
            {
                if (FormatOptions.Instance.Speed.Units == SpeedUnit.MilesPerHour)
                {   // Convert from kilometres to metres, then from metres to miles.
                    distance = distance * 1000 * DistanceConstants.MetresToMiles;
                }

                // The format is "#." followed by one '#' per configured decimal place. With 2
                // places it is "#.##", so 12.5 prints "12.5", 0.3 prints ".3" and 0 prints an
                // empty string.
                return distance.Value.ToString($"#.{new string('#', (int)FormatOptions.Instance.Distance.DecimalPlaces)}");
            }

            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            string text = value as string;
            if (string.IsNullOrWhiteSpace(text))
            { // Just empty the distance..
                return null;
            }

            double result;
            // Parses with the current culture. A mile value is divided by the metres-to-miles
            // factor and then by 1000, reversing Convert.
            if (double.TryParse(text, out result))
            {
                if (FormatOptions.Instance.Speed.Units == SpeedUnit.MilesPerHour)
                {
                    result = result / DistanceConstants.MetresToMiles / 1000; // Convert the user units back to the canonical kilometres.. 
                }

                return result;
            }

            return null;
        }
    }
}
