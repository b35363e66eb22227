/*
 * Computes lane-departure values for a stream of vehicle positions: the signed distance from
 * measurement points on the vehicle to a stored lane polyline, the lateral speed and a signed time
 * to cross. Every public GetData overload ends in the list-of-offsets overload. That overload
 * settles a heading, moves each offset point by it, and asks GetLaneDistance, which hands the
 * chosen distance mode to HelperFunctions.GetInterSectionPoint. Calls share state: the previous
 * distance and crossing time set the signs of the next result, and a short position history
 * supplies the heading when none is given. Calls for one track must therefore come in time order.
 */
namespace Melmevo.Libraries.Adas
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using Melmevo.Geodetics;

    /// <summary>
    /// Lane Departure Warning system calculations.
    /// </summary>
    public class LaneDeparture
    {
        /// <summary>
        /// Minimum distance travelled, in the units of distanceInMetres, between the history point
        /// used for heading and the current position. The constructor replaces this default.
        /// </summary>
        private double smoothingDistance = 1;
        private LaneType lanetype;
        /// <summary>
        /// Speed in km/h below which positions are not added to the heading history.
        /// </summary>
        private double minimumSpeedThreshold;
        /// <summary>
        /// Older position from which the heading is taken when no true heading is passed. It is
        /// null until the history covers the smoothing distance or fills up.
        /// </summary>
        private LocalTangentPlane? lastUsedGoodVehiclePosition;
        /// <summary>
        /// Recent distinct vehicle positions, kept in step index by index with
        /// distanceAtLastVehiclePositions and trimmed to 17 entries.
        /// </summary>
        private List<LocalTangentPlane> lastVehiclePositions = new List<LocalTangentPlane>();
        private List<double> distanceAtLastVehiclePositions = new List<double>();
        /// <summary>
        /// Distance and crossing time from the previous call. The next call compares against them
        /// to decide the signs of its time to cross and lateral speed.
        /// </summary>
        private double? previousDistance;
        private double? previousTtc;

        /// <summary>
        /// Previous distance and crossing time for the right-side offset of the two-offset
        /// overload; both are null before the first such call.
        /// </summary>
        private double? previousRightDistance;
        private double? previousRightTtc;

        /// <summary>
        /// Initializes a new instance of the <see cref="LaneDeparture"/> class using a specified reference, lane type, Smoothing distance and Minimum speed threshold.
        /// </summary>
        /// <param name="reference">The reference geodetic.</param>
        /// <param name="laneData">The lane data.</param>
        /// <param name="type">The type of lane.</param>
        /// <param name="smoothingDistanceInMetre">The smoothing distance in metres.</param>
        /// <param name="minimumSpeedThresholdInKmh">The minimum speed threshold in km/h.</param>
        public LaneDeparture(Geodetic reference, ReadOnlyCollection<LocalTangentPlane> laneData, LaneType type, double smoothingDistanceInMetre = 1, double minimumSpeedThresholdInKmh = 0)
        {
            // The settings are stored before the lane data is validated.
            this.lanetype = type;
            this.smoothingDistance = smoothingDistanceInMetre;
            this.minimumSpeedThreshold = minimumSpeedThresholdInKmh;
            if (laneData == null)
            {
                throw new ArgumentNullException("laneData");
            }

            if (laneData.Count < 2)
            {
                throw new ArgumentException("LaneData must have two or more points.");
            }

            this.ReferenceAsEcef = reference.ToEcefEGM96();
            // The lane points are copied into a new list, so later changes to the caller's
            // collection do not affect this instance.
            this.LaneData = new List<LocalTangentPlane>(laneData);
        }

        /// <summary>
        /// Gets or sets the reference as ECEF.
        /// </summary>
        /// <value>
        /// The reference position.
        /// </value>
        private Ecef ReferenceAsEcef { get; set; }

        /// <summary>
        /// Gets LaneData.
        /// </summary>
        /// <value>
        /// The lane points.
        /// </value>
        private List<LocalTangentPlane> LaneData { get; set; }

        public ILaneDepartureResult GetData(LocalTangentPlane vehiclePosition, Point VehicleLeftOffsetMeters, Point VehicleRightOffsetMeters, double speedKilometresPerHour, double distanceInMetres, double? trueHeading, double normalHeading, LaneSeperationCalculationMode calculationMode, out ILaneDepartureResult additionalLane)
        {
            // Forwards with lane extension turned off.
            return this.GetData(vehiclePosition, VehicleLeftOffsetMeters, VehicleRightOffsetMeters, speedKilometresPerHour, distanceInMetres, trueHeading, normalHeading, calculationMode, false, out additionalLane);
        }

        public ILaneDepartureResult GetData(LocalTangentPlane vehiclePosition, Point VehicleLeftOffsetMeters, Point VehicleRightOffsetMeters, double speedKilometresPerHour, double distanceInMetres, double? trueHeading, double normalHeading, LaneSeperationCalculationMode calculationMode, bool extendLaneIfNecessaryForPerpendicularDistance, out ILaneDepartureResult additionalLane)
        {
            // The left offset always runs first and is the returned result.
            ILaneDepartureResult laneDepartureData = this.GetData(vehiclePosition, new List<Point>() { VehicleLeftOffsetMeters }, speedKilometresPerHour, distanceInMetres, trueHeading, normalHeading, calculationMode, extendLaneIfNecessaryForPerpendicularDistance);

            // When both offsets are equal, additionalLane is the same object as the returned
            // result and no second calculation runs.
            if (!VehicleRightOffsetMeters.Equals(VehicleLeftOffsetMeters))
            {
                // Reusing the heading found by the left call makes both sides use one heading.
                // Because trueHeading then has a value, the right call also skips the history
                // update, so the position is not processed twice.
                if (!trueHeading.HasValue && laneDepartureData.Side.HasValue)
                {
                    trueHeading = laneDepartureData.VehicleHeading;
                }

                // The right side keeps its own previous distance and time, swapped in around this
                // call.
                double? leftPreviousDistance = this.previousDistance;
                double? leftPreviousTtc = this.previousTtc;
                this.previousDistance = this.previousRightDistance;
                this.previousTtc = this.previousRightTtc;
                // Between the two swaps, previousDistance and previousTtc hold the right side's
                // values. The left side's values are restored afterwards, so the two sides never
                // mix their sign history.
                additionalLane = this.GetData(vehiclePosition, new List<Point>() { VehicleRightOffsetMeters }, speedKilometresPerHour, distanceInMetres, trueHeading, normalHeading, calculationMode, extendLaneIfNecessaryForPerpendicularDistance);
                this.previousRightDistance = this.previousDistance;
                this.previousRightTtc = this.previousTtc;
                this.previousDistance = leftPreviousDistance;
                this.previousTtc = leftPreviousTtc;
            }
            else
            {
                additionalLane = laneDepartureData;
            }

            return laneDepartureData;
        }

        public ILaneDepartureResult GetData(LocalTangentPlane vehiclePosition, List<Point> measurementOffsetMeters, double speedKilometresPerHour, double trueHeading, LaneSeperationCalculationMode calculationMode, bool extendLaneIfNecessaryForPerpendicularDistance = false)
        {
            // Passes 0 as the travelled distance and 0 as the fallback heading. Because
            // trueHeading is always given here, the heading history is never updated.
            return this.GetData(vehiclePosition, measurementOffsetMeters, speedKilometresPerHour, 0, trueHeading, 0, calculationMode, extendLaneIfNecessaryForPerpendicularDistance);
        }

        public ILaneDepartureResult GetData(LocalTangentPlane vehiclePosition, List<Point> measurementOffsetMeters, double speedKilometresPerHour, double distanceInMetres, double? trueHeading, double normalHeadingValue, LaneSeperationCalculationMode calculationMode, bool extendLaneIfNecessaryForPerpendicularDistance = false)
        {
            LaneDepartureResult result = new LaneDepartureResult();

            // Correct vehicle point based upon Offset
            if (trueHeading.HasValue)
            {
                result.VehicleHeading = trueHeading.Value;
            }
            else
            {
                // Without a true heading, the heading is the angle from the remembered position to
                // the current one. It is NaN while no such position exists.
                result.VehicleHeading = this.lastUsedGoodVehiclePosition.HasValue ? Melmevo.Core.Maths.CalculateAngle(this.lastUsedGoodVehiclePosition.Value.East, this.lastUsedGoodVehiclePosition.Value.North, vehiclePosition.East, vehiclePosition.North) : double.NaN;
            }

            if (double.IsNaN(result.VehicleHeading))
            {
                // The caller's fallback heading covers both the missing history and a NaN angle.
                result.VehicleHeading = normalHeadingValue;
            }

            // One lane-frame point is made for each offset, each rotated by the chosen heading.
            List<LocalTangentPlane> positions = measurementOffsetMeters.Select(measurementOffsetMeter => HelperFunctions.MoveVehicle(vehiclePosition, measurementOffsetMeter, result.VehicleHeading)).ToList();

            LocalTangentPlane? intersectionPointOnLane;
            intersectionPointOnLane = null;
            LocalTangentPlane? intersectionPointOnVehicle;
            LaneSide? vehicleIntersectionSide;
            vehicleIntersectionSide = null;
            double laneAngle;
            result.Distance = this.GetLaneDistance(positions, result.VehicleHeading, calculationMode, out intersectionPointOnLane, out intersectionPointOnVehicle, out vehicleIntersectionSide, out laneAngle, extendLaneIfNecessaryForPerpendicularDistance);

            LaneSide? vehicleOnTrackSide;
            // A second query from the unmoved vehicle position. It overwrites laneAngle, so
            // result.LaneAngle is the lane angle found from the vehicle centre rather than from
            // the offset point. The side it returns is not used.
            this.GetLaneDistance(new List<LocalTangentPlane>() { vehiclePosition }, result.VehicleHeading, calculationMode, out intersectionPointOnLane, out intersectionPointOnVehicle, out vehicleOnTrackSide, out laneAngle, extendLaneIfNecessaryForPerpendicularDistance);

            result.Side = vehicleIntersectionSide;

            // A distance of exactly 1000 leaves LaneAngle and LateralSpeed at their defaults.
            if (result.Distance != 1000)
            {
                result.LaneAngle = laneAngle;
                // Lateral speed in km/h is the speed times the sine of the heading-to-lane angle,
                // with the sign removed. Example: at 36 km/h with a 30 degree difference this
                // gives 18 km/h (5 m/s), and a distance of 1.5 m then gives a time to cross of 0.3
                // s.
                result.LateralSpeed = Math.Abs(speedKilometresPerHour * Math.Sin(Melmevo.Core.Maths.DegreeToRadian(result.VehicleHeading - result.LaneAngle)));
            }

            // On the very first call there is no previous distance, so TimeToCross keeps its
            // default. That value is still stored as previousTtc.
            if (this.previousDistance.HasValue)
            {
                // 100 is the value used when no crossing time can be computed, for example at zero
                // lateral speed.
                result.TimeToCross = 100;
                if (result.LateralSpeed != 0)
                {
                    result.TimeToCross = Math.Abs(result.Distance / (result.LateralSpeed / 3.6));
                }

                if (double.IsNaN(result.TimeToCross))
                {
                    result.TimeToCross = 100;
                }

                // A negative time means the point is moving away from the lane, because the
                // distance grew, or that it has changed side since the last call.
                if (Math.Abs(result.Distance) > Math.Abs(this.previousDistance.Value) || (result.Distance >= 0 && this.previousDistance.Value < 0) || (result.Distance < 0 && this.previousDistance.Value > 0))
                {
                    result.TimeToCross *= -1;
                }
                else if (result.TimeToCross == 100 && this.previousTtc.HasValue)
                {
                    // An uncomputable time keeps the sign of the previous one.
                    result.TimeToCross *= this.previousTtc.Value < 0 ? -1 : 1;
                }

                if (Math.Abs(result.TimeToCross) > 100)
                {
                    // Magnitudes above 100 are clamped to 100, with the previous time's sign.
                    result.TimeToCross = 100 * ((this.previousTtc.Value < 0) ? -1 : 1);
                }

                if (result.Distance < this.previousDistance.Value)
                {
                    // Lateral speed is made negative whenever the signed distance decreased since
                    // the last call.
                    result.LateralSpeed *= -1;
                }
            }

            this.previousDistance = result.Distance;
            this.previousTtc = result.TimeToCross;

            // The history only grows when the heading was derived, the speed meets the threshold,
            // and the position differs from the last one stored.
            if (!trueHeading.HasValue)
            {
                if (speedKilometresPerHour >= this.minimumSpeedThreshold)
                {
                    // record vehicle pos for last 1m
                    if (this.lastVehiclePositions.Count == 0 || !this.lastVehiclePositions[this.lastVehiclePositions.Count - 1].Equals(vehiclePosition))
                    {
                        // The remembered position is cleared first, so it is null whenever neither
                        // the search below nor the full-buffer fallback finds one.
                        this.lastUsedGoodVehiclePosition = null;
                        this.lastVehiclePositions.Add(vehiclePosition);
                        this.distanceAtLastVehiclePositions.Add(distanceInMetres);

                        // do not allow more than 18 points - as emb only does 18hz
                        if (this.lastVehiclePositions.Count == 18)
                        {
                            // Removing at a count of 18 leaves at most 17 entries, and both lists
                            // are trimmed together so their indices stay aligned.
                            this.lastVehiclePositions.RemoveAt(0);
                        }

                        // do not allow more than 18 points
                        if (this.distanceAtLastVehiclePositions.Count == 18)
                        {
                            this.distanceAtLastVehiclePositions.RemoveAt(0);
                        }

                        // now set 'good' point = last vehicle pos 1m away
                        for (int i = this.lastVehiclePositions.Count - 1; i >= 0; i--)
                        {
                            // The search runs from newest to oldest and stops at the first entry
                            // at least smoothingDistance behind. Example: with a smoothing
                            // distance of 1, stored distances 10.0, 10.4, 10.8 and a current
                            // distance of 11.2, the gaps are 0, 0.4, 0.8 and then 1.2, so the
                            // point recorded at 10.0 is chosen.
                            if (distanceInMetres - this.distanceAtLastVehiclePositions[i] >= this.smoothingDistance)
                            {
                                this.lastUsedGoodVehiclePosition = this.lastVehiclePositions[i];
                                break;
                            }
                        }

                        // As when travelling at 33.333m/s, we can only measure back to the 0.5m.
                        if (!this.lastUsedGoodVehiclePosition.HasValue && this.lastVehiclePositions.Count == 17)
                        {
                            // When no entry is far enough back but the buffer is full, the oldest
                            // entry is used.
                            this.lastUsedGoodVehiclePosition = this.lastVehiclePositions[0];
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///  Calculates the closest points to the vehicle position
        /// </summary>
        /// <param name="vehiclePositions">List of local tangent plane vehicle positions</param>
        /// <param name="vehicleHeading">Vehicle heading</param>
        /// <param name="intersectionPointOnLane">Calculated intersection point</param>
        /// <param name="laneAngle">Returns angle at the line points found for the class - therefore p1 and p2</param>
        /// <param name="intersectionPointOnVehicle">Calculated intersection point on the vehicle</param>
        /// <param name="vehicleIntersectionSide">The side of the vehicle the intersection point is on</param>
        /// <param name="extendLineToGetPerpendicularIntersection">A bool of whether to extend the line if needed to get the perpendicular distance.</param>
        internal double GetLaneDistance(List<LocalTangentPlane> vehiclePositions, double vehicleHeading, LaneSeperationCalculationMode calculationMode, out LocalTangentPlane? intersectionPointOnLane, out LocalTangentPlane? intersectionPointOnVehicle, out LaneSide? vehicleIntersectionSide, out double laneAngle, bool extendLineToGetPerpendicularIntersection)
        {
            if (vehiclePositions == null)
            {
                throw new ArgumentNullException("vehiclePosition");
            }

            double distance;
            LaneSide side;

            // The lane mode maps to a point-to-line mode. ShortestDistancePerpendicularToLane, and
            // every mode whose enum value is at or above FrontCentre, use the
            // perpendicular-to-line calculation. Any other mode not named here uses
            // InTheSameDirectionOfPoint.
            if (calculationMode == LaneSeperationCalculationMode.ShortestDistance)
            {
                HelperFunctions.GetInterSectionPoint(vehiclePositions, this.LaneData, false, LineToPointDistanceCalculationMode.ShortestDistance, vehicleHeading, out intersectionPointOnLane, out intersectionPointOnVehicle, out distance, out laneAngle, out side, extendLineToGetPerpendicularIntersection, true);
            }
            else if (calculationMode == LaneSeperationCalculationMode.ShortestDistancePerpendicularToLane || calculationMode >= LaneSeperationCalculationMode.FrontCentre)
            {
                HelperFunctions.GetInterSectionPoint(vehiclePositions, this.LaneData, false, LineToPointDistanceCalculationMode.PerpendicularToLine, vehicleHeading, out intersectionPointOnLane, out intersectionPointOnVehicle, out distance, out laneAngle, out side, extendLineToGetPerpendicularIntersection, true);
            }
            else if (calculationMode == LaneSeperationCalculationMode.ShortestDistancePerpendicularToVehicle)
            {
                HelperFunctions.GetInterSectionPoint(vehiclePositions, this.LaneData, false, LineToPointDistanceCalculationMode.PerpendicularToPoint, vehicleHeading, out intersectionPointOnLane, out intersectionPointOnVehicle, out distance, out laneAngle, out side, extendLineToGetPerpendicularIntersection, true);
            }
            else
            {
                HelperFunctions.GetInterSectionPoint(vehiclePositions, this.LaneData, false, LineToPointDistanceCalculationMode.InTheSameDirectionOfPoint, vehicleHeading, out intersectionPointOnLane, out intersectionPointOnVehicle, out distance, out laneAngle, out side, extendLineToGetPerpendicularIntersection, true);
            }

            // Only the side is copied out here. The intersection points and the lane angle are
            // written directly by the helper.
            vehicleIntersectionSide = side;
            return distance;
        }
    }
}
