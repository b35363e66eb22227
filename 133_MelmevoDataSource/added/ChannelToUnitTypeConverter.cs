using System;
using System.Globalization;
using System.Windows.Data;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Gives the kind of quantity of a channel: from the standard channel it is, else from its units text.
    /// </summary>
    [ValueConversion(typeof(MelmevoChannel), typeof(ParameterUnitType))]
    public class ChannelToUnitTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is MelmevoChannel channel))
            {
                return ParameterUnitType.None;
            }

            switch (channel.StandardChannel)
            {
                case VBoxChannel.Speed:
                case VBoxChannel.VerticalVelocity:
                case VBoxChannel.SpeedQuality:
                    return ParameterUnitType.Speed;
                case VBoxChannel.Time:
                    return ParameterUnitType.Time;
                case VBoxChannel.Latitude:
                    return ParameterUnitType.Latitude;
                case VBoxChannel.Longitude:
                    return ParameterUnitType.Longitude;
                case VBoxChannel.Heading:
                    return ParameterUnitType.Angle;
                case VBoxChannel.Height:
                case VBoxChannel.Distance:
                    return ParameterUnitType.Distance;
                case VBoxChannel.LongAccelerationG:
                case VBoxChannel.LatAccelerationG:
                    return ParameterUnitType.Acceleration;
                case VBoxChannel.TriggerTimeSec:
                    return ParameterUnitType.TimeInterval;
                case VBoxChannel.None:
                    break;
                default:
                    return ParameterUnitType.Integer;
            }

            switch ((channel.Units ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "km/h": case "kmh": case "mph": case "m/s": case "knots": return ParameterUnitType.Speed;
                case "m": case "km": case "ft": case "miles": return ParameterUnitType.Distance;
                case "g": case "m/s\u00B2": case "m/s2": return ParameterUnitType.Acceleration;
                case "s": case "sec": return ParameterUnitType.TimeInterval;
                case "\u00B0c": case "\u00B0f": case "degc": return ParameterUnitType.Temperature;
                case "kg": case "lb": return ParameterUnitType.Mass;
                case "kpa": case "bar": case "psi": return ParameterUnitType.Pressure;
                case "db": case "dba": return ParameterUnitType.Sound;
                case "deg": case "\u00B0": return ParameterUnitType.Angle;
                default: return ParameterUnitType.None;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
