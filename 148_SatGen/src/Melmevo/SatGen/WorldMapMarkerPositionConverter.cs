using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Melmevo.Core;
using Melmevo.Geodetics;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Converter used to calculate the pixel location of the current position in the log on the map
    /// </summary>
    internal class WorldMapMarkerPositionConverter : IMultiValueConverter
    {
        #region Public Methods

        /// <summary>
        /// Conversion to the new position after the size of the window has been changed
        /// </summary>
        /// <param name="values">Values provided</param>
        /// <param name="targetType">Target type</param>
        /// <param name="parameter">Parameter. Use Lat if we want y, Long if we need to get x as a result</param>
        /// <param name="culture">Culture info</param>
        /// <returns>Returns a value of the map</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Any parameter other than "lat" in any case, including null, selects the longitude
            // result.
            bool useLatitude = parameter?.ToString()?.ToLowerInvariant() == "lat";
            Geodetic? newPosition = values.FirstOrDefault() as Geodetic?;
            // A missing or non-numeric size becomes 0, which the check below turns into
            // UnsetValue.
            double actualWidth = BindingHelper.ConvertToDouble(values.ElementAtOrDefault(1)) ?? 0;
            double actualHeight = BindingHelper.ConvertToDouble(values.ElementAtOrDefault(2)) ?? 0;

            // UnsetValue lets the binding use its fallback value instead of placing the marker
            // when there is no position or no usable size yet.
            if (newPosition == null || actualWidth <= 0 || (double.IsInfinity(actualWidth) || double.IsNaN(actualWidth)) || actualHeight <= 0 || (double.IsInfinity(actualHeight) || double.IsNaN(actualHeight)))
            {
                return DependencyProperty.UnsetValue;
            }

            double verticalMapCenter = 0.5 * actualHeight;
            double result;
            if (useLatitude)
            {
                // Worked example: width 364, height 200, latitude 0 gives 360 × 0.5 − 100 = 80.
                result = (actualWidth - 4) * (0.5 - newPosition.Value.Latitude / 180) - verticalMapCenter;
            }
            else
            {
                result = (actualWidth - 4) * (1 + newPosition.Value.Longitude / 180) * 0.5 - verticalMapCenter;
            }

            return result;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="targetTypes">Target type</param>
        /// <param name="parameter">Parameter</param>
        /// <param name="culture">Culture Info</param>
        /// <returns>Values in an array</returns>
        /// <exception cref="NotSupportedException">Method not supported</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
