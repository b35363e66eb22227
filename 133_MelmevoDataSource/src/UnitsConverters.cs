/*
 * Provides WPF value converters that show stored measurements in the user's chosen units and turn
 * edited values back into the stored unit. The eight quantity converters share one shape. Convert
 * runs the value through the matching Constants class, using the unit held in UnitsCache, and may
 * apply an integer power taken from the converter parameter, then rounds to the cached precision
 * for that quantity. ConvertBack parses the input, applies the reverse conversion with the same
 * optional power, and does not round. Two further converters supply the label of the user's unit
 * for a unit type and the number of decimals for a channel.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.DataSource.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.DataSource
{
    /// <summary>
    /// Converts between the stored pressure value and the user's pressure unit, in both directions.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class PressureUnitConverter : IValueConverter
    {
        /// <summary>
        /// The stored value is converted to the user's unit. The optional parameter is then applied
        /// as a power, and the result is rounded.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The value must be a boxed double; a boxed int or a string makes this cast throw
            // rather than convert.
            var convertedValue = PressureConstants.ConvertFromDefaultPressureUnit((double)value, UnitsCache.PressureUnits);

            // The parameter is the power of the unit. With degree 3, the loop runs for i = 2 and
            // 3, so the converted value is multiplied twice more by the conversion of 1.0. For a
            // value v with conversion g, that gives g(v)·g(1)·g(1).
            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        convertedValue *= PressureConstants.ConvertFromDefaultPressureUnit(1.0, UnitsCache.PressureUnits);
                    }
                }
            }

            // Rounding uses the cached pressure precision, which Math.Round accepts only in the
            // range 0 to 15. Midpoints round to even by default.
            return Math.Round(convertedValue, UnitsCache.PressurePrecision);
        }

        /// <summary>
        /// Mirrors Convert by applying the reverse conversion and the same power from the
        /// parameter, so that a round trip returns the stored unit.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Input that cannot be parsed, such as an empty or non-numeric edit, fails the binding
            // so the source keeps its value.
            var convertedValue = 0.0;
            try
            {
                convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }

            // The result is left unrounded, so an edited value is stored with full precision even
            // though it is displayed rounded.
            var returnValue = PressureConstants.ConvertToDefaultPressureUnit(convertedValue, UnitsCache.PressureUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    // Each extra power multiplies by the reverse conversion of 1.0. With degree 2,
                    // the result is h(x)·h(1), where h is the reverse conversion.
                    for (var i = 2; i <= degree; i++)
                    {
                        returnValue *= PressureConstants.ConvertToDefaultPressureUnit(1.0, UnitsCache.PressureUnits);
                    }
                }
            }
            return returnValue;
        }
    }

    /// <summary>
    /// Follows the pressure converter's steps exactly, using the speed constants,
    /// UnitsCache.SpeedUnits and SpeedPrecision.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class SpeedUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // Null was handled above; any value other than a boxed double throws here.
            var convertedValue = SpeedConstants.ConvertFromDefaultSpeedUnit((double)value, UnitsCache.SpeedUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    // A non-integer parameter is caught and treated as power 1.
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        convertedValue *= SpeedConstants.ConvertFromDefaultSpeedUnit(1.0, UnitsCache.SpeedUnits);
                    }
                }
            }

            // Only the displayed value is rounded; ConvertBack below returns the unrounded value.
            return Math.Round(convertedValue, UnitsCache.SpeedPrecision);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = 0.0;
            try
            {
                // Text that is not numeric, including an empty edit, lands in the catch and
                // returns UnsetValue, so the source keeps its old speed.
                convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }

            var returnValue = SpeedConstants.ConvertToDefaultSpeedUnit(convertedValue, UnitsCache.SpeedUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        // Each power beyond the first multiplies by the reverse speed conversion
                        // of 1.0.
                        returnValue *= SpeedConstants.ConvertToDefaultSpeedUnit(1.0, UnitsCache.SpeedUnits);
                    }
                }
            }
            return returnValue;
        }
    }

    /// <summary>
    /// Follows the same steps for sound values, using SoundUnits and SoundPrecision from
    /// UnitsCache.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class SoundUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = SoundConstants.ConvertFromDefaultSoundUnit((double)value, UnitsCache.SoundUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    // Powers from 2 up to degree each add one factor of the sound conversion of
                    // 1.0.
                    for (var i = 2; i <= degree; i++)
                    {
                        convertedValue *= SoundConstants.ConvertFromDefaultSoundUnit(1.0, UnitsCache.SoundUnits);
                    }
                }
            }

            return System.Math.Round(convertedValue, UnitsCache.SoundPrecision);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = 0.0;
            try
            {
                convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
            }
            catch
            {
                // Unparseable input returns UnsetValue and leaves the bound sound value unchanged.
                return DependencyProperty.UnsetValue;
            }

            var returnValue = SoundConstants.ConvertToDefaultSoundUnit(convertedValue, UnitsCache.SoundUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        returnValue *= SoundConstants.ConvertToDefaultSoundUnit(1.0, UnitsCache.SoundUnits);
                    }
                }
            }
            return returnValue;
        }
    }

    /// <summary>
    /// Follows the same steps for mass values, using MassUnits and MassPrecision.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class MassUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = MassConstants.ConvertFromDefaultMassUnit((double)value, UnitsCache.MassUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        convertedValue *= MassConstants.ConvertFromDefaultMassUnit(1.0, UnitsCache.MassUnits);
                    }
                }
            }

            // The number of decimals comes from UnitsCache at the time of each call.
            return Math.Round(convertedValue, UnitsCache.MassPrecision);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = 0.0;
            try
            {
                convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
            }
            catch
            {
                // Input that cannot become a double returns UnsetValue instead of throwing into
                // the binding.
                return DependencyProperty.UnsetValue;
            }

            var returnValue = MassConstants.ConvertToDefaultMassUnit(convertedValue, UnitsCache.MassUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        returnValue *= MassConstants.ConvertToDefaultMassUnit(1.0, UnitsCache.MassUnits);
                    }
                }
            }
            return returnValue;
        }
    }

    /// <summary>
    /// Follows the same steps for temperature values, using TempUnits and TempPrecision. The extra
    /// factor for each power is again the conversion of 1.0.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class TemperatureUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = TemperatureConstants.ConvertFromDefaultTemperatureUnit((double)value, UnitsCache.TempUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        // Each extra power multiplies by TemperatureConstants' conversion of 1.0
                        // into the cached unit.
                        convertedValue *= TemperatureConstants.ConvertFromDefaultTemperatureUnit(1.0, UnitsCache.TempUnits);
                    }
                }
            }

            return Math.Round(convertedValue, UnitsCache.TempPrecision);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = 0.0;
            try
            {
                convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
            }
            catch
            {
                // Unparseable temperature input returns UnsetValue, so the source value stays
                // unchanged.
                return DependencyProperty.UnsetValue;
            }

            var returnValue = TemperatureConstants.ConvertToDefaultTemperatureUnit(convertedValue, UnitsCache.TempUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        returnValue *= TemperatureConstants.ConvertToDefaultTemperatureUnit(1.0, UnitsCache.TempUnits);
                    }
                }
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Follows the same steps for distance values, using DistanceUnits and DistancePrecision.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class DistanceUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = DistanceConstants.ConvertFromDefaultDistanceUnit((double)value, UnitsCache.DistanceUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        convertedValue *= DistanceConstants.ConvertFromDefaultDistanceUnit(1.0, UnitsCache.DistanceUnits);
                    }
                }
            }

            // Rounds to the cached distance precision, which must lie in the range 0 to 15.
            return Math.Round(convertedValue, UnitsCache.DistancePrecision);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = 0.0;
            try
            {
                convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
            }
            catch
            {
                // Input that cannot be parsed returns UnsetValue, so the binding keeps the old
                // distance.
                return DependencyProperty.UnsetValue;
            }

            var returnValue = DistanceConstants.ConvertToDefaultDistanceUnit(convertedValue, UnitsCache.DistanceUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        returnValue *= DistanceConstants.ConvertToDefaultDistanceUnit(1.0, UnitsCache.DistanceUnits);
                    }
                }
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Follows the same steps for acceleration values, using AccelUnits and AccelPrecision.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class AccelerationUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = AccelerationConstants.ConvertFromDefaultAccelerationUnit((double)value, UnitsCache.AccelUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    // Reads the optional power. Any conversion failure is caught, and the power
                    // stays at 1.
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        convertedValue *= AccelerationConstants.ConvertFromDefaultAccelerationUnit(1.0, UnitsCache.AccelUnits);
                    }
                }
            }

            return Math.Round(convertedValue, UnitsCache.AccelPrecision);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = 0.0;
            try
            {
                convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
            }
            catch
            {
                // Unparseable acceleration input returns UnsetValue.
                return DependencyProperty.UnsetValue;
            }

            var returnValue = AccelerationConstants.ConvertToDefaultAccelerationUnit(convertedValue, UnitsCache.AccelUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        returnValue *= AccelerationConstants.ConvertToDefaultAccelerationUnit(1.0, UnitsCache.AccelUnits);
                    }
                }
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Follows the same steps for angle values, using AngleUnits and AnglePrecision.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class AngleUnitConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = AngleConstants.ConvertFromDefaultAngleUnit((double)value, UnitsCache.AngleUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        convertedValue *= AngleConstants.ConvertFromDefaultAngleUnit(1.0, UnitsCache.AngleUnits);
                    }
                }
            }

            // Rounds the angle shown to the user to the cached angle precision.
            return Math.Round(convertedValue, UnitsCache.AnglePrecision);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var convertedValue = 0.0;
            try
            {
                convertedValue = value is double ? (double)value : System.Convert.ToDouble(value);
            }
            catch
            {
                // Unparseable angle input returns UnsetValue, leaving the source unchanged.
                return DependencyProperty.UnsetValue;
            }

            var returnValue = AngleConstants.ConvertToDefaultAngleUnit(convertedValue, UnitsCache.AngleUnits);

            if (parameter != null)
            {
                var degree = 1;
                var exceptionThrown = false;
                try
                {
                    degree = System.Convert.ToInt32(parameter);
                }
                catch
                {
                    exceptionThrown = true;
                }

                if (!exceptionThrown)
                {
                    for (var i = 2; i <= degree; i++)
                    {
                        returnValue *= AngleConstants.ConvertToDefaultAngleUnit(1.0, UnitsCache.AngleUnits);
                    }
                }
            }

            return returnValue;
        }
    }

    /// <summary>
    /// Gives the localised label of the unit the user has chosen for a given unit type, for display
    /// beside a value.
    /// </summary>
    [ValueConversion(typeof(ParameterUnitType), typeof(string))]
    public class UnitTypeToUserUnitStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and any value that is not a ParameterUnitType produce an empty string.
            if (value is ParameterUnitType)
            {
                switch ((ParameterUnitType)value)
                {
                    case ParameterUnitType.Pressure:
                        // The unit is read from FormatOptions.Instance on each call, so the label
                        // follows the option's value at that moment.
                        return FormatOptions.Instance.Pressure.Units.LocalisedString();

                    case ParameterUnitType.Speed:
                        return FormatOptions.Instance.Speed.Units.LocalisedString();

                    case ParameterUnitType.Sound:
                        return FormatOptions.Instance.Sound.Units.LocalisedString();

                    case ParameterUnitType.Mass:
                        return FormatOptions.Instance.Mass.Units.LocalisedString();

                    case ParameterUnitType.Temperature:
                        return FormatOptions.Instance.Temperature.Units.LocalisedString();

                    case ParameterUnitType.Distance:
                        return FormatOptions.Instance.Distance.Units.LocalisedString();

                    case ParameterUnitType.Acceleration:
                        return FormatOptions.Instance.Acceleration.Units.LocalisedString();

                    case ParameterUnitType.Angle:
                        return FormatOptions.Instance.Angle.Units.LocalisedString();

                    // TimeInterval has a fixed "s" label that does not depend on any format
                    // option.
                    case ParameterUnitType.TimeInterval:
                        return "s";

                    // Unit types with no case here, such as Time, Latitude, Longitude, LapTime and
                    // Integer, get an empty label.
                    default:
                        return string.Empty;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The converter works in one direction only, so any binding that writes back through it
        /// throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Picks the number of decimals to show for a channel, based on the unit type that the channel
    /// maps to.
    /// </summary>
    [ValueConversion(typeof(MelmevoChannel), typeof(int))]
    public class ChannelToPrecisionConverter : IValueConverter
    {
        /// <summary>
        /// A single inner converter is kept for the life of this instance and reused on every call.
        /// </summary>
        private ChannelToUnitTypeConverter channelToUnitType = new ChannelToUnitTypeConverter();

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The inner result is unboxed to ParameterUnitType, so it must be that enum; any other
            // object makes this cast throw.
            switch ((ParameterUnitType)channelToUnitType.Convert(value, targetType, parameter, culture))
            {
                case ParameterUnitType.Speed:
                    return UnitsCache.SpeedPrecision;

                case ParameterUnitType.Angle:
                    return UnitsCache.AnglePrecision;

                case ParameterUnitType.Acceleration:
                    return UnitsCache.AccelPrecision;

                case ParameterUnitType.Mass:
                    return UnitsCache.MassPrecision;

                case ParameterUnitType.Temperature:
                    return UnitsCache.TempPrecision;

                case ParameterUnitType.Sound:
                    return UnitsCache.SoundPrecision;

                case ParameterUnitType.Distance:
                    return UnitsCache.DistancePrecision;

                case ParameterUnitType.Pressure:
                    return UnitsCache.PressurePrecision;

                case ParameterUnitType.Time:
                    return UnitsCache.TimePrecision;

                // Latitude and Longitude share one precision.
                case ParameterUnitType.Latitude:
                case ParameterUnitType.Longitude:
                    return UnitsCache.LatLongPrecision;

                // TimeInterval and LapTime both use the seconds precision.
                case ParameterUnitType.TimeInterval:
                case ParameterUnitType.LapTime:
                    return UnitsCache.TimeInSecondsPrecision;

                // Integer channels always show no decimal places.
                case ParameterUnitType.Integer:
                    return 0;

                // Any other unit type falls back to the cached precision for data without units.
                default:
                    return UnitsCache.NoUnitDataPrecision;
            }
        }

        /// <summary>
        /// Precision is only read from the channel, never written back, so this direction throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
