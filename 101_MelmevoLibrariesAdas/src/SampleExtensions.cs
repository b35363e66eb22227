namespace Melmevo.Libraries.Adas
{
    using Melmevo.FileRoutines;
    using Melmevo.Geodetics;
    using Melmevo.Libraries.Adas.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public static class SampleExtensions
    {
        /// <summary>
        /// Returns the horizontal distance between a vehicle corner and the entrance point, in the
        /// entrance point's local frame.
        /// </summary>
        public static double DistanceTo(this SimpleEntrancePoint entrancePoint, Sample sample, Point offset)
        {
            var entrance = entrancePoint.ReferenceEcef;
            // This throws if the sample has no latitude or longitude channel, so callers need a
            // located sample.
            var vehicle = sample.GetLocationGeodetic().Value;
            var vecEcef = sample.GetLocationGeodetic().Value.ToEcefEGM96();
            // Gives the vehicle position in the North-East-Down frame centred on the entrance
            // reference.
            var vehicleSM = vecEcef.ToNed(entrancePoint.Reference.Value, entrance);
            var origo = new LocalTangentPlane(0, 0, 0);

            // Rotates the corner offset by the vehicle heading (0 when missing) from the origin,
            // then takes away the entrance point's local position.
            var offsetInPlane = HelperFunctions.MoveVehicle(origo, offset, (double)(sample.GetHeading() ?? (DataSource.AngleDegrees)0d)).Subtract(entrancePoint.Point);

            // Only East and North count here, so height differences do not change the result.
            return vehicleSM.Add(offsetInPlane).Distance2DFrom(new LocalTangentPlane(0, 0, 0));
        }

        /// <summary>
        /// Extention function that set channels based on populated lane departure lists.
        /// </summary>
        /// <param name="sample">Sample</param>
        /// <param name="laneDepartures">List of lane departure lists</param>
        /// <param name="lanes">List of lanes</param>
        /// <param name="corners">List of vehicle corners</param>
        /// <param name="entrancePoints">List of entrance points</param>
        /// <param name="options">Lane departure options</param>
        /// <returns>True if more than one lane shares the same negation; null if the data cannot be used.</returns>
        public static bool? DepartsLane(this Sample sample, List<List<LaneDeparture>> laneDepartures, List<Lane> lanes, IList<Point> corners, IList<SimpleEntrancePoint> entrancePoints, LaneDepartureOptions options)
        {
            if (lanes == null)
            {
                return null;
            }

            // Lanes without a definition are dropped here, so all later indexes refer to this
            // filtered list rather than the caller's list.
            lanes = lanes.Where(l => l.Definition != null).ToList();

            // Returns null when every departure list is null or empty, or when there are no
            // defined lanes or corners.
            if (laneDepartures.TrueForAll(d => d == null || !d.Any())
                || !lanes.Any() || corners == null || !corners.Any())
            {
                // Invalid array count - Cannot use this data.
                return null;
            }
            
            var speedValue = (double)(sample.GetSpeed() ?? (DataSource.SpeedKilometresPerHour)0d);
            var bestHeading = sample.GetBestHeadingValue() ?? 0;
            // The running minimum across all corners starts at the configured maximum range, so
            // with nothing measured the closest channel reports that range.
            var closestValue = options.MaximumRange;

            // Calculate vehicle positions
            var vehiclePositions = lanes.Select(l =>
            {
                var location = sample.GetLocationGeodetic();
                if (!location.HasValue)
                {
                    return default(LocalTangentPlane?);
                }

                var vehicleEcef = location.Value.ToEcefEGM96();
                // Assumes every defined lane has a reference; a missing one throws here.
                var reference = l.Reference.Value;
                var referenceEcef = l.ReferenceEcef.GetValueOrDefault();
                return vehicleEcef.ToNed(ref reference, ref referenceEcef);
            }).ToList();

            var distanceList = new List<(string, int)>();

            foreach (var corner in corners.Select((c, i) => (c, i)))
            {
                // One result slot per defined lane, filled per corner; slots stay null where no
                // data is available.
                var tempLanes = lanes.Where(l => l.Definition != null).Select(l => (ILaneDepartureResult)null).ToList();
                var upperBound = tempLanes.ToArray().GetUpperBound(0);

                // The index counts only lanes with a position, so it lines up with the lanes only
                // when every position is present.
                foreach (var ldI in vehiclePositions.Where(v => v.HasValue).Select((v, i) => (v, i)))
                {
                    var position = ldI.v;
                    int index = ldI.i;

                    var ld = laneDepartures[index];
                    if (index <= upperBound && ld != null && ld.Any())
                    {
                        // corner.i is index of corner in the display so is used to ensure all vehicle corners result in a measurement.
                        tempLanes[index] = ld[corner.i].GetData(position.Value, new List<Point> { corner.c }, speedValue, bestHeading, options.CalculationMode, false);
                    }
                }

                // Denotes a measurement to a side where negative is inverted.
                if (options.MeasureToAllSides)
                {
                    // This option measures the vehicle to all sides of the lanes
                    foreach (var res in tempLanes.Select((l, i) => (l, i)).Where(r => r.l != null))
                    {
                        var result = res.l;
                        var index = res.i;
                        var distance = result.Distance;
                        if (options.SetNegativeSide.HasValue)
                        {
                            // Distances on the side set as negative are flipped to negative, and
                            // the lane and sign are recorded for the duplicate check after the
                            // loop.
                            int negation = result.Side == options.SetNegativeSide ? -1 : 1;
                            distance = negation * result.Distance;
                            distanceList.Add((lanes[index].Id, negation));
                        }

                        sample.SetCanChannel(string.Format(options.VehicleToAllSideChannelNameFormat, (corner.i + 1).ToString(), lanes[index].Id), distance, "m");
                    }
                }

                // The per-corner minimum starts at the maximum range and is only lowered by lane
                // and entrance-point distances.
                var allResults = options.MaximumRange;

                // Denotes smallest number is distance measured to nearest lane, or entrance point
                if (tempLanes.Any(r => r != null))
                {
                    allResults = tempLanes.Where(r => r != null).Min(d => d.Distance);
                    if (options.MeasureToNearestSide)
                    {
                        // If not multiple lane measurement, vehicle to lane set should be used.
                        sample.SetCanChannel(string.Format(options.VehicleToNearestSideChannelNameFormat, (corner.i + 1).ToString()), allResults, "m");
                    }
                }

                if (entrancePoints != null && entrancePoints.Any() && sample.GetLocationGeodetic().HasValue)
                {
                    foreach (SimpleEntrancePoint e in entrancePoints.Where(e => !e.Empty))
                    {
                        // Entrance points feed the per-corner minimum even when their own channels
                        // are not written.
                        var closestEntrancePointDistance = e.DistanceTo(sample, corner.c);
                        allResults = Math.Min(allResults, closestEntrancePointDistance);
                        if (options.MeasureToEntrancePoints)
                        {
                            sample.SetCanChannel(string.Format(options.VehicleToAllSideChannelNameFormat, (corner.i + 1).ToString(), e.Id), closestEntrancePointDistance, "m");
                        }
                    }
                }

                // The closest channel keeps the smallest value seen so far, so after the last
                // corner it holds the minimum over all corners.
                closestValue = Math.Min(allResults, closestValue);

                if (options.MeasureMinimumDistance)
                {
                    sample.SetCanChannel(options.ClosestChannelName, closestValue, "m");
                }

                // Angles depend on the vehicle rather than the corner, so they are written only
                // once, on the first corner.
                if (options.MeasureAngleWithAllLanes && corner.i == 0)
                {
                    for (var laneIndex = 0; laneIndex < lanes.Count; laneIndex++)
                    {
                        // Don't loop through tempLanes as this will be a partial load and index may not equal overall index.
                        if (tempLanes[laneIndex] == null)
                        {
                            continue;
                        }

                        var angle = tempLanes[laneIndex].Angle;
                        sample.SetCanChannel(string.Format(options.AngleBetweenVehicleAndLaneChannelNameFormat, lanes[laneIndex].Id), angle, "degrees");
                    }
                }
            }

            // True when two or more distinct lanes were given the same sign.
            var groupedDistanceList = distanceList.GroupBy(l => l.Item2).Select(c => (c.Key, c.Select(l => l.Item1).Distinct().Count())).Where(x => x.Item2 > 1).ToList().Any();

            // Returns true if there are invalid settings, such as groupedDistanceList - Two values cannot be set to the same negation:
            // For example, if the vehicle is only departing on the right, but the displayed side of the lane is on the left, both
            // measurements will be set to -1.  Unless there are multiple points, and multiple side measurements, this will cause an error.
            return groupedDistanceList;

        }
    }
}
