namespace Melmevo.DataSource
{
    using Melmevo.Core;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converts a ParameterUnitType to the user unit string
    /// </summary>
    [ValueConversion(typeof(ParameterUnitType), typeof(string))]
    public class UnitTypeToUserUnitStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts the values to the given output value.
        /// </summary>
        /// <param Name="value">The unit type.</param>
        /// <param name="targetType">The output value Type.</param>
        /// <param name="parameter">The parameter for the conversion.</param>
        /// <param name="culture">The culture to convert the double to a string with.</param>
        /// <returns>The user unit string on success, an empty string otherwise.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or any value that is not a unit type gives an empty label rather than
            // an error.
            if (value is ParameterUnitType)
            {
                // Labels come from the current format options on each call, so a change of units
                // shows on the next binding update.
                switch ((ParameterUnitType)value)
                {
                    case ParameterUnitType.AccelerationMetricUK:
                        return FormatOptions.Instance.Acceleration.Units.LocalisedString();
                    case ParameterUnitType.Angle:
                        return FormatOptions.Instance.Angle.Units.LocalisedString();
                    case ParameterUnitType.Distance:
                        return FormatOptions.Instance.Distance.Units.LocalisedString();
                    case ParameterUnitType.Mass:
                        return FormatOptions.Instance.Mass.Units.LocalisedString();
                    case ParameterUnitType.Pressure:
                        return FormatOptions.Instance.Pressure.Units.LocalisedString();
                    case ParameterUnitType.Sound:
                        return FormatOptions.Instance.Sound.Units.LocalisedString();
                    case ParameterUnitType.Speed:
                        return FormatOptions.Instance.Speed.Units.LocalisedString();
                    case ParameterUnitType.Temperature:
                        return FormatOptions.Instance.Temperature.Units.LocalisedString();
                    // Only the plain timestamp type gets a fixed seconds label; TimeStampDecimal
                    // and other types fall to the empty default.
                    case ParameterUnitType.TimeStamp:
                        return "s";
                    default:
                        return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Converts the values back.
        /// </summary>
        /// <param Name="value">The converted value.</param>
        /// <param name="targetType">The type of the original value.</param>
        /// <param name="parameter">Extra parameter.</param>
        /// <param name="culture">The culture to convert the double to a string with.</param>
        /// <returns>The original converted value.</returns>
        /// <exception cref="System.NotSupportedException">
        ///   This converter only supports forward conversion.
        /// </exception>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This is a one-way binding; a label cannot be turned back into a unit type.
            throw new NotSupportedException();
        }
    }
}
