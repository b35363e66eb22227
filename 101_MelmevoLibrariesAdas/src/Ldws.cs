namespace Melmevo.Libraries.Adas
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Melmevo.DataSource;

    /// <summary>
    /// Lane Departure Warning System calculations.
    /// </summary>
    [Obsolete("This class has been superseded by the LaneDeparture class", true)]
    public class Ldws
    {
        /// <summary>
        /// Lane points in north-east-down metres relative to the reference; every constructor
        /// leaves at least two points here.
        /// </summary>
        private List<LocalTangentPlane> laneData;
        /// <summary>
        /// Reference origin kept in ECEF so later geodetic points can be turned into
        /// north-east-down offsets from it.
        /// </summary>
        private Ecef referenceAsEcef;

        /// <summary>
        /// Initializes a new instance of the Ldws class using a reference and a list of lane points.
        /// </summary>
        /// <param name="reference">The reference geodetic.</param>
        /// <param name="laneData">The lane points.</param>
        public Ldws(Geodetic reference, List<MelmevoPoint> laneData)
        {
            // Null and too-short inputs are rejected inside SetTrack before any conversion.
            this.SetTrack(reference, laneData);
        }

        /// <summary>
        /// Initializes a new instance of the Ldws class using a reference and lists of latitudes, longitudes and heights.
        /// </summary>
        /// <param name="reference">The reference geodetic.</param>
        /// <param name="latitudeMinutes">Latitudes in minutes.</param>
        /// <param name="longitudeMinutes">Longitudes in minutes.</param>
        /// <param name="heightMetres">Heights in metres.</param>
        public Ldws(Geodetic reference, List<LatitudeMinutes> latitudeMinutes, List<LongitudeMinutes> longitudeMinutes, List<DistanceMetres> heightMetres)
        {
            // This overload checks that the three lists are non-null, of equal length and hold at
            // least two samples, but it has no null check on the reference.
            this.SetTrack(reference, latitudeMinutes, longitudeMinutes, heightMetres);
        }

        /// <summary>
        /// Initializes a new instance of the Ldws class using a reference and a list of local tangent plane lane points.
        /// </summary>
        /// <param name="reference">The reference geodetic.</param>
        /// <param name="laneData">The lane data.</param>
        public Ldws(Geodetic reference, List<LocalTangentPlane> laneData)
        {
            if (object.ReferenceEquals(reference, null))
            {
                throw new ArgumentNullException("reference");
            }

            if (laneData == null)
            {
                throw new ArgumentNullException("laneData");
            }

            // Two points are the fewest that can form a lane segment for the distance and side
            // calculations.
            if (laneData.Count < 2)
            {
                throw new ArgumentException("LaneData must have two or more points.");
            }

            this.referenceAsEcef = reference.ToEcef();
            // The list is copied, so changes the caller makes afterwards do not move the lane.
            this.laneData = new List<LocalTangentPlane>(laneData);
        }

        /// <summary>
        /// Calculates the lane departure data for a vehicle position.
        /// </summary>
        /// <param name="vehiclePosition">Current vehicle position.</param>
        /// <param name="oldVehiclePosition">Previous vehicle position.</param>
        /// <param name="offsetMetres">Offset of the measurement point on the vehicle.</param>
        /// <param name="speedKmh">Vehicle speed in km/h.</param>
        /// <param name="oldDistance">Previous distance to the lane.</param>
        /// <returns>The lane departure data.</returns>
        public LdwsResult GetLdwsData(LocalTangentPlane vehiclePosition, LocalTangentPlane oldVehiclePosition, Point offsetMetres, double speedKmh, double oldDistance)
        {
            // Heading comes from the movement between the two samples; if both positions are the
            // same, the result depends on what CalculateAngle returns for zero movement.
            double vehicleHeading = Melmevo.Core.Maths.CalculateAngle(oldVehiclePosition.East, oldVehiclePosition.North, vehiclePosition.East, vehiclePosition.North);
            // The offset is applied after the heading is known, because the offset is taken
            // relative to the direction of travel.
            vehiclePosition = MoveVehicle(vehiclePosition, offsetMetres, vehicleHeading);

            double laneAngle;
            LocalTangentPlane intersectionPoint;
            double distance = this.GetLaneDistance(vehiclePosition, vehicleHeading, out intersectionPoint, out laneAngle);
            // Only the part of the speed across the lane counts; for example 36 km/h at 30 degrees
            // to the lane gives 18 km/h.
            double lateralSpeed = Math.Abs(speedKmh * Math.Sin(Melmevo.Core.Maths.DegreeToRadian(vehicleHeading - laneAngle)));

            // 9997 stands for no lateral movement, so there is no crossing time.
            double timeToCross = 9997;
            if (lateralSpeed != 0)
            {
                // Dividing by 3.6 turns km/h into m/s; for example 2 m at 18 km/h (5 m/s) gives
                // 0.4 s.
                timeToCross = Math.Abs(distance / (lateralSpeed / 3.6));
            }

            // 9998 marks a result that came out as NaN, so it can be told apart from the
            // no-movement value.
            if (double.IsNaN(timeToCross))
            {
                timeToCross = 9998;
            }

            // A negative time means the vehicle is moving away from the line or has already
            // crossed it since the previous sample.
            if (Math.Abs(distance) > Math.Abs(oldDistance) || (distance >= 0 && oldDistance < 0) || (distance < 0 && oldDistance > 0))
            {
                timeToCross *= -1;
            }

            // Lateral speed becomes negative when the signed distance is getting smaller.
            if (distance < oldDistance)
            {
                lateralSpeed *= -1;
            }

            return new LdwsResult(distance, lateralSpeed, timeToCross, vehiclePosition, intersectionPoint, vehicleHeading, laneAngle);
        }

        /// <summary>
        /// Calculates the signed distance of the vehicle from the lane segment.
        /// </summary>
        /// <param name="vehiclePosition">Vehicle position.</param>
        /// <param name="vehicleHeading">Vehicle heading.</param>
        /// <param name="laneData">Lane points.</param>
        /// <param name="point1Index">Index of the first lane point.</param>
        /// <param name="point2Index">Index of the second lane point.</param>
        /// <param name="laneAngle">Angle of the lane segment.</param>
        /// <returns>Signed distance to the lane.</returns>
        internal static double FindSide(LocalTangentPlane vehiclePosition, double vehicleHeading, List<LocalTangentPlane> laneData, int point1Index, int point2Index, out double laneAngle)
        {
            // Segment ends are ordered by index, so the lane angle and the side sign follow the
            // survey direction whatever order the indices come in.
            LocalTangentPlane endPoint;
            LocalTangentPlane startPoint;
            if (point1Index > point2Index)
            {
                endPoint = laneData[point1Index];
                startPoint = laneData[point2Index];
            }
            else
            {
                endPoint = laneData[point2Index];
                startPoint = laneData[point1Index];
            }

            laneAngle = Melmevo.Core.Maths.CalculateAngle(startPoint.East, startPoint.North, endPoint.East, endPoint.North);

            // Coefficients of the line equation through the two points; dividing by the segment
            // length gives the signed perpendicular distance.
            double coefficientA = endPoint.East - startPoint.East;
            double coefficientB = startPoint.North - endPoint.North;
            double coefficientC = (endPoint.North * startPoint.East) - (startPoint.North * endPoint.East);
            double distance = (coefficientA * coefficientA) + (coefficientB * coefficientB);
            // Two identical lane points would make the length zero; a tiny value is used instead
            // of dividing by zero.
            if (distance == 0)
            {
                distance = 1E-13;
            }

            distance = Math.Sqrt(distance);
            distance = ((coefficientA * vehiclePosition.North) + (coefficientB * vehiclePosition.East) + coefficientC) / distance;

            // The difference is wrapped into -180..180, so for example 350 minus 10 becomes -20
            // rather than 340.
            double headingDifference = vehicleHeading - laneAngle;
            if (headingDifference < -180)
            {
                headingDifference += 360;
            }
            else if (headingDifference > 180)
            {
                headingDifference -= 360;
            }

            // When the vehicle is driving against the lane direction, left and right swap, so the
            // sign is flipped to keep the side relative to the vehicle.
            if (Math.Abs(headingDifference) > 90)
            {
                distance *= -1;
            }

            return distance;
        }

        /// <summary>
        /// Finds the indices of the two lane points nearest to the vehicle.
        /// </summary>
        /// <param name="vehiclePosition">Vehicle position.</param>
        /// <param name="laneData">Lane points.</param>
        /// <param name="point1Index">Index of the nearest lane point.</param>
        /// <param name="point2Index">Index of the nearer neighbour of the nearest lane point.</param>
        internal static void CalculateNearestTrackPointIndices(LocalTangentPlane vehiclePosition, List<LocalTangentPlane> laneData, out int point1Index, out int point2Index)
        {
            // Squared distances are enough to find the nearest point and skip a square root for
            // every point.
            double minimumDistance = double.MaxValue;
            // Both indices stay at -1 only when the lane list is empty.
            point1Index = -1;
            point2Index = -1;
            double distance;
            int index = 0;
            foreach (LocalTangentPlane point in laneData)
            {
                distance = ((vehiclePosition.North - point.North) * (vehiclePosition.North - point.North)) + ((vehiclePosition.East - point.East) * (vehiclePosition.East - point.East));
                if (distance < minimumDistance)
                {
                    minimumDistance = distance;
                    point1Index = index;
                }

                index++;
            }

            if (point1Index != -1)
            {
                // A missing neighbour at either end counts as infinitely far, so the neighbour
                // that does exist is chosen.
                double previousDistance = point1Index > 0 ? vehiclePosition.Distance2DFrom(laneData[point1Index - 1]) : double.MaxValue;
                double nextDistance = point1Index < laneData.Count - 1 ? vehiclePosition.Distance2DFrom(laneData[point1Index + 1]) : double.MaxValue;
                // On a tie the next point is chosen. With a single lane point this gives index 1,
                // which is out of range.
                point2Index = previousDistance < nextDistance ? point1Index - 1 : point1Index + 1;
            }
        }

        /// <summary>
        /// Gets the upper index of a window, wrapping around the end.
        /// </summary>
        /// <param name="currentIndex">Current index.</param>
        /// <param name="windowSize">Window size.</param>
        /// <param name="maxCount">Number of items.</param>
        /// <returns>The upper index.</returns>
        internal static int GetMaximumIndex(int currentIndex, int windowSize, int maxCount)
        {
            // Wraps past the end: with 10 items, index 8 and a window of 3 give 1.
            int index = currentIndex + windowSize < maxCount ? currentIndex + windowSize : currentIndex - maxCount + windowSize;
            // A window larger than the item count cannot be wrapped once and is rejected.
            if (index < 0 || index >= maxCount)
            {
                throw new ArgumentException();
            }

            return index;
        }

        /// <summary>
        /// Gets the lower index of a window, wrapping around the start.
        /// </summary>
        /// <param name="currentIndex">Current index.</param>
        /// <param name="windowSize">Window size.</param>
        /// <param name="maxCount">Number of items.</param>
        /// <returns>The lower index.</returns>
        internal static int GetMinimumIndex(int currentIndex, int windowSize, int maxCount)
        {
            // Wraps past the start: with 10 items, index 1 and a window of 3 give 8.
            int index = currentIndex - windowSize >= 0 ? currentIndex - windowSize : maxCount - windowSize + currentIndex;
            if (index < 0 || index >= maxCount)
            {
                throw new ArgumentException();
            }

            return index;
        }

        /// <summary>
        /// Moves the vehicle position by an offset relative to the vehicle heading.
        /// </summary>
        /// <param name="vehiclePosition">Vehicle position.</param>
        /// <param name="offsetMetres">Offset in metres.</param>
        /// <param name="vehicleAngle">Vehicle heading.</param>
        /// <returns>The moved position.</returns>
        internal static LocalTangentPlane MoveVehicle(LocalTangentPlane vehiclePosition, Point offsetMetres, double vehicleAngle)
        {
            // A zero offset returns early.
            if (offsetMetres.X == 0 && offsetMetres.Y == 0)
            {
                return vehiclePosition;
            }

            // Y is negated so the offset angle is measured the same way as the heading. The Point
            // is a copy, so the caller's value does not change.
            offsetMetres.Y *= -1;
            // Atan2 covers the full -180..180 degrees, so offsets with a negative X point the
            // opposite way from the matching positive X.
            double angle = vehicleAngle - Melmevo.Core.Maths.RadianToDegree(Math.Atan2(offsetMetres.Y, offsetMetres.X));
            if (angle > 360)
            {
                angle -= 360;
            }
            else if (angle < 0)
            {
                angle += 360;
            }

            angle = Melmevo.Core.Maths.DegreeToRadian(angle);
            double length = Math.Sqrt((offsetMetres.X * offsetMetres.X) + (offsetMetres.Y * offsetMetres.Y));
            // Heading is measured from north, so cosine gives the north part and sine gives the
            // east part.
            double north = vehiclePosition.North + (Math.Cos(angle) * length);
            double east = vehiclePosition.East + (Math.Sin(angle) * length);
            // Height is kept the same, because the offset only moves the point across the ground.
            return new LocalTangentPlane(north, east, vehiclePosition.Down);
        }

        /// <summary>
        /// Gets the perpendicular projection of the vehicle onto the line through two points.
        /// </summary>
        /// <param name="vehiclePosition">Vehicle position.</param>
        /// <param name="p1">First line point.</param>
        /// <param name="p2">Second line point.</param>
        /// <returns>The intersection point.</returns>
        internal static LocalTangentPlane GetInteresctionPoint(LocalTangentPlane vehiclePosition, LocalTangentPlane p1, LocalTangentPlane p2)
        {
            // The projection is the vehicle position plus a multiple of the segment's normal.
            Pt normal = new Pt(p2.North - p1.North, -(p2.East - p1.East));
            double scale = ((p1.East - vehiclePosition.East) * (p2.North - p1.North)) + ((p1.North - vehiclePosition.North) * -(p2.East - p1.East));
            double lengthSquared = ((p2.North - p1.North) * (p2.North - p1.North)) + ((p2.East - p1.East) * (p2.East - p1.East));
            // Two identical points give a zero length and a NaN scale.
            scale /= lengthSquared;
            Pt offset = new Pt(normal.X * scale, normal.Y * scale);
            // Height is interpolated from the segment end heights, using the east value of the
            // projected point.
            return new LocalTangentPlane(vehiclePosition.North + offset.Y, vehiclePosition.East + offset.X, Melmevo.Core.Maths.FindExactValue(p1.East, p2.East, vehiclePosition.East + offset.X, p1.Down, p2.Down));
        }

        /// <summary>
        /// Tests whether a point lies within the box spanned by two points.
        /// </summary>
        /// <param name="p1">First point.</param>
        /// <param name="p2">Second point.</param>
        /// <param name="pi">Point to test.</param>
        /// <returns>true if the point lies between the two points.</returns>
        internal static bool TestPiIntersection(LocalTangentPlane p1, LocalTangentPlane p2, LocalTangentPlane pi)
        {
            // The check is inclusive, so a projection that lands exactly on an end point counts as
            // inside the segment.
            return ((pi.East >= p1.East && pi.East <= p2.East) || (pi.East <= p1.East && pi.East >= p2.East)) &&
                ((pi.North >= p1.North && pi.North <= p2.North) || (pi.North <= p1.North && pi.North >= p2.North));
        }

        /// <summary>
        /// Shifts both indices one place to the right if possible.
        /// </summary>
        /// <param name="lastIndex">Last valid index.</param>
        /// <param name="point1Index">First index.</param>
        /// <param name="point2Index">Second index.</param>
        /// <returns>true if shifted.</returns>
        internal static bool CanShiftRight(int lastIndex, ref int point1Index, ref int point2Index)
        {
            // Both indices have to stay within range after the move, so the pair never runs past
            // the last point.
            if (point1Index >= lastIndex || point2Index >= lastIndex)
            {
                return false;
            }

            point1Index = point1Index + 1;
            point2Index = point2Index + 1;
            return true;
        }

        /// <summary>
        /// Shifts both indices one place to the left if possible.
        /// </summary>
        /// <param name="point1Index">First index.</param>
        /// <param name="point2Index">Second index.</param>
        /// <returns>true if shifted.</returns>
        internal static bool CanShiftLeft(ref int point1Index, ref int point2Index)
        {
            // Shifting left stops as soon as either index would drop below zero.
            if (point1Index <= 0 || point2Index <= 0)
            {
                return false;
            }

            point1Index = point1Index - 1;
            point2Index = point2Index - 1;
            return true;
        }

        /// <summary>
        /// Gets the distance from the vehicle to the nearest lane point.
        /// </summary>
        /// <param name="vehiclePosition">Vehicle position.</param>
        /// <param name="laneData">Lane points.</param>
        /// <returns>The distance, or -1 if no point was found.</returns>
        internal static double GetCarToP1Length(LocalTangentPlane vehiclePosition, List<LocalTangentPlane> laneData)
        {
            int point1Index;
            int point2Index;
            CalculateNearestTrackPointIndices(vehiclePosition, laneData, out point1Index, out point2Index);
            // A negative index means the lane list is empty.
            if (point1Index < 0)
            {
                return -1;
            }

            return vehiclePosition.Distance2DFrom(laneData[point1Index]);
        }

        /// <summary>
        /// Gets the distance from the vehicle to a point when there is no intersection.
        /// </summary>
        /// <param name="vehiclePosition">Vehicle position.</param>
        /// <param name="p1">Lane point.</param>
        /// <returns>The distance.</returns>
        internal static double NoIntersectionLength(LocalTangentPlane vehiclePosition, LocalTangentPlane p1)
        {
            // This writes to the console every time it is called.
            Console.Write("|At intersection: |");
            return vehiclePosition.Distance2DFrom(p1);
        }

        /// <summary>
        /// Sets the lane from a list of points.
        /// </summary>
        /// <param name="reference">The reference geodetic.</param>
        /// <param name="laneData">The lane points.</param>
        internal void SetTrack(Geodetic reference, List<MelmevoPoint> laneData)
        {
            if (object.ReferenceEquals(reference, null))
            {
                throw new ArgumentNullException("reference");
            }

            if (laneData == null)
            {
                throw new ArgumentNullException("laneData");
            }

            if (laneData.Count < 2)
            {
                throw new ArgumentException("LaneData must have two or more points.");
            }

            this.referenceAsEcef = reference.ToEcef();
            // The list is created with room for every converted point.
            this.laneData = new List<LocalTangentPlane>(laneData.Count);
            foreach (MelmevoPoint point in laneData)
            {
                // Coordinates are stored in minutes, so dividing by 60 gives degrees before the
                // conversion to north-east-down.
                this.laneData.Add(Geodetic.FromDegrees(point.LatMinutes / 60, point.LonMinutes / 60, point.AltitudeMetres).ToEcef().ToNed(this.referenceAsEcef));
            }
        }

        /// <summary>
        /// Calculates the distance of the vehicle from the lane.
        /// </summary>
        /// <param name="vehiclePosition">Vehicle position.</param>
        /// <param name="oldVehiclePosition">Previous vehicle position.</param>
        /// <param name="laneAngle">Angle of the lane.</param>
        /// <returns>Distance to the lane.</returns>
        internal double GetLaneDistance(MelmevoPoint vehiclePosition, MelmevoPoint oldVehiclePosition, out double laneAngle)
        {
            if (vehiclePosition == null)
            {
                throw new ArgumentNullException("vehiclePosition");
            }

            LocalTangentPlane intersectionPoint;
            // Heading is passed as 0, so the side sign assumes the vehicle is heading along north.
            LocalTangentPlane position = Geodetic.FromDegrees(vehiclePosition.LatMinutes / 60, vehiclePosition.LonMinutes / 60, vehiclePosition.AltitudeMetres).ToEcef().ToNed(this.referenceAsEcef);
            return this.GetLaneDistance(position, 0, out intersectionPoint, out laneAngle);
        }

        /// <summary>
        /// Calculates the distance of the vehicle from the lane.
        /// </summary>
        /// <param name="vehiclePosition">Vehicle position.</param>
        /// <param name="vehicleHeading">Vehicle heading.</param>
        /// <param name="intersectionPoint">Calculated intersection point on the lane.</param>
        /// <param name="laneAngle">Angle of the lane.</param>
        /// <returns>Distance to the lane.</returns>
        internal double GetLaneDistance(LocalTangentPlane vehiclePosition, double vehicleHeading, out LocalTangentPlane intersectionPoint, out double laneAngle)
        {
            int point1Index;
            int point2Index;
            CalculateNearestTrackPointIndices(vehiclePosition, this.laneData, out point1Index, out point2Index);
            if (point1Index < 0 || point2Index < 0)
            {
                throw new Exception("Unable to determine closest lane point2.");
            }

            // The nearest segment is tried first, and neighbouring segments are tried only if the
            // projection falls outside it.
            intersectionPoint = GetInteresctionPoint(vehiclePosition, this.laneData[point1Index], this.laneData[point2Index]);
            int lastIndex = this.laneData.Count - 1;
            if (TestPiIntersection(this.laneData[point1Index], this.laneData[point2Index], intersectionPoint))
            {
                return FindSide(vehiclePosition, vehicleHeading, this.laneData, point1Index, point2Index, out laneAngle);
            }

            if (CanShiftRight(lastIndex, ref point1Index, ref point2Index))
            {
                intersectionPoint = GetInteresctionPoint(vehiclePosition, this.laneData[point1Index], this.laneData[point2Index]);
                if (TestPiIntersection(this.laneData[point1Index], this.laneData[point2Index], intersectionPoint))
                {
                    return FindSide(vehiclePosition, vehicleHeading, this.laneData, point1Index, point2Index, out laneAngle);
                }

                // If the right neighbour also misses, the indices go back to where they were so
                // the left check starts from the nearest pair.
                CanShiftLeft(ref point1Index, ref point2Index);
                intersectionPoint = GetInteresctionPoint(vehiclePosition, this.laneData[point1Index], this.laneData[point2Index]);
            }

            // After a failed right shift the indices were restored, so this shift is one place
            // left of the nearest pair.
            if (CanShiftLeft(ref point1Index, ref point2Index))
            {
                intersectionPoint = GetInteresctionPoint(vehiclePosition, this.laneData[point1Index], this.laneData[point2Index]);
                if (TestPiIntersection(this.laneData[point1Index], this.laneData[point2Index], intersectionPoint))
                {
                    return FindSide(vehiclePosition, vehicleHeading, this.laneData, point1Index, point2Index, out laneAngle);
                }

                CanShiftRight(lastIndex, ref point1Index, ref point2Index);
                intersectionPoint = GetInteresctionPoint(vehiclePosition, this.laneData[point1Index], this.laneData[point2Index]);
            }

            // At either end of the lane, the projection onto the end segment is kept even though
            // it lies beyond the surveyed points.
            if (point1Index == 0 || point1Index == lastIndex)
            {
                intersectionPoint = GetInteresctionPoint(vehiclePosition, this.laneData[point1Index], this.laneData[point2Index]);
            }

            // If no segment contains the projection, the distance is measured to the line through
            // the current pair.
            return FindSide(vehiclePosition, vehicleHeading, this.laneData, point1Index, point2Index, out laneAngle);
        }

        private void SetTrack(Geodetic reference, List<LatitudeMinutes> latitudeMinutes, List<LongitudeMinutes> longitudeMinutes, List<DistanceMetres> heightMetres)
        {
            if (latitudeMinutes == null)
            {
                throw new ArgumentNullException("latitudeMinutes");
            }

            if (longitudeMinutes == null)
            {
                throw new ArgumentNullException("longitudeMinutes");
            }

            if (heightMetres == null)
            {
                throw new ArgumentNullException("heightMetres");
            }

            if (latitudeMinutes.Count != longitudeMinutes.Count || latitudeMinutes.Count != heightMetres.Count)
            {
                throw new ArgumentException("latitudeMinutes, longitudeMinutes and heightMetres must contain the same number of samples");
            }

            if (latitudeMinutes.Count < 2)
            {
                throw new ArgumentException("LaneData must have two or more points.");
            }

            this.referenceAsEcef = reference.ToEcef();
            this.laneData = new List<LocalTangentPlane>(latitudeMinutes.Count);
            for (int i = 0; i < latitudeMinutes.Count; i++)
            {
                // The i-th entries of the three lists together form one lane point.
                this.laneData.Add(Geodetic.FromDegrees((double)latitudeMinutes[i] / 60, (double)longitudeMinutes[i] / 60, (double)heightMetres[i]).ToEcef().ToNed(this.referenceAsEcef));
            }
        }

        /// <summary>
        /// Two-component vector used only inside the projection calculation.
        /// </summary>
        private struct Pt
        {
            internal double X;
            internal double Y;

            internal Pt(double x, double y)
            {
                this.X = x;
                this.Y = y;
            }
        }
    }
}
