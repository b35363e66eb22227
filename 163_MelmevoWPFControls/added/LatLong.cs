using Melmevo.DataSource;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A position a dashboard gauge shows: latitude and longitude (in minutes), the heading and,
    /// when known, the height.
    /// </summary>
    public class LatLong
    {
        public LatLong(LatitudeMinutes latitude, LongitudeMinutes longitude, AngleDegrees heading, double? height = null)
        {
            Latitude = latitude;
            Longitude = longitude;
            Heading = heading;
            Height = height;
        }

        public LatitudeMinutes Latitude { get; }

        public LongitudeMinutes Longitude { get; }

        public AngleDegrees Heading { get; }

        public double? Height { get; }
    }
}
