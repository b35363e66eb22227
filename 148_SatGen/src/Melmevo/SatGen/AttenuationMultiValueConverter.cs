using System;
using System.Linq;
using System.Windows.Data;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Multi value binding converter for determining maximum attenuation level. The first value is UI provided
    /// and the second the value from the minimum calculated output power.
    /// </summary>
    public class AttenuationMultiValueConverter : IMultiValueConverter
    {
        /// <summary>
        /// Calculates maximum attenuation level by comparing client provided value with the calculated one.
        /// </summary>
        /// <param name="values">User provided value and the calculated one</param>
        /// <param name="targetType">unused</param>
        /// <param name="parameter">unused</param>
        /// <param name="culture">unused</param>
        /// <returns>Maximum attenuation value</returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Maximum attenuation is configurable but shouldn't be set smaller than the calculated required max attenuation
            var maxAttenuation = BindingHelper.ConvertToDouble(values?.FirstOrDefault()) ?? 0;
            // A missing or unconvertible calculated value counts as 55, and a missing user value
            // counts as 0, which yields 55.
            var calculatedMax = BindingHelper.ConvertToDouble(values?.ElementAtOrDefault(1)) ?? 55;

            // The result is the larger of the two values. A user value of 40 against a calculated
            // 55 gives 55; a user value of 70 gives 70.
            if (maxAttenuation < calculatedMax)
                return calculatedMax;

            return maxAttenuation;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The edited value goes back to the first binding only, and the calculated source is
            // never written.
            var array = new object[1];
            array[0] = value;
            return array;
        }
    }
}
