/*
 * Describes a reference lane as two geodetic points plus a heading and, once Configure runs with a
 * reference origin, the coefficients of the straight line through those points in local north-east
 * coordinates. IsConfigured stays false until then.
 */
using Melmevo.Geodetics;
using System;

namespace Melmevo.Libraries.Adas
{
    public class VehicleSeparationReferenceLane
    {
        private double northingLength;
        private double eastingLength;
        private double c;
        private double hypotenuse;
        private double heading;
        private Geodetic[] lane;

        /// <summary>
        /// Both points are the zero geodetic, so after Configure the lane has zero length and
        /// Hypotenuse is 0.
        /// </summary>
        public VehicleSeparationReferenceLane() : this(0, new Geodetic[] { new Geodetic(0, 0, 0), new Geodetic(0, 0, 0) })
        { }

        /// <summary>
        /// The heading argument is stored as Heading.
        /// </summary>
        public VehicleSeparationReferenceLane(double heading, Geodetic[] lane)
        {
            if (lane.Length != 2)
            {
                throw new ArgumentException("lane must contain two points.");
            }
            this.IsConfigured = false;
            this.heading = heading;
            this.lane = lane;
        }

        internal bool IsConfigured { get; set; }
        internal double NorthingLength { get => northingLength; set => northingLength = value; }
        internal double EastingLength { get => eastingLength; set => eastingLength = value; }
        internal double C { get => c; set => c = value; }
        internal double Hypotenuse { get => hypotenuse; set => hypotenuse = value; }
        internal double Heading { get => heading; set => heading = value; }

        /// <summary>
        /// Projects both points into the NED frame of the given reference, then sets
        /// NorthingLength, EastingLength and C as a, b and c of the line a*East + b*North + c = 0
        /// through them, with Hypotenuse the distance between them. |a*E + b*N + c| / Hypotenuse is
        /// then the perpendicular distance of a point (E, N): for A at the origin and B at East 10,
        /// a = 0, b = 10, c = 0, Hypotenuse = 10, and East 5, North 3 gives 30 / 10 = 3.
        /// </summary>
        internal void Configure(Geodetic reference, Ecef referenceEcef)
        {
            LocalTangentPlane sensorA = lane[0].ToEcefEGM96().ToNed(ref reference, ref referenceEcef);
            LocalTangentPlane sensorB = lane[1].ToEcefEGM96().ToNed(ref reference, ref referenceEcef);
            this.northingLength = sensorA.North - sensorB.North;
            this.eastingLength = sensorB.East - sensorA.East;
            this.c = (sensorA.East * sensorB.North) - (sensorB.East * sensorA.North);
            this.hypotenuse = Math.Sqrt((northingLength * northingLength) + (eastingLength * eastingLength));
            this.IsConfigured = true;
        }
    }
}
