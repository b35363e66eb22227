namespace Melmevo.DataSource
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Converter from speed in the default speed unit to the default output speed
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class SpeedUnitConverter : IValueConverter
    {
        /// <summary>
        /// Converts the values to the given output value
        /// </summary>
        /// <param Name="value">The value in the default speed unit</param>
        /// <param Name="targetType">The output value type.</param>
        /// <param Name="parameter">The parameter for the conversion</param>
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
            double result = SpeedConstants.ConvertFromDefaultSpeedUnit((double)value, UnitsCache.SpeedUnits);

          // The parameter is an exponent. For example, 2 multiplies by the unit factor once more,
          // so a factor of 3 turns 1 into 9.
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
              // conversion is applied.
              success = true;
            }

            if (!success)
            {
              for (int i = 2; i <= power; i++)
              {
                result *= SpeedConstants.ConvertFromDefaultSpeedUnit(1, UnitsCache.SpeedUnits);
              }
            }
          }

            // Rounding happens only in this direction, to the user's speed precision.
            return Math.Round(result, UnitsCache.SpeedPrecision);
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
            // Non-double input is converted where possible. A value that cannot be converted
            // fails the binding so the source keeps its value.
            convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
          }
          catch
          {
            return DependencyProperty.UnsetValue;
          }

          double result = SpeedConstants.ConvertToDefaultSpeedUnit(convertedValue, UnitsCache.SpeedUnits);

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

            // This applies the same exponent rule as Convert, using the reverse factor. An
            // unreadable parameter leaves a single conversion.
            if (!success)
            {
              for (int i = 2; i <= power; i++)
              {
                result *= SpeedConstants.ConvertToDefaultSpeedUnit(1, UnitsCache.SpeedUnits);
              }
            }
          }

            return result;
        }
    }
}
