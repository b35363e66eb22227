using Melmevo.Geodetics;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Converter to convert geodetics into XY co-ords
    /// </summary>
    internal class CurrentPositionXYConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Converts the current position, the reference position and the heading into a string of rotated X and Y co-ords.
        /// </summary>
        /// <param name="values">The current <see cref="Geodetic"/>, the reference <see cref="Geodetic"/> and the heading angle.</param>
        /// <param name="targetType">This parameter is sent from WPF but is not used in this converter.</param>
        /// <param name="parameter">This parameter is sent from WPF but is not used in this converter.</param>
        /// <param name="culture">This parameter is sent from WPF but is not used in this converter.</param>
        /// <returns>The formatted XY co-ords, or an empty string if the values are not valid.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the current position, the reference position and the heading, in that order.
            // Any other type, including WPF's UnsetValue while bindings resolve, gives an empty
            // string.
            if (values[0] is Geodetic geo1
                && values[1] is Geodetic geo2
                && values[2] is double angle)
            {
                // North/east/down offsets between the current position and the reference. The
                // position is rebuilt from geo1's latitude, longitude and altitude before the
                // call.
                LocalTangentPlane ltp = new Geodetic(geo1.Latitude, geo1.Longitude, geo1.Altitude).ToNed(ref geo2);

                // East and North go in as X and Y. The rotation is the heading minus 90, so a
                // heading of 90 rotates by zero.
                var rotatedPoint = ConverterHelper.RotatePoint(ltp.East, ltp.North, ltp.Down, angle - 90);

                // Y is negated before display. Both values show two decimals in the current thread
                // culture, not the culture argument, e.g. 1.234 shows as 1.23.
                return string.Format(Properties.AdasResources.CurrentPositionXY, rotatedPoint.X.ToString("0.00"), (-rotatedPoint.Y).ToString("0.00"));
            }
            else
                return "";
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <returns>Throws a <see cref="System.NotImplementedException"/>.</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
