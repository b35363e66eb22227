using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.Charts
{
	/// <summary>
	/// Provides a converter to convert value to half pixel.
	/// </summary>
	[ValueConversion(typeof(double), typeof(double))]
	public class HalfPixelConverter : IValueConverter
	{
		#region IValueConverter Members

		/// <summary>
        /// Converts double from the binding source to half pixel.
		/// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">
		/// The type of the binding target property.
		/// </param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">
		/// The culture to use in the converter.
		/// </param>
		/// <returns>
		/// A converted value. 
		/// If the method returns null, the valid null value is used.
		/// A return value of <see cref="DependencyProperty.UnsetValue"/> 
		/// indicates that the converter did not produce a value, 
		/// and that the binding will use the <see cref="BindingBase.FallbackValue"/>  
		/// if it is available, or else 
		/// will use the default value.  (may be <see langword="null"/>)
		/// </returns>
		/// Check <see href="http://msdn.microsoft.com/
		/// en-us/library/system.windows.data.ivalueconverter.convert.aspx">Convert</see> for more detail.
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double is accepted. An int, a string or null yields UnsetValue, so the
            // binding uses its FallbackValue or the default.
            if (!(value is double))
            {
                return DependencyProperty.UnsetValue;
            }

            double x = (double)value;
			// NaN is rejected as well, while infinities pass through unchanged.
			if (double.IsNaN(x))
			{
				return DependencyProperty.UnsetValue;
			}

            // Snaps to the middle of a whole unit, so a 1-unit-wide line covers one unit instead
            // of straddling two: 3.2 becomes 3.5. Math.Round rounds halves to even, so 2.5 becomes
            // 2.5 and 3.5 becomes 4.5.
            return Math.Round(x) + 0.5;
		}
		
		/// <summary>
        /// Converts a half pixel to an integer, by rounding down.
		/// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">
		/// The culture to use in the converter.
		/// </param>
		/// <returns>
		/// A converted value. 
		/// If the method returns null, the valid null value is used.
		/// A return value of <see cref="DependencyProperty.UnsetValue"/> 
		/// indicates that the converter did not produce a value, 
		/// and that the binding will use the <see cref="BindingBase.FallbackValue"/>  
		/// if it is available, or else 
		/// will use the default value.  (may be <see langword="null"/>)
		/// </returns>
		/// Check <see href="http://msdn.microsoft.com/
		/// en-us/library/system.windows.data.ivalueconverter.convertback.aspx">ConvertBack</see> for more detail.
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
            if (!(value is double))
            {
                return DependencyProperty.UnsetValue;
            }

            double x = (double)value;
			if (double.IsNaN(x))
			{
				return DependencyProperty.UnsetValue;
			}

            // Floor drops the half again, so 3.5 becomes 3. This is not an exact inverse of
            // Convert, since 3.7 converts to 4.5 and back to 4.
            return Math.Floor(x);
		}

        #endregion
	}
}
