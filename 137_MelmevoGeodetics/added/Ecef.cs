using System;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// An earth-centred, earth-fixed (WGS84) position [m] with an optional velocity [m/s].
    /// </summary>
    public readonly partial struct Ecef : IEquatable<Ecef>
    {
        public Ecef(double x, double y, double z)
            : this(new Vector3D(x, y, z), Vector3D.Empty)
        {
        }

        public Ecef(double x, double y, double z, double vx, double vy, double vz)
            : this(new Vector3D(x, y, z), new Vector3D(vx, vy, vz))
        {
        }

        public Ecef(in Vector3D position)
            : this(position, Vector3D.Empty)
        {
        }

        /// <summary>A point given by its position vector; with withVelocity the same vector is its velocity too.</summary>
        public Ecef(in Vector3D position, bool withVelocity)
            : this(in position, withVelocity ? position : Vector3D.Empty)
        {
        }

        public Ecef(in Vector3D position, in Vector3D velocity)
        {
            Position = position;
            Velocity = velocity;
        }

        // Fields, so callers can pass them by reference (in).
        /// <summary>
        /// The ECEF position of a latitude and longitude in degrees and a height above mean sea level. Where the
        /// geoid height (the geoid above the WGS84 ellipsoid) is given, the ellipsoidal height is the height plus
        /// it; where it is 0 the gravitational model's geoid gives it.
        /// </summary>
        public static Ecef FromCoordinates(double latitudeDegrees, double longitudeDegrees, double height, double geoidHeight, GravitationalModel gravitationalModel)
        {
            Geodetic geodetic = Geodetic.FromDegrees(latitudeDegrees, longitudeDegrees, height + geoidHeight);
            return geoidHeight != 0.0 ? geodetic.ToEcef(Datum.WGS84, null) : geodetic.ToEcef(gravitationalModel);
        }

        public readonly Vector3D Position;
        public readonly Vector3D Velocity;

        public double X => Position.X;
        public double Y => Position.Y;
        public double Z => Position.Z;

        public double DistanceFrom(Ecef other) => (Position - other.Position).Magnitude();

        public double DistanceFrom(ref Ecef other) => (Position - other.Position).Magnitude();

        /// <summary>The WGS84 geodetic position (iterated to sub-millimetre).</summary>
        public Geodetic ToGeodetic() => ToGeodetic(Datum.WGS84, null);

        /// <summary>The WGS84 geodetic position, the altitude referring to the gravitational model.</summary>
        public Geodetic ToGeodetic(GravitationalModel gravitationalModel) => ToGeodetic(Datum.WGS84, Geoid.FromGravitationalModel(gravitationalModel));

        /// <summary>The geodetic position on the datum's ellipsoid (WGS84 when null), the altitude above the geoid (or the ellipsoid when null).</summary>
        public Geodetic ToGeodetic(Datum? datum, Geoid geoid = null)
        {
            var (a, f) = (datum ?? Datum.WGS84).Ellipsoid();
            double e2 = f * (2 - f);
            double p = Math.Sqrt((X * X) + (Y * Y));
            double longitude = Math.Atan2(Y, X);
            double latitude, altitude = 0;
            if (p < 1e-9)
            {
                latitude = Z >= 0 ? Math.PI / 2 : -Math.PI / 2;
                altitude = Math.Abs(Z) - (a * (1 - f));
            }
            else
            {
                latitude = Math.Atan2(Z, p * (1 - e2));
                for (int i = 0; i < 10; i++)
                {
                    double sinLat = Math.Sin(latitude);
                    double n = a / Math.Sqrt(1 - (e2 * sinLat * sinLat));
                    altitude = (p / Math.Cos(latitude)) - n;
                    double next = Math.Atan2(Z, p * (1 - (e2 * n / (n + altitude))));
                    bool done = Math.Abs(next - latitude) < 1e-13;
                    latitude = next;
                    if (done)
                    {
                        break;
                    }
                }
            }

            return new Geodetic(latitude, longitude, altitude - (geoid?.Undulation(latitude, longitude) ?? 0));
        }

        /// <summary>This position north, east and down of the reference.</summary>
        public LocalTangentPlane ToNed(Geodetic reference) => ToNed(reference, reference.ToEcef());

        public LocalTangentPlane ToNed(ref readonly Geodetic reference) => ToNed(reference, reference.ToEcef());

        public LocalTangentPlane ToNed(Ecef reference) => ToNed(reference.ToGeodetic(), reference);

        public LocalTangentPlane ToNed(ref Geodetic reference, ref Ecef referenceEcef) => ToNed(reference, referenceEcef);

        /// <summary>This position north, east and down of the reference, whose ECEF position is given too.</summary>
        public LocalTangentPlane ToNed(Geodetic reference, Ecef referenceEcef)
        {
            Vector3D d = Position - referenceEcef.Position;
            double sinLat = Math.Sin(reference.Latitude), cosLat = Math.Cos(reference.Latitude);
            double sinLon = Math.Sin(reference.Longitude), cosLon = Math.Cos(reference.Longitude);
            return new LocalTangentPlane(
                (-sinLat * cosLon * d.X) - (sinLat * sinLon * d.Y) + (cosLat * d.Z),
                (-sinLon * d.X) + (cosLon * d.Y),
                -((cosLat * cosLon * d.X) + (cosLat * sinLon * d.Y) + (sinLat * d.Z)));
        }

        public static bool operator ==(Ecef a, Ecef b) => a.Equals(b);
        public static bool operator !=(Ecef a, Ecef b) => !a.Equals(b);

        public bool Equals(Ecef other) => Position == other.Position && Velocity == other.Velocity;
        public override bool Equals(object obj) => obj is Ecef other && Equals(other);
        public override int GetHashCode() => (Position, Velocity).GetHashCode();
        public override string ToString() => Position.ToString();
    }
}
