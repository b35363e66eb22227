namespace Melmevo.DataSource
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converter from acceleration in the default acceleration unit to the default output acceleration
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class AccelerationUnitConverter : IValueConverter
    {
        /// <summary>
        /// Converts the values to the given output value
        /// </summary>
        /// <param Name="value">The value in the default acceleration unit</param>
        /// <param Name="targetType">The output value type.</param>
        /// <param name="parameter">The parameter for the conversion</param>
        /// <param name="culture">The culture to convert the double to a string with</param>
        /// <returns>The converted value on success, null on failure</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
          // Null passes through as null so an unset binding shows nothing.
          if (value == null)
          {
            return null;
          }

            // The value must be a boxed double; any other boxed type makes this cast throw.
            double result = AccelerationConstants.ConvertFromDefaultAccelerationUnit((double)value, UnitsCache.AccelUnits);

          // The parameter is an exponent for quantities raised to a power. For example, 2
          // multiplies by the unit factor once more, so a factor of 3 turns 1 into 9.
          if (parameter != null)
          {
            int power = 1;
            bool success = false;
            try
            {
              power = System.Convert.ToInt32(parameter);
            }
            catch
            {
              // If the parameter cannot be read as an int, the loop is skipped and only the single
              // conversion is applied. Powers of 1 or less also add no factor.
              success = true;
            }

            if (!success)
            {
              for (int i = 2; i <= power; i++)
              {
                result *= AccelerationConstants.ConvertFromDefaultAccelerationUnit(1, UnitsCache.AccelUnits);
              }
            }
          }

            // Only this forward direction rounds, to the user's acceleration precision.
            // ConvertBack returns the unrounded value.
            return Math.Round(result, UnitsCache.AccelPrecision);
        }

        /// <summary>
        /// Converts the values back to the default channel range
        /// </summary>
        /// <param name="value">The converted value</param>
        /// <param name="targetType">The type of the original value</param>
        /// <param name="parameter">Extra parameter</param>
        /// <param name="culture">The culture to convert the double to a string with</param>
        /// <returns>The original converted value on success, null for null input, DependencyProperty.UnsetValue when the value cannot be converted</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
          if (value == null)
          {
            return null;
          }

          double convertedValue;
          try
          {
            // Strings and other convertible values are accepted here, unlike in Convert. A value
            // that cannot be converted fails the binding so the source keeps its value.
            convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
          }
          catch
          {
            return DependencyProperty.UnsetValue;
          }

          // This is the inverse of Convert and uses the same unit setting, so both directions
          // agree while that setting is unchanged.
          double result = AccelerationConstants.ConvertToDefaultAccelerationUnit(convertedValue, UnitsCache.AccelUnits);

          if (parameter != null)
          {
            int power = 1;
            bool success = false;
            try
            {
              power = System.Convert.ToInt32(parameter);
            }
            catch
            {
              success = true;
            }

            if (!success)
            {
              // This applies the same exponent rule as Convert, using the reverse factor. An
              // unreadable parameter leaves a single conversion.
              for (int i = 2; i <= power; i++)
              {
                result *= AccelerationConstants.ConvertToDefaultAccelerationUnit(1, UnitsCache.AccelUnits);
              }
            }
          }

            return result;
        }
    }
}
