namespace Melmevo.DataSource
{
    /// <summary>
    /// A point north, east and down in metres from a reference position, the older form of
    /// <see cref="Melmevo.Geodetics.LocalTangentPlane"/>, to which it converts.
    /// </summary>
    public struct LocalTangentPlane
    {
        public LocalTangentPlane(double north, double east, double down)
        {
            this.North = north;
            this.East = east;
            this.Down = down;
        }

        public double North { get; }

        public double East { get; }

        public double Down { get; }

        /// <summary>The horizontal (north-east) distance to the other point.</summary>
        public double Distance2DFrom(LocalTangentPlane other) => System.Math.Sqrt(((North - other.North) * (North - other.North)) + ((East - other.East) * (East - other.East)));

        /// <summary>The straight-line distance to the other point.</summary>
        public double DistanceFrom(LocalTangentPlane other) => ((Geodetics.LocalTangentPlane)this).DistanceFrom((Geodetics.LocalTangentPlane)other);

        /// <summary>
        /// The point as an earth-centred position, given the reference it is measured from; its
        /// <see cref="LocalTangentPlaneEcefExtensions.ToNed"/> places it from another reference.
        /// </summary>
        public Geodetics.Ecef ToEcef2(Geodetic reference) => ((Geodetics.LocalTangentPlane)this).ToEcef((Geodetics.Geodetic)reference);

        public static bool operator ==(LocalTangentPlane a, LocalTangentPlane b) => a.Equals(b);

        public static bool operator !=(LocalTangentPlane a, LocalTangentPlane b) => !a.Equals(b);

        public override bool Equals(object obj) => obj is LocalTangentPlane other && other.North == this.North && other.East == this.East && other.Down == this.Down;

        public override int GetHashCode() => this.North.GetHashCode() ^ this.East.GetHashCode() ^ this.Down.GetHashCode();

        public static explicit operator Geodetics.LocalTangentPlane(LocalTangentPlane value) => new Geodetics.LocalTangentPlane(value.North, value.East, value.Down);

        public static explicit operator LocalTangentPlane(Geodetics.LocalTangentPlane value) => new LocalTangentPlane(value.North, value.East, value.Down);
    }
}
