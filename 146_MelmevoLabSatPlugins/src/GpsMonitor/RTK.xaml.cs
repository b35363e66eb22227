/*
 * Formats NMEA library Latitude and Longitude values as degree, minute and second text for WPF
 * binding, with the hemisphere letter taken from the sign of DecimalDegrees rather than from the
 * Degrees field.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melmevo.LabSat.Plugins.GpsMonitor {
    public class CoordinateConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            var coord = new StringBuilder();

            // Seconds go through Math.Round, which rounds halves to even, so Degrees 51, Minutes
            // 30, Seconds 12.6 gives 51°30'13"N, while 12.5 seconds would give 12.
            if (value is Melmevo.Libraries.Nmea.Latitude) {
                var lat = (Melmevo.Libraries.Nmea.Latitude)value;

                coord.Append(lat.Degrees);
                coord.Append("°");
                coord.Append(lat.Minutes);
                coord.Append("'");
                coord.Append(Math.Round(lat.Seconds));
                coord.Append("\"");
                coord.Append(lat.DecimalDegrees < 0 ? "S" : "N");
            }

            if (value is Melmevo.Libraries.Nmea.Longitude) {
                var lon = (Melmevo.Libraries.Nmea.Longitude)value;

                coord.Append(lon.Degrees);
                coord.Append("°");
                coord.Append(lon.Minutes);
                coord.Append("'");
                coord.Append(Math.Round(lon.Seconds));
                coord.Append("\"");
                coord.Append(lon.DecimalDegrees < 0 ? "W" : "E");
            }

            // Any other value type, including null, matches neither check and yields an empty
            // string.
            return coord.ToString();
        }

        /// <summary>
        /// Conversion is one-way; converting back always returns an empty string.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            return string.Empty;
        }
    }
}
