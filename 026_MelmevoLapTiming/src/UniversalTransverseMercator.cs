/*
 * Converts latitude and longitude in minutes, plus a height, into local metres measured from a
 * base point. SetPosition converts the input to radians and RadiansToEarthCenteredEarthFixed
 * computes Earth-centred X/Y/Z from the ellipsoid constants. EarthCenteredEarthFixedToEastNorthUp
 * then rotates the difference from BasePoint.Utm's Earth-centred position into Easting, Northing
 * and Up. BasePoint.Utm must already hold its own ECEF values, since every result is measured from
 * them. Each conversion pushes the previous Easting/Northing/Up into fixed-length history arrays,
 * and the static helpers build a throwaway instance for one-off conversions.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Maths;
using System;

namespace Melmevo.LapTiming
{
    public class UniversalTransverseMercator
    {
        public double LatitudeRadians { get; set; }
        public double LongitudeRadians { get; set; }
        public double Altitude { get; set; }
        public double Heading { get; set; }
        public double SpeedKmh { get; set; }

        public double EllipsoidA { get; set; }
        public double EllipsoidB { get; set; }
        public double EllipsoidGeoSeparation { get; set; }
        public double Flatness { get; set; }
        public double SemiMajorAxis { get; set; }
        public double EccSquared { get; set; }
        public double EccPrimeSquared { get; set; }

        public double Easting { get; set; }
        public double Northing { get; set; }
        public double Up { get; set; }
        public double[] PreviousEasting { get; set; }
        public double[] PreviousNorthing { get; set; }
        public double[] PreviousUp { get; set; }

        public double ECEF_X { get; set; }
        public double ECEF_Y { get; set; }
        public double ECEF_Z { get; set; }
        /// <summary>
        /// Length of the three Previous arrays: fixed at construction and never below 1.
        /// </summary>
        private int HistoryCount;

        public int MaximumHistoryCount
        {
            get
            {
                // Highest valid index into the Previous arrays, e.g. 2 for a history of 3 and 0
                // for the default of 1.
                return HistoryCount - 1;
            }
        }

        /// <summary>
        /// Values below 1 are raised to 1, so there is always a slot for the last value.
        /// ConfigureEllipsoid runs after the arrays exist because it clears them.
        /// </summary>
        public UniversalTransverseMercator(int historyCount = 1)
        {
            if (historyCount < 1)
            {
                historyCount = 1;
            }

            HistoryCount = historyCount;
            PreviousEasting = new double[HistoryCount];
            PreviousNorthing = new double[HistoryCount];
            PreviousUp = new double[HistoryCount];
            UniversalTransverseMercator.ConfigureEllipsoid(this);
        }

        /// <summary>
        /// Uses the geodetic-to-ECEF formula: temp is sqrt(1 - e²·sin²φ), so EllipsoidA / temp is
        /// the prime-vertical radius. At latitude 0, longitude 0 and altitude 0, temp is 1, giving
        /// X = 6378137, Y = 0 and Z = 0. EllipsoidGeoSeparation is subtracted from the height only
        /// in the Z term.
        /// </summary>
        public void RadiansToEarthCenteredEarthFixed()
        {
            double temp = 1 - this.EccSquared * (Math.Sin(LatitudeRadians) * (Math.Sin(LatitudeRadians)));
            temp = Math.Sqrt(temp);

            this.ECEF_X = ((this.EllipsoidA / temp) + Altitude) * Math.Cos(LatitudeRadians) * Math.Cos(LongitudeRadians);
            this.ECEF_Y = ((this.EllipsoidA / temp) + Altitude) * Math.Cos(LatitudeRadians) * Math.Sin(LongitudeRadians);
            this.ECEF_Z = ((this.EllipsoidA * (1 - this.EccSquared) / temp) + (Altitude - EllipsoidGeoSeparation)) * Math.Sin(LatitudeRadians);
        }

        public void EarthCenteredEarthFixedToEastNorthUp()
        {
            double oPhi;
            double oLambda;

            // oPhi is the atan2 of the base point's Z over its distance from the polar axis, i.e.
            // its geocentric latitude, and oLambda is its longitude. Together they orient the
            // local axes at the base point.
            double Z = Math.Sqrt(BasePoint.Utm.ECEF_X * BasePoint.Utm.ECEF_X + BasePoint.Utm.ECEF_Y * BasePoint.Utm.ECEF_Y);
            oPhi = Math.Atan2(BasePoint.Utm.ECEF_Z, Z);
            oLambda = Math.Atan2(BasePoint.Utm.ECEF_Y, BasePoint.Utm.ECEF_X);

            // Update Previous values before assigning the new value.
            for (int index = HistoryCount - 2; index >= 0; index--)
            {
                // Shifts from the end backwards so that nothing is overwritten before it is
                // copied. With a history of 3, slot 1 moves to 2, then 0 moves to 1, and slot 0
                // then takes the value about to be replaced. With a history of 1 the loop body
                // never runs.
                this.PreviousEasting[index + 1] = this.PreviousEasting[index];
                this.PreviousNorthing[index + 1] = this.PreviousNorthing[index];
                this.PreviousUp[index + 1] = this.PreviousUp[index];
            }
            this.PreviousEasting[0] = this.Easting;
            this.PreviousNorthing[0] = this.Northing;
            this.PreviousUp[0] = this.Up;


            // Rotates the ECEF difference into the base point's east/north/up frame; a position
            // equal to the base point gives 0, 0, 0.
            this.Easting = ((-Math.Sin(oLambda) * (this.ECEF_X - BasePoint.Utm.ECEF_X)) + (Math.Cos(oLambda) * (this.ECEF_Y - BasePoint.Utm.ECEF_Y)));
            this.Northing = ((-Math.Sin(oPhi) * Math.Cos(oLambda) * (this.ECEF_X - BasePoint.Utm.ECEF_X)) - (Math.Sin(oPhi)
                * Math.Sin(oLambda) * (this.ECEF_Y - BasePoint.Utm.ECEF_Y)) + (Math.Cos(oPhi) * (this.ECEF_Z - BasePoint.Utm.ECEF_Z)));
            this.Up = (Math.Cos(oPhi) * Math.Cos(oLambda) * (this.ECEF_X - BasePoint.Utm.ECEF_X)) + (Math.Cos(oPhi) * Math.Sin(oLambda) * (this.ECEF_Y - BasePoint.Utm.ECEF_Y)) + (Math.Sin(oPhi) * (this.ECEF_Z - BasePoint.Utm.ECEF_Z));
        }

        public void SetPosition(LatitudeMinutes latitudeMinutes, LongitudeMinutes longitudeMinutes)
        {
            this.SetPosition(latitudeMinutes, longitudeMinutes, (DistanceMetres)0.0);
        }

        /// <summary>
        /// The overloads default height to 0 m, heading to 0 and offset to (0, 0), which skips
        /// ApplyOffset.
        /// </summary>
        public void SetPosition(LatitudeMinutes latitudeMinutes, LongitudeMinutes longitudeMinutes, DistanceMetres heightMetres)
        {
            this.SetPosition(latitudeMinutes, longitudeMinutes, heightMetres, 0.0, new Point(0, 0));
        }

        /// <summary>
        /// Order matters: ECEF must exist before the rotation reads it, and the offset can only
        /// shift Easting/Northing after they are computed. The offset does not touch Up or the
        /// history, which already holds the values from before this call.
        /// </summary>
        public void SetPosition(LatitudeMinutes latitudeMinutes, LongitudeMinutes longitudeMinutes, DistanceMetres heightMetres, double heading, Point offsetMetres)
        {
            this.LatitudeRadians = Core.Maths.MinutesToRadians((double)latitudeMinutes);
            this.LongitudeRadians = Core.Maths.MinutesToRadians((double)longitudeMinutes);
            this.Altitude = (double)heightMetres;
            this.Heading = heading;

            this.RadiansToEarthCenteredEarthFixed();
            this.EarthCenteredEarthFixedToEastNorthUp();

            if (offsetMetres.X != 0 || offsetMetres.Y != 0)
            {
                this.ApplyOffset(offsetMetres);
            }
        }

        /// <summary>
        /// Adds to the current Easting/Northing, so calling it twice shifts the point twice. With
        /// heading 0 and offset (3, 2), the sines are 0 and the cosines 1, so Easting gains 3 and
        /// Northing loses 2.
        /// </summary>
        public void ApplyOffset(Point offsetMetres)
        {
            if (offsetMetres.X != 0 || offsetMetres.Y != 0)
            {
                double degreesRadians = Core.Maths.DegreeToRadian(this.Heading);
                double dY1 = -offsetMetres.Y * Math.Cos(degreesRadians);
                double dX1 = -offsetMetres.Y * Math.Sin(degreesRadians);
                double dY2 = -offsetMetres.X * Math.Sin(degreesRadians);
                double dX2 = offsetMetres.X * Math.Cos(degreesRadians);

                this.Northing += dY1 + dY2;
                this.Easting += dX1 + dX2;
            }
        }

        /// <summary>
        /// Ellipsoid constants are set only while EllipsoidA is still 0, so later calls keep them,
        /// while position, ECEF and history values are reset on every call. EccSquared is (a² −
        /// b²)/a² and EccPrimeSquared is e²/(1 − e²).
        /// </summary>
        public static void ConfigureEllipsoid(UniversalTransverseMercator utm)
        {
            // Ellipsoid Model Constants (actual values here are for GRS80)
            if (utm.EllipsoidA == 0)
            {
                utm.EllipsoidA = 6378137;
                utm.EllipsoidB = 6356752;               // Semi-major & minor axis of ellipsoid, in meters(at equator)
                utm.EllipsoidGeoSeparation = 47.3248;   // Adjustment height for geoid altitude relative to ellipsoid
                utm.Flatness = 1.0 / 298.257222101;     // GRS80 parameter for flatness of ellipsoid

                utm.SemiMajorAxis = utm.EllipsoidA;
                utm.EccSquared = utm.EllipsoidA * utm.EllipsoidA - utm.EllipsoidB * utm.EllipsoidB;
                utm.EccSquared = utm.EccSquared / (utm.EllipsoidA * utm.EllipsoidA);
                utm.EccPrimeSquared = utm.EccSquared / (1 - utm.EccSquared);
            }

            utm.LatitudeRadians = 0.0;
            utm.LongitudeRadians = 0.0;
            utm.Altitude = 0.0;
            utm.Easting = 0.0;
            utm.Northing = 0.0;
            utm.Up = 0.0;
            utm.ECEF_X = 0.0;
            utm.ECEF_Y = 0.0;
            utm.ECEF_Z = 0.0;
            for (int index = 0; index < utm.HistoryCount; index++)
            {
                utm.PreviousEasting[index] = 0.0;
                utm.PreviousNorthing[index] = 0.0;
                utm.PreviousUp[index] = 0.0;
            }
        }

        /// <summary>
        /// Evaluates at height 0 and drops Up.
        /// </summary>
        public static Point ConvertLatLongToMetres(LatitudeMinutes latitudeMinutes, LongitudeMinutes longitudeMinutes)
        {
            Position position = ConvertLatLongToMetres(latitudeMinutes, longitudeMinutes, (DistanceMetres)0.0);

            return new Point(position.Easting, position.Northing);
        }

        public static Position ConvertLatLongToMetres(LatitudeMinutes latitudeMinutes, LongitudeMinutes longitudeMinutes, DistanceMetres heightMetres)
        {
            // A fresh instance per call, so the result depends only on the inputs and on the
            // current BasePoint.Utm.
            UniversalTransverseMercator utm = new UniversalTransverseMercator();
            utm.SetPosition(latitudeMinutes, longitudeMinutes, heightMetres);

            return new Position(utm.Easting, utm.Northing, utm.Up);
        }

        /// <summary>
        /// Heading defaults to 0, and ConvertLatLongToMetres leaves it there.
        /// </summary>
        public struct Position
        {
            public double Easting;
            public double Northing;
            public double Up;
            public double Heading;

            public Position(double easting, double northing, double up, double heading = 0.0)
            {
                this.Northing = northing;
                this.Easting = easting;
                this.Up = up;
                this.Heading = heading;
            }
        }
    }
}
