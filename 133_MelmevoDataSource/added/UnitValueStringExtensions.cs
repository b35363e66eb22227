using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// The value of a channel in its stored unit (g, degrees, metres, minutes, km/h, dB, seconds),
    /// formatted with the given culture, as exports write it.
    /// </summary>
    public static class UnitValueStringExtensions
    {
        public static string ToString(this AccelerationG value, IFormatProvider provider) => ((double)value).ToString(provider);

        public static string ToString(this AngleDegrees value, IFormatProvider provider) => ((double)value).ToString(provider);

        public static string ToString(this DistanceMetres value, IFormatProvider provider) => ((double)value).ToString(provider);

        public static string ToString(this LatitudeMinutes value, IFormatProvider provider) => ((double)value).ToString(provider);

        public static string ToString(this LongitudeMinutes value, IFormatProvider provider) => ((double)value).ToString(provider);

        public static string ToString(this SpeedKilometresPerHour value, IFormatProvider provider) => ((double)value).ToString(provider);

        /// <summary>The speed converted to the given unit, e.g. 100 km/h as MilesPerHour is "62.1371192".</summary>
        public static string ToString(this SpeedKilometresPerHour value, SpeedUnit unit) => SpeedConstants.ConvertFromDefaultSpeedUnit(value, unit).ToString(System.Globalization.CultureInfo.CurrentCulture);

        public static string ToString(this SoundDb value, IFormatProvider provider) => ((double)value).ToString(provider);

        public static string ToString(this TimeAlwaysInSeconds value, IFormatProvider provider) => ((double)value).ToString(provider);
    }
}
