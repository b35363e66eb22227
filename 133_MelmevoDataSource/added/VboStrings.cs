using System.Globalization;

namespace Melmevo.DataSource
{
    // A sample's channels written as the columns of a VBO file from their plain values (the
    // GalviVan module's debug log, 117, writes the unit's serial stream so): each static form
    // gives what the value's own ToVboString gives.

    /// <summary>The satellites column: the count with its flag bits above it.</summary>
    public static class Satellites
    {
        public static string ToVboString(int satellites) => satellites.ToString("000", CultureInfo.InvariantCulture);
    }

    public partial struct TimeSeconds
    {
        /// <summary>A UTC time of day in seconds since midnight, in the logger's form.</summary>
        public static string ToUtcVboString(double seconds) => new TimeSeconds(seconds).ToVboString();
    }

    public partial struct LatitudeMinutes
    {
        public static string ToVboString(double minutes) => new LatitudeMinutes(minutes).ToVboString();
    }

    public partial struct LongitudeMinutes
    {
        public static string ToVboString(double minutes) => ((LongitudeMinutes)minutes).ToVboString();
    }

    public partial struct SpeedKilometresPerHour
    {
        public static string ToVboString(double kilometresPerHour) => new SpeedKilometresPerHour(kilometresPerHour).ToVboString();

        public static string ToVerticalVelocityVboString(double kilometresPerHour) => new SpeedKilometresPerHour(kilometresPerHour).ToVerticalVelocityVboString();
    }

    public partial struct DistanceMetres
    {
        public static string ToVboString(double metres, ToStringOptions options)
        {
            string text = new DistanceMetres(metres).ToVboString();
            return (options & ToStringOptions.AlwaysSigned) == ToStringOptions.AlwaysSigned ? text : text.TrimStart('+');
        }
    }

    public partial struct SolutionType
    {
        /// <summary>The numeric code, as the file writer's solution type column holds it.</summary>
        public static string ToVboString(sbyte solutionType) => ((int)solutionType).ToString(CultureInfo.InvariantCulture);
    }
}
