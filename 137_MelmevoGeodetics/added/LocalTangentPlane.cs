using System;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// A position in a local tangent plane: metres north, east and down of a reference position.
    /// </summary>
    public readonly struct LocalTangentPlane : IEquatable<LocalTangentPlane>
    {
        public LocalTangentPlane(double north, double east, double down = 0)
        {
            North = north;
            East = east;
            Down = down;
        }

        /// <summary>The position of the point relative to the reference.</summary>
        public LocalTangentPlane(Geodetic point, Geodetic reference)
            : this(point.ToNed(reference))
        {
        }

        private LocalTangentPlane(LocalTangentPlane other)
            : this(other.North, other.East, other.Down)
        {
        }

        public double North { get; }
        public double East { get; }
        public double Down { get; }

        /// <summary>The horizontal length, sqrt(north^2 + east^2).</summary>
        public double Magnitude2D() => System.Math.Sqrt((North * North) + (East * East));

        /// <summary>The ECEF position of this point, given its reference and the reference's ECEF position.</summary>
        public Ecef ToEcef(ref Geodetic reference, ref Ecef referenceEcef)
        {
            double sinLat = Math.Sin(reference.Latitude), cosLat = Math.Cos(reference.Latitude);
            double sinLon = Math.Sin(reference.Longitude), cosLon = Math.Cos(reference.Longitude);
            var offset = new Vector3D(
                (-sinLat * cosLon * North) - (sinLon * East) - (cosLat * cosLon * Down),
                (-sinLat * sinLon * North) + (cosLon * East) - (cosLat * sinLon * Down),
                (cosLat * North) - (sinLat * Down));
            return new Ecef(referenceEcef.Position + offset);
        }

        /// <summary>The ECEF position of this point, the reference's altitude being above the geoid (or the ellipsoid when null).</summary>
        public Ecef ToEcef(ref Geodetic reference, Datum datum, Geoid geoid)
        {
            Ecef referenceEcef = reference.ToEcef(datum, geoid);
            return ToEcef(ref reference, ref referenceEcef);
        }

        public Ecef ToEcef(Geodetic reference, Datum datum, Geoid geoid) => ToEcef(ref reference, datum, geoid);

        /// <summary>On WGS84 with EGM96 heights, as the auto parking plug-in's points are converted back.</summary>
        public Ecef ToEcef(ref Geodetic reference) => ToEcef(ref reference, Datum.WGS84, Geoid.EGM96);

        public Ecef ToEcef(Geodetic reference)
        {
            Ecef referenceEcef = reference.ToEcef();
            return ToEcef(ref reference, ref referenceEcef);
        }

        public Geodetic ToGeodetic(Geodetic reference) => ToEcef(reference).ToGeodetic();

        /// <summary>The ECEF position of this offset from the reference position (its own latitude and longitude give the directions).</summary>
        public Ecef ToRelativeEcef(Ecef reference)
        {
            Geodetic referenceGeodetic = reference.ToGeodetic();
            return ToEcef(ref referenceGeodetic, ref reference);
        }

        /// <summary>Straight-line distance [m].</summary>
        public double DistanceFrom(LocalTangentPlane other) => Math.Sqrt(Square(North - other.North) + Square(East - other.East) + Square(Down - other.Down));

        public double DistanceFrom(ref LocalTangentPlane other) => DistanceFrom(other);

        /// <summary>Horizontal (north/east) distance [m].</summary>
        public double Distance2DFrom(LocalTangentPlane other) => Math.Sqrt(Square(North - other.North) + Square(East - other.East));

        public double Distance2DFrom(ref LocalTangentPlane other) => Distance2DFrom(other);

        private static double Square(double value) => value * value;

        public static LocalTangentPlane operator +(LocalTangentPlane a, LocalTangentPlane b) => new LocalTangentPlane(a.North + b.North, a.East + b.East, a.Down + b.Down);
        public static LocalTangentPlane operator -(LocalTangentPlane a, LocalTangentPlane b) => new LocalTangentPlane(a.North - b.North, a.East - b.East, a.Down - b.Down);
        public static bool operator ==(LocalTangentPlane a, LocalTangentPlane b) => a.Equals(b);
        public static bool operator !=(LocalTangentPlane a, LocalTangentPlane b) => !a.Equals(b);

        public bool Equals(LocalTangentPlane other) => North == other.North && East == other.East && Down == other.Down;
        public override bool Equals(object obj) => obj is LocalTangentPlane other && Equals(other);
        public override int GetHashCode() => (North, East, Down).GetHashCode();
        public override string ToString() => $"N {North}, E {East}, D {Down}";
    }
}
