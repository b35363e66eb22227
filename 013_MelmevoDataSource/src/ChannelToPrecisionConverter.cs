namespace Melmevo.DataSource
{
    using Melmevo.Core;
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converter from channel to user unit precision
    /// </summary>
    [ValueConversion(typeof(MelmevoChannel), typeof(int))]
    public class ChannelToPrecisionConverter : IValueConverter
    {
        /// <summary>
        /// Create private copy of ChannelToUnitTypeConverter
        /// </summary>
        private ChannelToUnitTypeConverter channelToUnitType = new ChannelToUnitTypeConverter();

        /// <summary>
        /// Converts the values to the given output value.
        /// </summary>
        /// <param Name="value">Implicit channel.</param>
        /// <param name="targetType">The output value Type.</param>
        /// <param name="parameter">The parameter for the conversion.</param>
        /// <param name="culture">The culture to convert the double to a string with.</param>
        /// <returns>The user unit precision for the channel.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unit type is resolved by the channel converter using the same arguments. Its
            // result must be a ParameterUnitType, or this cast throws.
            ParameterUnitType type = (ParameterUnitType)this.channelToUnitType.Convert(value, targetType, parameter, culture);
            switch (type)
            {
                // Each unit type maps to its own user precision. The values are read on every
                // call, so changes to the setting take effect on the next binding update.
                case ParameterUnitType.AccelerationMetricUK:
                    return UnitsCache.AccelPrecision;
                case ParameterUnitType.Angle:
                    return UnitsCache.AnglePrecision;
                case ParameterUnitType.Distance:
                    return UnitsCache.DistancePrecision;
                // This combined type always uses 0 decimal places and no user setting.
                case ParameterUnitType.MachAndAngle:
                    return 0;
                // Latitude and longitude share one precision setting.
                case ParameterUnitType.NMEALatitude:
                case ParameterUnitType.NMEALongitude:
                    return UnitsCache.LatLongPrecision;
                case ParameterUnitType.Mass:
                    return UnitsCache.MassPrecision;
                case ParameterUnitType.Pressure:
                    return UnitsCache.PressurePrecision;
                case ParameterUnitType.Sound:
                    return UnitsCache.SoundPrecision;
                case ParameterUnitType.Speed:
                    return UnitsCache.SpeedPrecision;
                case ParameterUnitType.Temperature:
                    return UnitsCache.TempPrecision;
                case ParameterUnitType.Time:
                    return UnitsCache.TimePrecision;
                // Both timestamp forms share the seconds precision rather than the time precision.
                case ParameterUnitType.TimeStamp:
                case ParameterUnitType.TimeStampDecimal:
                    return UnitsCache.TimeInSecondsPrecision;
                // Any unit type without its own case falls back to the no-unit precision.
                default:
                    return UnitsCache.NoUnitDataPrecision;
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
            // This is a one-way binding; the precision cannot be mapped back to a channel.
            throw new NotSupportedException();
        }
    }
}
