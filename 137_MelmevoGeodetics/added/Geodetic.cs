using System;
using System.Globalization;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// A WGS84 geodetic position: latitude and longitude in radians, altitude in metres above the ellipsoid.
    /// </summary>
    public readonly struct Geodetic : IEquatable<Geodetic>
    {
        /// <summary>WGS84 semi-major axis [m].</summary>
        public const double SemiMajorAxis = 6378137.0;

        /// <summary>WGS84 flattening.</summary>
        public const double Flattening = 1 / 298.257223563;

        /// <summary>WGS84 first eccentricity squared.</summary>
        public const double EccentricitySquared = Flattening * (2 - Flattening);

        /// <summary>Mean earth radius [m] used for surface (great circle) distances.</summary>
        public const double MeanEarthRadius = 6371008.8;

        public Geodetic(double latitude, double longitude, double altitude = 0)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public Geodetic(Geodetic other)
            : this(other.Latitude, other.Longitude, other.Altitude)
        {
        }

        /// <summary>Latitude [rad].</summary>
        public double Latitude { get; }

        /// <summary>Longitude [rad].</summary>
        public double Longitude { get; }

        /// <summary>Altitude above the ellipsoid [m].</summary>
        public double Altitude { get; }

        public static Geodetic FromDegrees(double latitude, double longitude, double altitude = 0)
            => new Geodetic(latitude * Math.PI / 180, longitude * Math.PI / 180, altitude);

        /// <summary>Reads "latitude,longitude[,altitude]" in degrees (invariant culture); null when the text is not that.</summary>
        public static Geodetic? Parse(string text)
        {
            string[] parts = text?.Split(',') ?? new string[0];
            double[] values = new double[3];
            if (parts.Length < 2 || parts.Length > 3)
            {
                return null;
            }

            for (int i = 0; i < parts.Length; i++)
            {
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                {
                    return null;
                }
            }

            if (Math.Abs(values[0]) > 90 || Math.Abs(values[1]) > 180)
            {
                return null;
            }

            return FromDegrees(values[0], values[1], values[2]);
        }

        /// <summary>"latitude, longitude" in degrees with the given number of decimals (invariant culture), as Parse reads it.</summary>
        public string ToCoordinateString(int decimals)
        {
            string format = "F" + decimals;
            return Latitude.ToDegrees().ToString(format, CultureInfo.InvariantCulture) + ", " + Longitude.ToDegrees().ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The number of decimal places an NMEA time stamp needs at the sample rate [Hz], and the time between samples.
        /// </summary>
        public static int GetNmeaTimestampDecimalPlaces(int sampleRate, out TimeSpan stepDuration)
        {
            if (sampleRate <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sampleRate));
            }

            stepDuration = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / sampleRate);
            int places = 0;
            for (long scale = 1; places < 3 && scale % sampleRate != 0; scale *= 10)
            {
                places++;
            }

            return places;
        }

        public Geodetic SetAltitude(double altitude) => new Geodetic(Latitude, Longitude, altitude);

        /// <summary>The earth-centred, earth-fixed position on the WGS84 ellipsoid.</summary>
        public Ecef ToEcef() => ToEcef(Datum.WGS84, null);

        /// <summary>The ECEF position on the datum's ellipsoid (WGS84 when null), the altitude being above the geoid (or the ellipsoid when null).</summary>
        public Ecef ToEcef(Datum? datum, Geoid geoid = null)
        {
            var (a, f) = (datum ?? Datum.WGS84).Ellipsoid();
            double e2 = f * (2 - f);
            double height = Altitude + (geoid?.Undulation(Latitude, Longitude) ?? 0);
            double sinLat = Math.Sin(Latitude);
            double cosLat = Math.Cos(Latitude);
            double n = a / Math.Sqrt(1 - (e2 * sinLat * sinLat));
            return new Ecef(
                (n + height) * cosLat * Math.Cos(Longitude),
                (n + height) * cosLat * Math.Sin(Longitude),
                ((n * (1 - e2)) + height) * sinLat);
        }

        /// <summary>The WGS84 ECEF position, the altitude referring to the gravitational model.</summary>
        public Ecef ToEcef(GravitationalModel gravitationalModel) => ToEcef(Datum.WGS84, Geoid.FromGravitationalModel(gravitationalModel));

        /// <summary>North, east and down of the reference, altitudes above the geoid; the reference's ECEF position is worked out when not given.</summary>
        public LocalTangentPlane ToNed(ref Geodetic reference, Ecef? referenceEcef, Geoid geoid)
            => ToEcef(Datum.WGS84, geoid).ToNed(reference, referenceEcef ?? reference.ToEcef(Datum.WGS84, geoid));

        /// <summary>This position north, east and down of the reference.</summary>
        public LocalTangentPlane ToNed(Geodetic reference) => ToEcef().ToNed(reference);

        public LocalTangentPlane ToNed(ref Geodetic reference) => ToEcef().ToNed(reference);

        public LocalTangentPlane ToNed(Geodetic reference, Ecef referenceEcef) => ToEcef().ToNed(reference, referenceEcef);

        public LocalTangentPlane ToNed(ref Geodetic reference, ref Ecef referenceEcef) => ToEcef().ToNed(reference, referenceEcef);

        /// <summary>North, east and down of the reference, both positions taken on the datum's ellipsoid.</summary>
        public LocalTangentPlane ToNed(ref Geodetic reference, Datum datum) => ToEcef(datum).ToNed(reference, reference.ToEcef(datum));

        /// <summary>Great circle distance [m] to the other position on a sphere of mean earth radius.</summary>
        public double SurfaceDistance(Geodetic other) => SurfaceDistance(other, out _, out _);

        public double SurfaceDistance(ref Geodetic other) => SurfaceDistance(other, out _, out _);

        /// <summary>Great circle distance [m] to the other position; the sphere is the same whatever the datum.</summary>
        public double SurfaceDistance(ref Geodetic other, Datum datum) => SurfaceDistance(other, out _, out _);

        /// <summary>Great circle distance [m], with the initial and final bearings [rad, 0..2pi from north].</summary>
        public double SurfaceDistance(Geodetic other, out double bearing, out double finalBearing)
        {
            double dLat = other.Latitude - Latitude;
            double dLon = other.Longitude - Longitude;
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + (Math.Cos(Latitude) * Math.Cos(other.Latitude) * Math.Pow(Math.Sin(dLon / 2), 2));
            bearing = Bearing(this, other);
            finalBearing = (Bearing(other, this) + Math.PI) % (2 * Math.PI);
            return 2 * MeanEarthRadius * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        private static double Bearing(Geodetic from, Geodetic to)
        {
            double dLon = to.Longitude - from.Longitude;
            double y = Math.Sin(dLon) * Math.Cos(to.Latitude);
            double x = (Math.Cos(from.Latitude) * Math.Sin(to.Latitude)) - (Math.Sin(from.Latitude) * Math.Cos(to.Latitude) * Math.Cos(dLon));
            return (Math.Atan2(y, x) + (2 * Math.PI)) % (2 * Math.PI);
        }

        public static bool operator ==(Geodetic a, Geodetic b) => a.Equals(b);
        public static bool operator !=(Geodetic a, Geodetic b) => !a.Equals(b);

        public bool Equals(Geodetic other) => Latitude == other.Latitude && Longitude == other.Longitude && Altitude == other.Altitude;
        public override bool Equals(object obj) => obj is Geodetic other && Equals(other);
        public override int GetHashCode() => (Latitude, Longitude, Altitude).GetHashCode();

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.#########},{1:0.#########},{2:0.###}", Latitude * 180 / Math.PI, Longitude * 180 / Math.PI, Altitude);
    }
}
