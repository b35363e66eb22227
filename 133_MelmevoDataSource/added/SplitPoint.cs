using System;

namespace Melmevo.DataSource
{
    /// <summary>
    /// A split (timing gate) of a track: the point it stands at (now) and a point a little before it
    /// on the driven line (minus 10), which give the direction the gate is crossed in. Once placed by
    /// <see cref="GetEcefSplitPoint"/> it also holds its reference position and the gate's two ends.
    /// </summary>
    public partial class SplitPoint : ISplitDefinition
    {
        public SplitPoint()
        {
        }

        public SplitPoint(SplitType type, string name, LongitudeMinutes longitudeNow, LatitudeMinutes latitudeNow, LongitudeMinutes longitudeOld, LatitudeMinutes latitudeOld)
        {
            this.Type = type;
            this.Name = name;
            this.LongitudeMinutes = longitudeNow;
            this.LatitudeMinutes = latitudeNow;
            this.LongitudeMinutesMinus10 = longitudeOld;
            this.LatitudeMinutesMinus10 = latitudeOld;
        }

        /// <summary>A split with the reference point its gate is measured from, when it has one.</summary>
        public SplitPoint(SplitType type, string name, LongitudeMinutes longitudeNow, LatitudeMinutes latitudeNow, LongitudeMinutes longitudeOld, LatitudeMinutes latitudeOld, Geodetic reference)
            : this(type, name, longitudeNow, latitudeNow, longitudeOld, latitudeOld)
        {
            if (reference != null)
            {
                this.Reference = reference;
            }
        }

        public SplitPoint(SplitPoint other)
            : this(other.Type, other.Name, other.LongitudeMinutes, other.LatitudeMinutes, other.LongitudeMinutesMinus10, other.LatitudeMinutesMinus10)
        {
            this.UseEgm96Geoid = other.UseEgm96Geoid;
            this.Reference = other.Reference;
            this.ReferenceEcef = other.ReferenceEcef;
            this.GateStartPoint = other.GateStartPoint;
            this.GateEndPoint = other.GateEndPoint;
        }

        public SplitType Type { get; set; }

        public string Name { get; set; }

        public LongitudeMinutes LongitudeMinutes { get; set; }

        public LatitudeMinutes LatitudeMinutes { get; set; }

        public LongitudeMinutes LongitudeMinutesMinus10 { get; set; }

        public LatitudeMinutes LatitudeMinutesMinus10 { get; set; }

        /// <summary>Heights are taken above the EGM96 geoid rather than the WGS84 ellipsoid.</summary>
        public bool UseEgm96Geoid { get; set; }

        /// <summary>The split position (null until placed).</summary>
        public Geodetic Reference { get; private set; }

        public Ecef? ReferenceEcef { get; private set; }

        /// <summary>Gate ends as north/east metres from the reference.</summary>
        public LocalTangentPlane GateStartPoint { get; private set; }

        public LocalTangentPlane GateEndPoint { get; private set; }

        /// <summary>
        /// A split placed at the "now" point, with a gate of the given length across the line from the
        /// "minus 10" point to it, centred on the reference.
        /// </summary>
        public static SplitPoint GetEcefSplitPoint(LatitudeMinutes latitude, LongitudeMinutes longitude, LatitudeMinutes latitudeMinus10, LongitudeMinutes longitudeMinus10, double gateLengthMetres, SplitType type, string name)
        {
            var split = new SplitPoint(type, name, longitude, latitude, longitudeMinus10, latitudeMinus10);
            split.Reference = Geodetic.FromDegrees((double)latitude / 60, (double)longitude / 60, 0);
            Ecef reference = split.Reference.ToEcef2();
            split.ReferenceEcef = reference;

            LocalTangentPlane before = reference.ToNed(Geodetic.FromDegrees((double)latitudeMinus10 / 60, (double)longitudeMinus10 / 60, 0).ToEcef2());
            double length = Math.Sqrt(before.North * before.North + before.East * before.East);
            // Unit vector of the direction of travel (from the earlier point to the split), turned a
            // quarter turn to lie along the gate.
            double north = length > 0 ? -before.North / length : 1;
            double east = length > 0 ? -before.East / length : 0;
            double half = gateLengthMetres / 2;
            split.GateStartPoint = new LocalTangentPlane(east * half, -north * half, 0);
            split.GateEndPoint = new LocalTangentPlane(-east * half, north * half, 0);
            return split;
        }
    }
}
