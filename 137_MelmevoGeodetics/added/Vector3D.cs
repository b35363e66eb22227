using System;

namespace Melmevo.Geodetics
{
    /// <summary>
    /// A three-component vector (metres, or metres per second for velocities).
    /// </summary>
    public readonly struct Vector3D : IEquatable<Vector3D>
    {
        public static readonly Vector3D Empty = new Vector3D(0, 0, 0);

        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double Magnitude() => Math.Sqrt((X * X) + (Y * Y) + (Z * Z));

        public double Magnitude2D() => Math.Sqrt((X * X) + (Y * Y));

        public Vector3D Normalize()
        {
            double magnitude = Magnitude();
            return magnitude == 0 ? this : this / magnitude;
        }

        /// <summary>The vector divided by its magnitude when the caller already has it (0 leaves it as it is).</summary>
        public Vector3D Normalize(double magnitude) => magnitude == 0 ? this : this / magnitude;

        public double DotProduct(Vector3D other) => (X * other.X) + (Y * other.Y) + (Z * other.Z);

        public Vector3D CrossProduct(Vector3D other) => new Vector3D((Y * other.Z) - (Z * other.Y), (Z * other.X) - (X * other.Z), (X * other.Y) - (Y * other.X));

        public static Vector3D operator +(Vector3D a, Vector3D b) => new Vector3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3D operator -(Vector3D a, Vector3D b) => new Vector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3D operator -(Vector3D a) => new Vector3D(-a.X, -a.Y, -a.Z);
        public static Vector3D operator *(Vector3D a, double factor) => new Vector3D(a.X * factor, a.Y * factor, a.Z * factor);
        public static Vector3D operator *(double factor, Vector3D a) => a * factor;
        public static Vector3D operator /(Vector3D a, double divisor) => new Vector3D(a.X / divisor, a.Y / divisor, a.Z / divisor);
        public static bool operator ==(Vector3D a, Vector3D b) => a.Equals(b);
        public static bool operator !=(Vector3D a, Vector3D b) => !a.Equals(b);

        public bool Equals(Vector3D other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3D other && Equals(other);
        public override int GetHashCode() => (X, Y, Z).GetHashCode();
        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
