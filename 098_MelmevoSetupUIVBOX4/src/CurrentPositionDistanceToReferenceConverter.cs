using Melmevo.Geodetics;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Converter to convert XY values into a string
    /// </summary>
    internal class CurrentPositionDistanceToReferenceConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Converts the current position and the reference position into a string of the surface distance between them.
        /// </summary>
        /// <param name="values">The current <see cref="Geodetic"/> and the reference <see cref="Geodetic"/>.</param>
        /// <param name="targetType">This parameter is sent from WPF but is not used in this converter.</param>
        /// <param name="parameter">This parameter is sent from WPF but is not used in this converter.</param>
        /// <param name="culture">This parameter is sent from WPF but is not used in this converter.</param>
        /// <returns>The formatted distance, or an empty string if the values are not valid.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Needs the current position first and the reference second. Anything else, such as an
            // unset binding, yields an empty string.
            if (values[0] is Geodetic vboxGeo
                && values[1] is Geodetic referenceGeo)
            {
                // Distance is measured from the reference to the current position. "F2" uses the
                // current thread culture, e.g. 12.346 shows as 12.35.
                return string.Format(Properties.AdasResources.DistanceToTarget, referenceGeo.SurfaceDistance(ref vboxGeo).ToString("F2"));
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
