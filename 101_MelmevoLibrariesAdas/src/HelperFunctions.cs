/*
 * Turns recorded GPS samples into lane polylines in a local north-east-down plane, and measures
 * where vehicle points lie relative to those lanes or to polygons. Lane building starts with a
 * reference-point search and converts samples to local coordinates. It then applies optional
 * window smoothing and iterative downsampling, runs an error check that throws when the reduced
 * lane strays too far, and maps the kept points back in sample order. Separate helpers pair
 * samples from different recordings by equal time values, shift a position by a vehicle-frame
 * offset, and pick the nearest segment, side and angle of a target polyline or polygon. No state
 * is shared: every method is static and passes results through return values and out parameters.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using static Melmevo.FileRoutines.VBoxConfigurationFiles;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows;
using Ecef = Melmevo.Geodetics.Ecef;
using Geodetic = Melmevo.Geodetics.Geodetic;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// Static helpers with no fields besides two constants, so each call works only on its
    /// arguments. The private methods near the end are called from GetLaneData, GetLaneDataWGS84,
    /// DownSample, GetTimeAlignedData and GetInterSectionPoint.
    /// </summary>
    public static class HelperFunctions
    {
        /// <summary>
        /// Used in this class only by CalculateError, which multiplies the largest deviation by it.
        /// With the 2.0 limit in GetLaneData, a deviation above 0.02 is rejected: for example 0.025
        /// scales to 2.5 and throws.
        /// </summary>
        public const double InfiniteTTCValue = 100;
        /// <summary>
        /// Sentinel distance. GetShortestDistanceBetweenLineAndPoint returns it when no point on
        /// the target is found, and GetInterSectionPoint starts its minimum from it. The three
        /// candidate segment distances also start at it, so an exact equality test can tell an
        /// unmeasured segment from a measured one.
        /// </summary>
        public const double MaxDistanceValue = 1000;

        /// <summary>
        /// Picks the two lane ends that are farthest from any other lane end. Each of the six
        /// endpoints is paired with its lane's reference, and the 2D distance from every endpoint
        /// to the nearest of the other five is found. The endpoints with the largest and
        /// second-largest such distance become the entrance points, returned with the reference
        /// their local coordinates are relative to. Example: if four ends lie within a metre of a
        /// partner and two ends are 30 m and 25 m from any other, those two are returned.
        /// </summary>
        public static void DetermineEntrancePoints(Lane side1, Lane side2, Lane side3, out LocalTangentPlane? entrancePoint1, out LocalTangentPlane? entrancePoint2, out Geodetic? reference1, out Geodetic? reference2)
        {
            // All four outputs stay null when any lane is null or not Ready, so callers must check
            // them before use.
            entrancePoint1 = null;
            entrancePoint2 = null;
            reference1 = null;
            reference2 = null;

            if (side1 == null || !side1.Ready || side2 == null || !side2.Ready || side3 == null || !side3.Ready)
            {
                return;
            }

            // Entries 2k and 2k+1 hold the first and last point of lane k+1, each with its own
            // lane reference. Indexing with Count - 1 needs every lane to have at least one point,
            // and a one-point lane contributes the same point twice.
            List<Tuple<LocalTangentPlane, Geodetic>> points = new List<Tuple<LocalTangentPlane, Geodetic>>
            {
                new Tuple<LocalTangentPlane, Geodetic>(
                    side1.Definition.Data[0].ToNewLocalTangentPlane(),
                    side1.Definition.Reference.ToNewGeodetic().Value
                ),
                new Tuple<LocalTangentPlane, Geodetic>(
                    side1.Definition.Data[side1.Definition.Data.Count - 1].ToNewLocalTangentPlane(),
                    side1.Definition.Reference.ToNewGeodetic().Value
                ),
                new Tuple<LocalTangentPlane, Geodetic>(
                    side2.Definition.Data[0].ToNewLocalTangentPlane(),
                    side2.Definition.Reference.ToNewGeodetic().Value
                ),
                new Tuple<LocalTangentPlane, Geodetic>(
                    side2.Definition.Data[side2.Definition.Data.Count - 1].ToNewLocalTangentPlane(),
                    side2.Definition.Reference.ToNewGeodetic().Value
                ),
                new Tuple<LocalTangentPlane, Geodetic>(
                    side3.Definition.Data[0].ToNewLocalTangentPlane(),
                    side3.Definition.Reference.ToNewGeodetic().Value
                ),
                new Tuple<LocalTangentPlane, Geodetic>(
                    side3.Definition.Data[side3.Definition.Data.Count - 1].ToNewLocalTangentPlane(),
                    side3.Definition.Reference.ToNewGeodetic().Value
                )
            };

            List<double> minDistances = new List<double>();
            for (int i = 0; i < points.Count; i++)
            {
                double minDist = double.MaxValue;
                for (int j = 0; j < points.Count; j++)
                {
                    if (j != i)
                    {
                        // Point i's local coordinates are relative to its own reference. So that
                        // reference is converted to ECEF, then to NED about point j's reference,
                        // and point i's local offset is added on top. This puts both points in j's
                        // plane before Distance2DFrom compares them; otherwise ends from lanes
                        // with different references would be compared in unrelated frames.
                        Ecef pointEcef = points[i].Item2.ToEcefEGM96();
                        Geodetic referencePoint = points[j].Item2;
                        Ecef referenceEcef = points[j].Item2.ToEcefEGM96();
                        LocalTangentPlane pointCurrent =
                            pointEcef.ToNed(ref referencePoint, ref referenceEcef).Add(points[i].Item1);
                        LocalTangentPlane pointRef = points[j].Item1;

                        double distance = pointCurrent.Distance2DFrom(ref pointRef);

                        if (distance < minDist)
                        {
                            minDist = distance;
                        }
                    }
                }
                // minDistances[k] is the nearest-neighbour distance of points[k], so list
                // positions line up with the points list used below.
                minDistances.Add(minDist);
            }

            // IndexOf gives the first index holding the maximum, so on ties the earlier endpoint
            // in lane order wins.
            double maxVal = minDistances.Max();
            int indexOfMax = minDistances.IndexOf(maxVal);

            // The second pick is the largest value strictly below the maximum. When two endpoints
            // share the exact maximum, the next smaller value is chosen rather than the tied
            // endpoint. When all six distances are equal, the filtered sequence is empty and Max
            // throws InvalidOperationException.
            double secondMaxVal = minDistances.Where(c => c != maxVal).Max();

            int indexOfSecondMax = minDistances.IndexOf(secondMaxVal);

            entrancePoint1 = points[indexOfMax].Item1;
            entrancePoint2 = points[indexOfSecondMax].Item1;
            reference1 = points[indexOfMax].Item2;
            reference2 = points[indexOfSecondMax].Item2;
        }

        /// <summary>
        /// Runs GetLaneData with the default minimum speed, a Start reference, the default sample
        /// limit and the downsample error check on. It then wraps the reference and points in a
        /// File2 definition with an empty name. Any exception from the error check propagates, and
        /// both values may be null when no sample qualifies.
        /// </summary>
        public static LaneDefinition CreateLaneData(IEnumerable<Sample> data, bool dontCheckForMinimumSpeed = false, bool dontDownsample = false, bool applySmoothing = true)
        {
            Geodetic? referencePoint;
            List<LocalTangentPlane> laneData;

            GetLaneData(data, out referencePoint, out laneData, dontCheckForMinimumSpeed, dontDownsample, null, false, applySmoothing);

            LaneDefinition laneDefinition = new LaneDefinition(VbcStructureType.File2, "",
                referencePoint,
                laneData);

            return laneDefinition;
        }

        /// <summary>
        /// Chooses a reference sample and expresses every qualifying sample as NED offsets from it.
        /// It then smooths and downsamples, checks the reduced lane against the full one, and emits
        /// the kept points in sample order. A sample qualifies when it has latitude and longitude
        /// and either the speed check is off or its speed reaches the minimum. When nothing
        /// qualifies, reference and lanePoints are both null; an excessive downsampling error
        /// throws unless ignoreDownSampleErrorCheck is set.
        /// </summary>
        public static void GetLaneData(IEnumerable<Sample> data, out Geodetic? reference, out List<LocalTangentPlane> lanePoints, bool dontCheckForMinimumSpeed = false, bool dontDownSample = false, double? minimumSpeedKmh = null, bool ignoreDownSampleErrorCheck = false, bool applySmoothing = true, ReferencePosition referencePointPosition = ReferencePosition.Start, short maximumNumberOfSamplesAllowed = 440)
        {
            // Null means use SpeedConstants.MinimumSpeedKilometresPerHour; an explicit value,
            // including zero, is kept.
            if (!minimumSpeedKmh.HasValue)
            {
                minimumSpeedKmh = SpeedConstants.MinimumSpeedKilometresPerHour;
            }

            // Tolerance to use in lane downsampling
            const double tolerance = 0.001;
            // Compared with CalculateError's result, which is the largest deviation scaled by
            // InfiniteTTCValue.
            const double maxErrorTolerance = 2.0;

            // The limit is clamped to 4096, and DownSample below is given one less. RunDownSample
            // keeps at most that many and DownSample may append the final point, so with the
            // default 440 the lane has at most 439 + 1 = 440 points.
            maximumNumberOfSamplesAllowed = (short)Math.Min(maximumNumberOfSamplesAllowed, (short)4096);

            lanePoints = new List<LocalTangentPlane>();

            // Counts every sample, qualifying or not, so each indexed point remembers its position
            // in allSamples; the final mapping loop relies on that.
            int i = 0;

            reference = null;
            // Kept next to reference so every sample's NED conversion reuses the same ECEF origin
            // instead of recomputing it.
            Ecef referenceEcef = new Ecef();
            List<IndexedLocalTangentPlane> downSampledLane = null;
            List<IndexedLocalTangentPlane> indexedLanePoints = new List<IndexedLocalTangentPlane>();
            List<Sample> allSamples = new List<Sample>();

            List<Sample> samples = data.ToList();

            // This pre-pass fixes the reference before any point is built, so the reference can be
            // the first, last or a middle qualifying sample. The main loop only picks one when
            // this pass found none.
            if (referencePointPosition == ReferencePosition.Start)
            {
                for (int j = 0; j < samples.Count; j++)
                {
                    var sample = samples[j];
                    var latitudeChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Latitude);
                    var longitudeChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Longitude);
                    var heightChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Height);
                    var speedChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);

                    if (!reference.HasValue && latitudeChannel != null && longitudeChannel != null)
                    {
                        // A sample below the minimum speed is passed over, and the scan goes on to
                        // the next sample in the same direction.
                        if (!dontCheckForMinimumSpeed && !(speedChannel.Value >= minimumSpeedKmh))
                        {
                            continue;
                        }

                        // Latitude and longitude are divided by 60 before FromDegrees, so the
                        // channels carry minutes; height is used unchanged.
                        reference = Geodetic.FromDegrees(latitudeChannel.Value / 60.0, longitudeChannel.Value / 60.0, heightChannel.Value);
                        referenceEcef = reference.Value.ToEcefEGM96();
                        break;
                    }
                }
            }
            else if (referencePointPosition == ReferencePosition.End)
            {
                // Scanning backwards makes the last qualifying sample the origin, and earlier
                // samples then get coordinates relative to the end of the run.
                for (int j = samples.Count - 1; j >= 0; j--)
                {
                    var sample = samples[j];
                    var latitudeChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Latitude);
                    var longitudeChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Longitude);
                    var heightChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Height);
                    var speedChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);

                    if (!reference.HasValue && latitudeChannel != null && longitudeChannel != null)
                    {
                        if (!dontCheckForMinimumSpeed && !(speedChannel.Value >= minimumSpeedKmh))
                        {
                            continue;
                        }

                        reference = Geodetic.FromDegrees(latitudeChannel.Value / 60.0, longitudeChannel.Value / 60.0, heightChannel.Value);
                        referenceEcef = reference.Value.ToEcefEGM96();
                        break;
                    }
                }
            }
            else if (referencePointPosition == ReferencePosition.Centre)
            {
                // Starts at count / 2 - 1, clamped to zero, and scans forward: 10 samples start at
                // index 4 and 1 sample at index 0. If no sample in that range qualifies, the main
                // loop falls back to the first qualifying sample from the start.
                for (int j = Math.Max(0, (samples.Count / 2) - 1); j <= samples.Count - 1; j++)
                {
                    var sample = samples[j];
                    var latitudeChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Latitude);
                    var longitudeChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Longitude);
                    var heightChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Height);
                    var speedChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);
                   
                    if (!reference.HasValue && latitudeChannel != null && longitudeChannel != null)
                    {
                        if (!dontCheckForMinimumSpeed && !(speedChannel.Value >= minimumSpeedKmh))
                        {
                            continue;
                        }
                        reference = Geodetic.FromDegrees(latitudeChannel.Value / 60.0, longitudeChannel.Value / 60.0, heightChannel.Value);
                        referenceEcef = reference.Value.ToEcefEGM96();
                        break;
                    }
                }
            }

            // Every sample goes into allSamples and advances i, whether or not it yields a point,
            // so indices stay aligned with sample positions.
            foreach (var sample in samples)
            {
                allSamples.Add(sample);

                var latitudeChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Latitude);
                var longitudeChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Longitude);
                var heightChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Height);
                var speedChannel = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);

                // Setup reference if it's not been done already
                if (!reference.HasValue && latitudeChannel != null && longitudeChannel != null)
                {
                    // Only reached when the pre-pass found nothing. The sample that becomes the
                    // reference also becomes the point at the origin.
                    if (dontCheckForMinimumSpeed || speedChannel.Value >= minimumSpeedKmh)
                    {
                        reference = Geodetic.FromDegrees(latitudeChannel.Value / 60.0, longitudeChannel.Value / 60.0, heightChannel.Value);
                        referenceEcef = reference.Value.ToEcefEGM96();
                    }
                }

                // With a Start reference, samples before it produce no point. With End or Centre,
                // the reference exists from the first iteration, so qualifying samples on both
                // sides of it are converted.
                if (reference.HasValue)
                {
                    Geodetic referenceValue = reference.Value;
                    LocalTangentPlane point = Geodetic.FromDegrees(latitudeChannel.Value / 60.0, longitudeChannel.Value / 60.0, heightChannel.Value).ToEcefEGM96().ToNed(ref referenceValue, ref referenceEcef);

                    // The speed test is repeated for the point itself, so slow samples after the
                    // reference are left out while i still counts them.
                    if (dontCheckForMinimumSpeed || speedChannel.Value >= minimumSpeedKmh)
                    {
                        indexedLanePoints.Add(new IndexedLocalTangentPlane(point, i));
                    }
                }

                i++;
            }

            // With fewer than two points there is no line to smooth or reduce, so they pass
            // through untouched, including the empty case.
            if (indexedLanePoints.Count >= 2)
            {
                // Smoothing uses window level 5 and only runs above 20 points. Smooth keeps each
                // point's original index, so the mapping below still works.
                if (indexedLanePoints.Count > 20 && applySmoothing)
                {
                    indexedLanePoints = Smooth(indexedLanePoints, 5);
                }

                if (dontDownSample)
                {
                    downSampledLane = indexedLanePoints;
                }
                else
                {
                    // DownSample returns a subset of the indexed points in ascending index order,
                    // ending with the final point; the mapping loop depends on that order.
                    downSampledLane = DownSample(indexedLanePoints, (short)(maximumNumberOfSamplesAllowed - 1), tolerance);

                    if (!ignoreDownSampleErrorCheck)
                    {
                        // Each full point except the first is measured against the reduced
                        // polyline. reference has a value here because points are only added once
                        // a reference exists.
                        double maxError = CalculateError(indexedLanePoints, downSampledLane, reference);

                        if (maxError > maxErrorTolerance)
                        {
                            // Format slot 0 is the newline, so the three resource messages appear
                            // on separate lines.
                            throw new Exception(string.Format("{1}{0}" +
                                                              "{2}{0}" +
                                                              "{3}", Environment.NewLine, Melmevo.Libraries.Adas.Properties.Resources.UnableToGenerateVbc, Melmevo.Libraries.Adas.Properties.Resources.ReferenceFileTooLarge, Melmevo.Libraries.Adas.Properties.Resources.UseSmallerReferenceFile));
                        }
                    }
                }
            }
            else
            {
                downSampledLane = indexedLanePoints;
            }

            // Walks allSamples with counter i and emits the next kept point whenever its index
            // matches, stopping after the last one. Because kept indices rise strictly, the output
            // follows recording order; an out-of-order index would never match, and every point
            // after it would be dropped.
            if (downSampledLane.Count > 0)
            {
                int j = 0;
                i = 0;
                foreach (Sample sample in allSamples)
                {
                    if (i == downSampledLane[j].Index)
                    {
                        lanePoints.Add(downSampledLane[j].Point);
                        j++;
                        if (j >= downSampledLane.Count) break;
                    }

                    i++;
                }
            }
            else
            {
                // An empty result becomes null rather than an empty list, so callers have to test
                // for null.
                lanePoints = null;
            }
        }

        /// <summary>
        /// Averages two lanes point by point in the first lane's frame. The second lane is shifted
        /// by the NED offset of its reference from the first reference. For each first-lane point,
        /// the nearest point on the second lane's segments is found and the midpoint of the pair is
        /// taken. The result has one point per first-lane point, and with fewer than two
        /// second-lane points the first list itself is returned.
        /// </summary>
        public static List<LocalTangentPlane> GetAverageLane(Geodetic firstLaneReference, List<LocalTangentPlane> firstLanePoints, Geodetic secondLaneReference, List<LocalTangentPlane> selcondLanePoints)
        {
            if (selcondLanePoints.Count < 2)
            {
                return firstLanePoints;
            }

            // WGS84 NED offset of the second reference as seen from the first. Adding it to each
            // second-lane point is a translation only, with no rotation between the two frames.
            var secondLaneReferenceXY = secondLaneReference.ToNed(ref firstLaneReference, Datum.WGS84);

            var movedSecondglarCoordinates = selcondLanePoints.Select(c => c.Add(secondLaneReferenceXY)).ToList();

            var averagePoints = new List<LocalTangentPlane>();

            foreach (var firstlanept in firstLanePoints)
            {
                var firstlaneptForCalculation = new Maths.Point(firstlanept.East, firstlanept.North);
                // For each prev/current pair that SelectPair supplies, records the squared
                // distance from the first-lane point (East and North only) to the segment,
                // together with the nearest point and flag. The pair is kept so it can be reused
                // below.
                var distances = movedSecondglarCoordinates.SelectPair((prev, current) =>
                {
                    var distance = Maths.Geometry.GetDistanceSquareBetweenPointAndLineSegment(
                        firstlaneptForCalculation,
                        new Maths.Point(prev.East, prev.North, prev.Down),
                        new Maths.Point(current.East, current.North, current.Down),
                        false,
                        out var nearestpoint,
                        out var lineflag);
                    return (distance, nearestpoint, lineflag, prev, current);
                }).ToList();

                // The second lane has at least two points here, so there is at least one pair and
                // Min never sees an empty list. First picks the earliest pair on a tie.
                var mindist = distances.Min(d => d.distance);

                var values = distances.First(c => c.distance == mindist);

                var nearestpt = values.nearestpoint;

                // When the chosen pair's flag is false, the nearest point is recomputed for the
                // same segment with the fourth argument set to true, and that result replaces the
                // first.
                if (!values.lineflag)
                {
                    var prev = values.prev;
                    var current = values.current;

                    Maths.Geometry.GetDistanceSquareBetweenPointAndLineSegment(
                        firstlaneptForCalculation,
                        new Maths.Point(prev.East, prev.North, prev.Down),
                        new Maths.Point(current.East, current.North, current.Down),
                        true,
                        out nearestpt);
                }

                // Maths.Point holds East in X, North in Y and Down in Z, so each component is
                // averaged with its match. For example, first point N 10, E 0, D 0 and nearest X
                // 2, Y 12, Z 0 give N 11, E 1, D 0.
                var avgPoint = new LocalTangentPlane((firstlanept.North + nearestpt.Y) / 2, (firstlanept.East + nearestpt.X) / 2, (firstlanept.Down + nearestpt.Z) / 2);

                averagePoints.Add(avgPoint);
            }

            return averagePoints;
        }

        /// <summary>
        /// Adapts full samples to the tuple overload by pulling speed, latitude, longitude and
        /// height. A missing channel becomes null in its tuple field, so a missing latitude,
        /// longitude or speed makes the sample fail the qualifying tests there. The Select is lazy
        /// and is run once by ToList inside the tuple overload.
        /// </summary>
        public static void GetLaneDataWGS84(IEnumerable<Sample> data, out Geodetic? reference, out List<LocalTangentPlane> lanePoints, bool dontCheckForMinimumSpeed = false, bool dontDownSample = false, double? minimumSpeedKmh = null, bool ignoreDownSampleErrorCheck = false, bool applySmoothing = true, ReferencePosition referencePointPosition = ReferencePosition.Start, short maximumNumberOfSamplesAllowed = 440)
        {
            GetLaneDataWGS84(
                data.Select(d =>
                {
                    var latitudeChannel = d.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Latitude);
                    var longitudeChannel = d.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Longitude);
                    var heightChannel = d.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Height);
                    var speedChannel = d.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Speed);

                    return (
                        speedChannel?.Value, latitudeChannel?.Value, longitudeChannel?.Value, heightChannel?.Value
                    );
                }),
                out reference, out lanePoints, dontCheckForMinimumSpeed, dontDownSample, minimumSpeedKmh, ignoreDownSampleErrorCheck, applySmoothing, referencePointPosition, maximumNumberOfSamplesAllowed);
        }

        /// <summary>
        /// Reads a VBB file straight into the tuple overload through a local iterator, which that
        /// overload enumerates once via ToList. The file is rewound at the start of enumeration, so
        /// earlier reads of the same VbbFile do not shift where it starts.
        /// </summary>
        public static void GetLaneDataWGS84(VbbFile vbb, out Geodetic? reference, out List<LocalTangentPlane> lanePoints, bool dontCheckForMinimumSpeed = false, bool dontDownSample = false, double? minimumSpeedKmh = null, bool ignoreDownSampleErrorCheck = false, bool applySmoothing = true, ReferencePosition referencePointPosition = ReferencePosition.Start, short maximumNumberOfSamplesAllowed = 440)
        {
            GetLaneDataWGS84(
                getData(),
                out reference, out lanePoints, dontCheckForMinimumSpeed, dontDownSample, minimumSpeedKmh, ignoreDownSampleErrorCheck, applySmoothing, referencePointPosition, maximumNumberOfSamplesAllowed);

            IEnumerable<(double? speed, double? latitude, double? longitude, double? height)> getData()
            {
                // The first sample is read only to find the four channel definitions in the GPS
                // group. Reset is called again so the loop below starts with that same first
                // sample.
                vbb.Reset();
                MemoryMappedViewAccessor accessor = vbb.GetAccessor();
                var first = vbb.GetNextVbbSample(accessor);
                // An empty file yields no tuples, leaving reference and lanePoints null.
                if (first != null)
                {
                    // Definitions are found by numeric channel id. An id absent from the GPS group
                    // gives null, and getValue then returns null for that field in every tuple.
                    var speedChannel = getChannelDefinition(first.Value.Item2, 260);
                    var latitudeChannel = getChannelDefinition(first.Value.Item2, 258);
                    var longitudeChannel = getChannelDefinition(first.Value.Item2, 259);
                    var heightChannel = getChannelDefinition(first.Value.Item2, 262);
                    vbb.Reset();
                    for (var miniVbx = vbb.GetNextVbbSample(accessor);
                        miniVbx != null;
                        miniVbx = vbb.GetNextVbbSample(accessor))
                    {
                        yield return (getValue(miniVbx.Value.Item2, speedChannel),
                                    getValue(miniVbx.Value.Item2, latitudeChannel),
                                    getValue(miniVbx.Value.Item2, longitudeChannel),
                                    getValue(miniVbx.Value.Item2, heightChannel)
                                    );
                    }
                }
            }

            double? getValue(VbbFile.GroupRecord gpsRecord, VbbFile.ChannelDefinition channel) => channel != null ?
                vbb.GpsGroup.GetChannelValueAsDouble(vbb, gpsRecord, channel) : (double?)null;

            VbbFile.ChannelDefinition getChannelDefinition(VbbFile.GroupRecord gpsRecord, ushort channelId) =>
                vbb.GpsGroup.Channels.FirstOrDefault(c => c.Channel.Id == channelId)?.Channel;
        }

        /// <summary>
        /// Same pipeline as GetLaneData, but on nullable tuples, and ECEF and NED are built through
        /// the DataSource types (ToOldGeodetic().ToEcef() and ToNed) rather than the EGM96
        /// conversions. Each point is converted back to a LocalTangentPlane. A null speed compares
        /// false against the minimum, so such samples are skipped unless dontCheckForMinimumSpeed
        /// is set.
        /// </summary>
        public static void GetLaneDataWGS84(IEnumerable<(double? speed, double? latitude, double? longitude, double? height)> data, out Geodetic? reference, out List<LocalTangentPlane> lanePoints, bool dontCheckForMinimumSpeed = false, bool dontDownSample = false, double? minimumSpeedKmh = null, bool ignoreDownSampleErrorCheck = false, bool applySmoothing = true, ReferencePosition referencePointPosition = ReferencePosition.Start, short maximumNumberOfSamplesAllowed = 440)
        {
            if (!minimumSpeedKmh.HasValue)
            {
                minimumSpeedKmh = SpeedConstants.MinimumSpeedKilometresPerHour;
            }

            // Tolerance to use in lane downsampling
            const double tolerance = 0.001;
            const double maxErrorTolerance = 2.0;

            maximumNumberOfSamplesAllowed = (short)Math.Min(maximumNumberOfSamplesAllowed, (short)4096);

            lanePoints = new List<LocalTangentPlane>();

            int i = 0;

            reference = null;
            // DataSource.Ecef rather than the Geodetics Ecef used in GetLaneData, because the
            // reference and points here go through the DataSource conversions.
            DataSource.Ecef referenceEcef = new DataSource.Ecef();
            List<IndexedLocalTangentPlane> downSampledLane = null;
            List<IndexedLocalTangentPlane> indexedLanePoints = new List<IndexedLocalTangentPlane>();
            List<(double? speed, double? latitude, double? longitude, double? height)> allSamples = new List<(double? speed, double? latitude, double? longitude, double? height)>();

            // ToList runs the source once; for the VBB overload this is the single pass over the
            // file.
            var samples = data.ToList();

            if (referencePointPosition == ReferencePosition.Start)
            {
                for (int j = 0; j < samples.Count; j++)
                {
                    var sample = samples[j];
                    if (!reference.HasValue && sample.latitude != null && sample.longitude != null)
                    {
                        // sample.speed >= minimumSpeedKmh is a lifted comparison that is false
                        // when speed is null, so a sample without speed is skipped here unless the
                        // check is off.
                        if (!dontCheckForMinimumSpeed && !(sample.speed >= minimumSpeedKmh))
                        {
                            continue;
                        }

                        reference = Geodetic.FromDegrees(sample.latitude.Value / 60.0, sample.longitude.Value / 60.0, sample.height.Value);
                        referenceEcef = reference.Value.ToOldGeodetic().ToEcef();
                        break;
                    }
                }
            }
            else if (referencePointPosition == ReferencePosition.End)
            {
                for (int j = samples.Count - 1; j >= 0; j--)
                {
                    var sample = samples[j];
                    if (!reference.HasValue && sample.latitude != null && sample.longitude != null)
                    {
                        if (!dontCheckForMinimumSpeed && !(sample.speed >= minimumSpeedKmh))
                        {
                            continue;
                        }

                        reference = Geodetic.FromDegrees(sample.latitude.Value / 60.0, sample.longitude.Value / 60.0, sample.height.Value);
                        referenceEcef = reference.Value.ToOldGeodetic().ToEcef();
                        break;
                    }
                }
            }
            else if (referencePointPosition == ReferencePosition.Centre)
            {
                for (int j = Math.Max(0, (samples.Count / 2) - 1); j <= samples.Count - 1; j++)
                {
                    var sample = samples[j];
                    if (!reference.HasValue && sample.latitude != null && sample.longitude != null)
                    {
                        if (!dontCheckForMinimumSpeed && !(sample.speed >= minimumSpeedKmh))
                        {
                            continue;
                        }
                        reference = Geodetic.FromDegrees(sample.latitude.Value / 60.0, sample.longitude.Value / 60.0, sample.height.Value);
                        referenceEcef = reference.Value.ToOldGeodetic().ToEcef();
                        break;
                    }
                }
            }

            foreach (var sample in samples)
            {
                allSamples.Add(sample);

                // Setup reference if it's not been done already
                if (!reference.HasValue && sample.latitude != null && sample.longitude != null)
                {
                    // The fallback reference uses the same speed rule as the pre-pass, so it only
                    // triggers when no sample in the scanned range qualified.
                    if (dontCheckForMinimumSpeed || sample.speed >= minimumSpeedKmh)
                    {
                        reference = Geodetic.FromDegrees(sample.latitude.Value / 60.0, sample.longitude.Value / 60.0, sample.height.Value);
                        referenceEcef = reference.Value.ToOldGeodetic().ToEcef();
                    }
                }

                if (reference.HasValue)
                {
                    // Each point goes through DataSource Geodetic, ECEF and NED about
                    // referenceEcef, with latitude and longitude read as minutes like the
                    // reference.
                    var point = DataSource.Geodetic.FromDegrees(sample.latitude.Value / 60.0, sample.longitude.Value / 60.0, sample.height.Value).ToEcef().ToNed(referenceEcef);

                    if (dontCheckForMinimumSpeed || sample.speed >= minimumSpeedKmh)
                    {
                        indexedLanePoints.Add(new IndexedLocalTangentPlane(point.ToNewLocalTangentPlane(), i));
                    }
                }

                i++;
            }

            if (indexedLanePoints.Count >= 2)
            {
                if (indexedLanePoints.Count > 20 && applySmoothing)
                {
                    indexedLanePoints = Smooth(indexedLanePoints, 5);
                }

                if (dontDownSample)
                {
                    downSampledLane = indexedLanePoints;
                }
                else
                {
                    // Same limit as GetLaneData: one below the clamped maximum, leaving room for
                    // the final point DownSample appends.
                    downSampledLane = DownSample(indexedLanePoints, (short)(maximumNumberOfSamplesAllowed - 1), tolerance);

                    if (!ignoreDownSampleErrorCheck)
                    {
                        double maxError = CalculateError(indexedLanePoints, downSampledLane, reference);

                        if (maxError > maxErrorTolerance)
                        {
                            throw new Exception(string.Format("{1}{0}" +
                                                              "{2}{0}" +
                                                              "{3}",
                                Environment.NewLine,
                                Properties.Resources.UnableToGenerateVbc,
                                Properties.Resources.ReferenceFileTooLarge,
                                Properties.Resources.UseSmallerReferenceFile));
                        }
                    }
                }
            }
            else
            {
                downSampledLane = indexedLanePoints;
            }

            // Same index walk as GetLaneData. The tuple list only supplies the count, so the
            // result is the kept points in ascending index order.
            if (downSampledLane.Count > 0)
            {
                int j = 0;
                i = 0;
                foreach (var sample in allSamples)
                {
                    if (i == downSampledLane[j].Index)
                    {
                        lanePoints.Add(downSampledLane[j].Point);
                        j++;
                        if (j >= downSampledLane.Count) break;
                    }

                    i++;
                }
            }
            else
            {
                // Null, not an empty list, when no point qualified.
                lanePoints = null;
            }
        }

        /// <summary>
        /// Converts a minute-based position to NED about the given reference. GetLaneData pairs
        /// reference with referenceEcef by converting it with ToEcefEGM96. Any missing coordinate
        /// gives null, not a point at the origin.
        /// </summary>
        public static LocalTangentPlane? GetPoint(LatitudeMinutes? latitude, LongitudeMinutes? longitude, DistanceMetres? height, Geodetic reference, Ecef referenceEcef)
        {
            if (latitude.HasValue && longitude.HasValue && height.HasValue)
            {
                return Geodetic.FromDegrees(latitude.Value / 60.0, longitude.Value / 60.0, height.Value).ToEcefEGM96().ToNed(ref reference, ref referenceEcef);
            }
            return null;
        }

        /// <summary>
        /// Looks up the latitude, longitude and height channels and delegates to the minute
        /// overload. Speed is not checked, and any missing channel gives null.
        /// </summary>
        public static LocalTangentPlane? GetPoint(Sample sample, Geodetic reference, Ecef referenceEcef)
        {
            var latitude = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Latitude);
            var longitude = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Longitude);
            var height = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Height);

            if (latitude != null && longitude != null && height != null)
            {
                return GetPoint(
                    new LatitudeMinutes(latitude.Value),
                    new LongitudeMinutes(longitude.Value),
                    new DistanceMetres(height.Value),
                    reference, referenceEcef);
            }

            return null;
        }

        /// <summary>
        /// Pairs subject samples with target samples that have an equal Time value. It walks both
        /// sequences once, sharing a single target enumerator across all subject samples, so both
        /// need a consistent time order. A missing Time channel on either side ends the whole
        /// sequence. With returnValuesForFullLengthOfSubject, unmatched subject samples are also
        /// returned with a null target, and evaluation is lazy.
        /// </summary>
        public static IEnumerable<TimeAlignedData> GetTimeAlignedData(
            IEnumerable<Sample> subject,
            IEnumerable<Sample> target,
            bool returnValuesForFullLengthOfSubject = false)
        {
            var targetEnumnerator = target.GetEnumerator();

            // Set when the current target sample was not consumed, so the next subject sample
            // compares against it again instead of calling MoveNext and passing over it.
            bool skipTargetIteration = false;

            foreach (var subjectSample in subject)
            {
                var subjectAbsolute =
                    subjectSample.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Time)
                        .FirstOrDefault();

                if (subjectAbsolute == null)
                {
                    yield break;
                }

                bool subjectDataHasMatchingTargetData = false;

                while (skipTargetIteration || targetEnumnerator.MoveNext())
                {
                    skipTargetIteration = false;

                    var targetSample = targetEnumnerator.Current;

                    var targetAbsolute =
                        targetSample.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Time)
                            .FirstOrDefault();

                    if (targetAbsolute == null)
                    {
                        yield break;
                    }

                    // GreaterThan leaves this target for the next subject sample, Equal yields a
                    // pair, and any other result moves on to the next target sample.
                    if (Core.Maths.Compare(subjectAbsolute.Value, targetAbsolute.Value) == ValueIs.GreaterThan)
                    {
                        skipTargetIteration = true;
                        break;
                    }

                    if (Core.Maths.Compare(subjectAbsolute.Value, targetAbsolute.Value) == ValueIs.Equal)
                    {
                        subjectDataHasMatchingTargetData = true;

                        yield return new TimeAlignedData(subjectSample, targetSample);

                        break;
                    }
                }

                // The while loop ends on a match, on a held-back target, or when the target runs
                // out. Only the no-match cases add a pair with a null target.
                if (returnValuesForFullLengthOfSubject && !subjectDataHasMatchingTargetData)
                {
                    yield return new TimeAlignedData(subjectSample, null);
                }
            }
        }

        /// <summary>
        /// Aligns the subject with several targets by chaining. The first target goes through the
        /// Sample overload; each later one goes through the private overload that takes the
        /// previous aligned pairs as its subject, so the result nests lazily. An empty targets
        /// sequence returns null rather than an empty sequence.
        /// </summary>
        public static IEnumerable<TimeAlignedData> GetTimeAlignedData(
            IEnumerable<Sample> subject,
            IEnumerable<IEnumerable<Sample>> targets,
            bool returnValuesForFullLengthOfSubject = false)
        {
            IEnumerable<TimeAlignedData> alignedData = null;

            foreach (var target in targets)
            {
                if (alignedData == null)
                {
                    alignedData = GetTimeAlignedData(subject, target, returnValuesForFullLengthOfSubject);
                }
                else
                {
                    alignedData = GetTimeAlignedData(alignedData, target, returnValuesForFullLengthOfSubject);
                }
            }

            return alignedData;
        }

        /// <summary>
        /// Moves a local position by an offset given in the vehicle's frame, rotated by the heading
        /// in degrees. Y is negated and the angle becomes 90 minus the heading before a 2D rotation
        /// is applied. Example: heading 0 with X 1 gives angle 90 and moves 1 m north; heading 0
        /// with Y 1 becomes Y -1 and moves 1 m east. Down is unchanged, and because Point is a
        /// struct the caller's offset is not altered.
        /// </summary>
        public static LocalTangentPlane MoveVehicle(LocalTangentPlane vehiclePosition, Point offsetMeters, double vehicleAngle)
        {
            // An exact zero offset returns the input as is.
            if (offsetMeters.X == 0 && offsetMeters.Y == 0)
            {
                return vehiclePosition;
            }

            offsetMeters.Y = -offsetMeters.Y;

            var vehicleAngleRadians = (-(vehicleAngle - 90)).DegreeToRadian();
            var easting = vehiclePosition.East + ((Math.Cos(vehicleAngleRadians) * offsetMeters.X) - (Math.Sin(vehicleAngleRadians) * offsetMeters.Y));

            return new LocalTangentPlane(
                vehiclePosition.North + ((Math.Sin(vehicleAngleRadians) * offsetMeters.X) + (Math.Cos(vehicleAngleRadians) * offsetMeters.Y)),
                easting,
                vehiclePosition.Down
                );
        }

        /// <summary>
        /// Geodetic version of the same rotation. The rotated offset becomes an NED vector with
        /// zero down, which is converted through ECEF about the vehicle position and back to
        /// geodetic with the EGM96 conversions, so the returned height comes from that conversion.
        /// </summary>
        public static Geodetic MoveVehicle(Geodetic vehiclePosition, Point offsetMeters, double vehicleAngle)
        {
            // There's no need to go through all the calcs if no offsets supplied
            if (offsetMeters.X == 0 && offsetMeters.Y == 0)
            {
                return vehiclePosition;
            }

            offsetMeters.Y = -offsetMeters.Y;

            var vehicleAngleRadians = (-(vehicleAngle - 90)).DegreeToRadian();
            var easting = (Math.Cos(vehicleAngleRadians) * offsetMeters.X) - (Math.Sin(vehicleAngleRadians) * offsetMeters.Y);
            var northing = (Math.Sin(vehicleAngleRadians) * offsetMeters.X) + (Math.Cos(vehicleAngleRadians) * offsetMeters.Y);

            return new LocalTangentPlane(northing, easting, 0)
                .ToEcefEGM96(vehiclePosition)
                .ToGeodeticEGM96();
        }

        /// <summary>
        /// Public wrapper over the private DownSample. Points are numbered 0, 1, 2 by the running
        /// counter and reduced with tolerance 0.001 and a limit one below the requested maximum,
        /// then returned without their indices. A non-empty result starts with the first input
        /// point and ends with the last.
        /// </summary>
        public static List<LocalTangentPlane> DownSample(List<LocalTangentPlane> data, int maximumNumberOfSamplesAllowed)
        {
            // Tolerance to use in lane downsampling
            const double tolerance = 0.001;
            int i = 0;

            return
                (from p in
                    DownSample(data.Select(d => new IndexedLocalTangentPlane(d, i++)).ToList(),
                        (short) (maximumNumberOfSamplesAllowed - 1), tolerance)
                    select p.Point).ToList();
        }

        /// <summary>
        /// True when the candidate lies inside the axis-aligned box spanned by the two points,
        /// edges included, in either order. For example, points E0 N0 and E2 N4 accept E1 N3 but
        /// reject E1 N5.
        /// </summary>
        internal static bool CheckIntersection(LocalTangentPlane point1, LocalTangentPlane point2, LocalTangentPlane intersectionPoint)
        {
            return ((intersectionPoint.East >= point1.East && intersectionPoint.East <= point2.East) ||
                    (intersectionPoint.East <= point1.East && intersectionPoint.East >= point2.East))
                   && ((intersectionPoint.North >= point1.North && intersectionPoint.North <= point2.North) ||
                       (intersectionPoint.North <= point1.North && intersectionPoint.North >= point2.North));
        }

        /// <summary>
        /// For each source point, finds the nearest point on the target by the chosen mode and
        /// keeps the source point with the best result. The target is a single point, a closed
        /// polygon or an open polyline. For a polyline, the bearing modes test every segment, while
        /// the other modes test the segment at the nearest vertex and its two neighbours. A result
        /// flagged as a clamped edge of an extended segment ranks below any unflagged result,
        /// whatever the distance.
        /// </summary>
        internal static void GetInterSectionPoint(
            List<LocalTangentPlane> sourcePoints,
            List<LocalTangentPlane> targetPoints,
            bool targetIsaClosedPolygon,
            LineToPointDistanceCalculationMode calculationMode,
            double vehicleHeading,
            out LocalTangentPlane? intersectionPointOnTarget,
            out LocalTangentPlane? intersectionPointOnSource,
            out double minimumDistance,
            out double angleOnTargetSide,
            out LaneSide side,
            bool extendLineToGetPerpendicularIntersection,
            bool sourcePointsAreFourCornersOfVehicle)
        {
            side = LaneSide.Left;
            intersectionPointOnSource = null;
            intersectionPointOnTarget = null;
            angleOnTargetSide = 0;
            minimumDistance = MaxDistanceValue;
            // Tracks whether the best result so far is flagged; starting true lets the first
            // candidate in. Once an unflagged result is kept, only unflagged results at equal or
            // smaller distance can replace it.
            bool stopAtFirstIntersectionBecauseVehicleInsideLane = true;

            for (var i = 0; i < sourcePoints.Count; i++)
            {
                // With four corners in InTheSameDirectionOfPoint mode, only source indices 0 and 1
                // are examined.
                if (sourcePointsAreFourCornersOfVehicle && sourcePoints.Count == 4 && calculationMode == LineToPointDistanceCalculationMode.InTheSameDirectionOfPoint)
                {
                    if (i > 1)
                    {
                        break;
                    }
                }

                var sourcePoint = sourcePoints[i];

                double distance = double.NaN;
                bool stopAtFirstIntersectionBecauseLineInsideLane = false;
                double angle = double.NaN;
                LocalTangentPlane? nearestPointOnTarget = null;
                LaneSide lineSide = LaneSide.Left;
                // A single target point needs no segment search: the 2D distance is used, the
                // angle stays NaN and the side stays Left.
                if (targetPoints.Count == 1)
                {
                    // No segmentation
                    nearestPointOnTarget = targetPoints[0];
                    distance = nearestPointOnTarget.Value.Distance2DFrom(ref sourcePoint);
                }
                else
                {
                    if (targetIsaClosedPolygon)
                    {
                        distance = CalculateNearestPointsForTargetPolygon(
                            sourcePoint,
                            targetPoints,
                            calculationMode,
                            vehicleHeading,
                            extendLineToGetPerpendicularIntersection,
                            out nearestPointOnTarget,
                            out angle,
                            out lineSide);
                    }

                    else
                    {
                        double distance1 = MaxDistanceValue;
                        double distance2 = MaxDistanceValue;
                        double distance3 = MaxDistanceValue;

                        LocalTangentPlane? nearestPointOnTarget1 = null;
                        LocalTangentPlane? nearestPointOnTarget2 = null;
                        LocalTangentPlane? nearestPointOnTarget3 = null;

                        double angle1;
                        double angle2 = 0;
                        double angle3 = 0;

                        LaneSide sourcePointSide1;
                        LaneSide sourcePointSide2 = LaneSide.Left;
                        LaneSide sourcePointSide3 = LaneSide.Left;

                        bool extendedForPerpendicular1 = true;
                        bool extendedForPerpendicular2 = true;
                        bool extendedForPerpendicular3 = true;

                        // Bearing modes test every segment, and in these modes
                        // GetShortestDistanceBetweenLineAndPoint never sets its extended flag. The
                        // rule therefore reduces to the smallest distance, with the first segment
                        // replacing the NaN start. Segments with no hit return MaxDistanceValue
                        // and lose to any real hit.
                        if (calculationMode == LineToPointDistanceCalculationMode.PerpendicularToPoint ||
                            calculationMode == LineToPointDistanceCalculationMode.InTheSameDirectionOfPoint)
                        {
                            if (targetPoints.Count > 1)
                            {
                                for (int j = 0; j <= targetPoints.Count - 2; j++)
                                {
                                    distance1 = GetShortestDistanceBetweenLineAndPoint(targetPoints[j],
                                        targetPoints[j + 1],
                                        sourcePoint,
                                        vehicleHeading,
                                        calculationMode,
                                        out nearestPointOnTarget1,
                                        out angle1,
                                        out sourcePointSide1,
                                        extendLineToGetPerpendicularIntersection,
                                        out extendedForPerpendicular1,
                                        sourcePoints.Count == 4 ? sourcePoints : null);
                                    if (double.IsNaN(distance) || (!extendedForPerpendicular1 && stopAtFirstIntersectionBecauseLineInsideLane) || (distance1 < distance && extendedForPerpendicular1 == stopAtFirstIntersectionBecauseLineInsideLane))
                                    {
                                        distance = distance1;
                                        nearestPointOnTarget = nearestPointOnTarget1;
                                        angle = angle1;
                                        lineSide = sourcePointSide1;
                                        stopAtFirstIntersectionBecauseLineInsideLane = extendedForPerpendicular1;
                                    }
                                }
                            }

                        }
                        else
                        {
                            // select lane segements
                            int point1Index = -1;
                            int point2Index = -1;
                            // Finds the nearest vertex and the better of its two neighbours. The
                            // segment between them is candidate 1, and the segments one step to
                            // the right and to the left become candidates 2 and 3.
                            CalculateNearestPointsForTargetPolyline(sourcePoint, targetPoints, calculationMode, vehicleHeading,
                                out point1Index, out point2Index);

                            if (point1Index < 0 || point2Index < 0)
                            {
                                // Both indices stay -1 when the target list yields no vertex, for
                                // instance when it is empty.
                                throw new Exception("Unable to determine closest target point.");
                            }

                            // Ordering the pair makes the segment run in list order whichever
                            // neighbour was picked, so side and angle are computed from one
                            // direction.
                            int lowerIndex = Math.Min(point1Index, point2Index);
                            int higherIndex = Math.Max(point1Index, point2Index);

                            bool usesEdgeDistance1 = false;
                            bool usesEdgeDistance2 = false;
                            bool usesEdgeDistance3 = false;

                            double edgeDistance1 = double.NaN;
                            double edgeDistance2 = double.NaN;
                            double edgeDistance3 = double.NaN;

                            LocalTangentPlane? edgePointOnTarget1 = null;
                            LocalTangentPlane? edgePointOnTarget2 = null;
                            LocalTangentPlane? edgePointOnTarget3 = null;

                            double edgeAngle1 = double.NaN;
                            double edgeAngle2 = double.NaN;
                            double edgeAngle3 = double.NaN;

                            LaneSide edgeSide1 = LaneSide.Left;
                            LaneSide edgeSide2 = LaneSide.Left;
                            LaneSide edgeSide3 = LaneSide.Left;

                            distance1 = GetShortestDistanceBetweenLineAndPoint(targetPoints[lowerIndex],
                                targetPoints[higherIndex],
                                sourcePoint,
                                vehicleHeading,
                                calculationMode,
                                out nearestPointOnTarget1,
                                out angle1,
                                out sourcePointSide1,
                                extendLineToGetPerpendicularIntersection,
                                out extendedForPerpendicular1,
                                sourcePoints.Count == 4 ? sourcePoints : null);

                            // When the projection fell outside the segment, the same segment is
                            // measured again without extension, which clamps to the nearer end.
                            // The edge result and the usesEdgeDistance flag are kept for the
                            // choice below.
                            if (extendedForPerpendicular1)
                            {
                                edgeDistance1 = GetShortestDistanceBetweenLineAndPoint(targetPoints[lowerIndex],
                                    targetPoints[higherIndex],
                                    sourcePoint,
                                    vehicleHeading,
                                    calculationMode,
                                    out edgePointOnTarget1,
                                    out edgeAngle1,
                                    out edgeSide1,
                                    false,
                                    out _,
                                    sourcePoints.Count == 4 ? sourcePoints : null);

                                usesEdgeDistance1 = true;
                            }

                            int lastIndex = targetPoints.Count - 1;
                            // The shift helpers change the indices by reference. After the
                            // right-shifted segment is measured, CanShiftLeft restores the pair,
                            // so the left shift starts from the original pair. Example: nearest
                            // pair 4 and 5 with last index 9 becomes 5 and 6, goes back to 4 and
                            // 5, then 3 and 4, then back again.
                            bool canShift2 = CanShiftRight(lastIndex, ref point1Index, ref point2Index);
                            if (canShift2)
                            {
                                lowerIndex = Math.Min(point1Index, point2Index);
                                higherIndex = Math.Max(point1Index, point2Index);

                                distance2 = GetShortestDistanceBetweenLineAndPoint(targetPoints[lowerIndex],
                                    targetPoints[higherIndex],
                                    sourcePoint,
                                    vehicleHeading,
                                    calculationMode,
                                    out nearestPointOnTarget2,
                                    out angle2,
                                    out sourcePointSide2,
                                    extendLineToGetPerpendicularIntersection,
                                    out extendedForPerpendicular2,
                                    sourcePoints.Count == 4 ? sourcePoints : null);

                                if (extendedForPerpendicular2)
                                {
                                    edgeDistance2 = GetShortestDistanceBetweenLineAndPoint(targetPoints[lowerIndex],
                                        targetPoints[higherIndex],
                                        sourcePoint,
                                        vehicleHeading,
                                        calculationMode,
                                        out edgePointOnTarget2,
                                        out edgeAngle2,
                                        out edgeSide2,
                                        false,
                                        out _,
                                        sourcePoints.Count == 4 ? sourcePoints : null);

                                    usesEdgeDistance2 = true;
                                }

                                CanShiftLeft(ref point1Index, ref point2Index);
                            }

                            bool canShift3 = CanShiftLeft(ref point1Index, ref point2Index);
                            if (canShift3)
                            {
                                lowerIndex = Math.Min(point1Index, point2Index);
                                higherIndex = Math.Max(point1Index, point2Index);

                                distance3 = GetShortestDistanceBetweenLineAndPoint(targetPoints[lowerIndex],
                                    targetPoints[higherIndex],
                                    sourcePoint,
                                    vehicleHeading,
                                    calculationMode,
                                    out nearestPointOnTarget3,
                                    out angle3,
                                    out sourcePointSide3,
                                    extendLineToGetPerpendicularIntersection,
                                    out extendedForPerpendicular3,
                                    sourcePoints.Count == 4 ? sourcePoints : null);

                                if (extendedForPerpendicular3)
                                {
                                    edgeDistance3 = GetShortestDistanceBetweenLineAndPoint(targetPoints[lowerIndex],
                                        targetPoints[higherIndex],
                                        sourcePoint,
                                        vehicleHeading,
                                        calculationMode,
                                        out edgePointOnTarget3,
                                        out edgeAngle3,
                                        out edgeSide3,
                                        false,
                                        out _,
                                        sourcePoints.Count == 4 ? sourcePoints : null);

                                    usesEdgeDistance3 = true;
                                }

                                CanShiftRight(lastIndex, ref point1Index, ref point2Index);
                            }

                            // In PerpendicularToLine mode with extension, a failed shift means the
                            // pair touches an end of the polyline. In that case the flags are
                            // cleared and the extended perpendicular distances are kept; otherwise
                            // every extended result is replaced by its clamped edge result.
                            if (calculationMode == LineToPointDistanceCalculationMode.PerpendicularToLine && extendLineToGetPerpendicularIntersection && (!canShift3 || !canShift2))
                            {
                                usesEdgeDistance1 = false;
                                usesEdgeDistance2 = false;
                                usesEdgeDistance3 = false;
                            }
                            else
                            {
                                if (!double.IsNaN(edgeDistance1))
                                {
                                    distance1 = edgeDistance1;
                                    nearestPointOnTarget1 = edgePointOnTarget1;
                                    angle1 = edgeAngle1;
                                    sourcePointSide1 = edgeSide1;
                                }

                                if (!double.IsNaN(edgeDistance2))
                                {
                                    distance2 = edgeDistance2;
                                    nearestPointOnTarget2 = edgePointOnTarget2;
                                    angle2 = edgeAngle2;
                                    sourcePointSide2 = edgeSide2;
                                }

                                if (!double.IsNaN(edgeDistance3))
                                {
                                    distance3 = edgeDistance3;
                                    nearestPointOnTarget3 = edgePointOnTarget3;
                                    angle3 = edgeAngle3;
                                    sourcePointSide3 = edgeSide3;
                                }
                            }

                            // Preference order: a lone unflagged candidate among flagged ones;
                            // then the nearer of two unflagged candidates when the third is
                            // flagged; then the smallest distance. MaxDistanceValue marks an
                            // unmeasured candidate, so it cannot be picked as a lone unflagged
                            // one. Example: 0.8 unflagged with 2 and 3 flagged picks 1; with no
                            // flags and distances 1.0, 1.0, 2.0, the strict comparisons fall
                            // through to candidate 2.
                            int selectedSegment;
                            if (distance1 != MaxDistanceValue && !usesEdgeDistance1 && usesEdgeDistance2 && usesEdgeDistance3)
                            {
                                selectedSegment = 1;
                            }
                            else if (distance2 != MaxDistanceValue && !usesEdgeDistance2 && usesEdgeDistance1 && usesEdgeDistance3)
                            {
                                selectedSegment = 2;
                            }
                            else if (distance3 != MaxDistanceValue && !usesEdgeDistance3 && usesEdgeDistance1 && usesEdgeDistance2)
                            {
                                selectedSegment = 3;
                            }
                            else if (distance1 != MaxDistanceValue && distance2 != MaxDistanceValue && !usesEdgeDistance1 && !usesEdgeDistance2 && usesEdgeDistance3)
                            {
                                selectedSegment = distance1 < distance2 ? 1 : 2;
                            }
                            else if (distance3 != MaxDistanceValue && distance2 != MaxDistanceValue && !usesEdgeDistance3 && !usesEdgeDistance2 && usesEdgeDistance1)
                            {
                                selectedSegment = distance3 < distance2 ? 3 : 2;
                            }
                            else if (distance3 != MaxDistanceValue && distance1 != MaxDistanceValue && !usesEdgeDistance3 && !usesEdgeDistance1 && usesEdgeDistance2)
                            {
                                selectedSegment = distance3 < distance1 ? 3 : 1;
                            }
                            else if (distance1 < distance2 && distance1 < distance3)
                            {
                                selectedSegment = 1;
                            }
                            else if (distance2 < distance3)
                            {
                                selectedSegment = 2;
                            }
                            else
                            {
                                selectedSegment = 3;
                            }

                            switch (selectedSegment)
                            {
                                case 1:
                                    distance = distance1;
                                    nearestPointOnTarget = nearestPointOnTarget1;
                                    angle = angle1;
                                    lineSide = sourcePointSide1;
                                    // The flag travels with the chosen segment and decides its
                                    // rank against other source points below.
                                    stopAtFirstIntersectionBecauseLineInsideLane = usesEdgeDistance1;
                                    break;
                                case 2:
                                    distance = distance2;
                                    nearestPointOnTarget = nearestPointOnTarget2;
                                    angle = angle2;
                                    lineSide = sourcePointSide2;
                                    stopAtFirstIntersectionBecauseLineInsideLane = usesEdgeDistance2;
                                    break;
                                default:
                                    distance = distance3;
                                    nearestPointOnTarget = nearestPointOnTarget3;
                                    angle = angle3;
                                    lineSide = sourcePointSide3;
                                    stopAtFirstIntersectionBecauseLineInsideLane = usesEdgeDistance3;
                                    break;
                            }
                        }
                    }
                }

                // For four corners in the perpendicular modes, indices 1 and 2 drop results with
                // the line on the Left, and indices 0 and 3 drop results with it on the Right.
                // Each index therefore keeps results from one side only.
                if (sourcePointsAreFourCornersOfVehicle && sourcePoints.Count == 4)
                {
                    if (calculationMode == LineToPointDistanceCalculationMode.PerpendicularToLine || calculationMode == LineToPointDistanceCalculationMode.PerpendicularToPoint)
                    {
                        if (lineSide == LaneSide.Left && (i == 1 || i == 2))
                        {
                            continue;
                        }
                        if (lineSide == LaneSide.Right &&
                            (i == 0 || i == 3))
                        {
                            continue;
                        }
                    }
                }

                // Return the least distance
                if (distance <= minimumDistance && stopAtFirstIntersectionBecauseLineInsideLane == stopAtFirstIntersectionBecauseVehicleInsideLane || (!stopAtFirstIntersectionBecauseLineInsideLane && stopAtFirstIntersectionBecauseVehicleInsideLane))
                {
                    // Reached when the candidate is no farther and has the same flag as the best
                    // so far, or is unflagged while the best is flagged. The flag is copied so
                    // later points are judged against it.
                    minimumDistance = distance;
                    intersectionPointOnSource = sourcePoint;
                    intersectionPointOnTarget = nearestPointOnTarget;
                    side = lineSide;
                    angleOnTargetSide = angle;
                    stopAtFirstIntersectionBecauseVehicleInsideLane = stopAtFirstIntersectionBecauseLineInsideLane;
                }
            }
        }

        /// <summary>
        /// Measures the distance from a point to a segment by mode, and reports where on the
        /// segment it lands, the segment's angle and which side of the point the segment lies. With
        /// polygonPoints, a polygon edge crossing the segment gives distance 0. Otherwise the
        /// landing point is the perpendicular foot (clamped unless extension is allowed in
        /// PerpendicularToLine), a ray at heading + 90, or a forward ray along the heading. No
        /// landing point gives MaxDistanceValue and a NaN angle.
        /// </summary>
        internal static double GetShortestDistanceBetweenLineAndPoint(LocalTangentPlane lineStartPoint, LocalTangentPlane lineEndPoint,
            LocalTangentPlane thePoint, double sourcePointHeading, LineToPointDistanceCalculationMode calculationMode,
            out LocalTangentPlane? intersectedPoint, out double targetPointsAngle, out LaneSide targetSideWRToSource,
            bool extendLineToGetPerpendicularIntersection,
            out bool extendedForPerpendicular,
            List<LocalTangentPlane> polygonPoints = null)
        {
            intersectedPoint = null;
            extendedForPerpendicular = false;

            var sourcePointIsInsideLine = false;
            // A crossing between any polygon edge and the segment means the mode calculations are
            // skipped.
            if (polygonPoints != null)
            {
                IsIntersecting(polygonPoints, lineStartPoint, lineEndPoint, out intersectedPoint);
                if (intersectedPoint.HasValue)
                {
                    sourcePointIsInsideLine = true;
                }
            }

            if (!sourcePointIsInsideLine)
            {
                if (calculationMode == LineToPointDistanceCalculationMode.PerpendicularToLine ||
                    calculationMode == LineToPointDistanceCalculationMode.ShortestDistance)
                {
                    var dx = lineEndPoint.East - lineStartPoint.East;
                    var dy = lineEndPoint.North - lineStartPoint.North;
                    var d = (dx * dx) + (dy * dy);

                    // u is the projection of the point onto the segment as a fraction of its
                    // length. Example: a segment from E0 N0 to E10 N0 and a point at E4 N3 give dx
                    // 10, d 100, u 0.4, foot E4 N0 and distance 3, while a point at E12 gives u
                    // 1.2.
                    var u = (((thePoint.East - lineStartPoint.East) * dx) + ((thePoint.North - lineStartPoint.North) * dy)) / d;

                    // ShortestDistance always clamps, and PerpendicularToLine clamps unless
                    // extension is requested, so u 1.2 becomes 1 and the foot moves to the segment
                    // end.
                    if (!extendLineToGetPerpendicularIntersection || calculationMode == LineToPointDistanceCalculationMode.ShortestDistance)
                    {
                        if (u > 1 || u < 0)
                        {
                            // This perpendicular is outside the points queried on the line.
                            // Therefore, select the extreme points.
                            if (u > 1)
                            {
                                u = 1;
                            }
                            else if (u < 0)
                            {
                                u = 0;
                            }
                        }
                    }

                    // Down is set to 0; only East and North matter for the 2D distance.
                    intersectedPoint = new LocalTangentPlane(
                        lineStartPoint.North + ((u * dy)), lineStartPoint.East + ((u * dx)), 0);

                    // After clamping, u is inside 0..1, so this is true only for an unclamped foot
                    // beyond an end.
                    extendedForPerpendicular = u > 1|| u < 0;
                }
                else if (calculationMode == LineToPointDistanceCalculationMode.PerpendicularToPoint)
                {
                    // Turns the heading by 90 degrees so the ray runs across it; landing points on
                    // either side of the point are allowed.
                    double pointHeadingCalc = sourcePointHeading + 90;
                    intersectedPoint = GetPointOnLineFromAPointAtAnAngle(lineStartPoint, lineEndPoint, thePoint,
                        pointHeadingCalc,
                        false);
                }
                else if (calculationMode == LineToPointDistanceCalculationMode.InTheSameDirectionOfPoint)
                {
                    // The last argument rejects a landing point more than 90 degrees away from the
                    // heading, that is, behind the point.
                    intersectedPoint = GetPointOnLineFromAPointAtAnAngle(lineStartPoint, lineEndPoint, thePoint,
                        sourcePointHeading, true);
                }
            }

            // The segment's angle is set even when no landing point exists, and is cleared to NaN
            // below in that case.
            targetPointsAngle = Core.Maths.CalculateAngle(lineStartPoint.East, lineStartPoint.North, lineEndPoint.East,
                lineEndPoint.North);
            // The difference is folded into -180..180 once. Within 90 degrees the segment is taken
            // as running with the heading; otherwise its ends are swapped so left and right are
            // judged along the heading. Example: heading 10 and segment angle 350 give -340,
            // folded to 20, so start to end is used.
            double diffVehAndTargetAngle = sourcePointHeading - targetPointsAngle;

            if (diffVehAndTargetAngle < -180)
            {
                diffVehAndTargetAngle = diffVehAndTargetAngle + 360;
            }
            else if (diffVehAndTargetAngle > 180)
            {
                diffVehAndTargetAngle = diffVehAndTargetAngle - 360;
            }
            LaneSide side;
            if (Math.Abs(diffVehAndTargetAngle) <= 90)
            {
                side = GetSide(lineStartPoint, lineEndPoint, thePoint);
            }
            else
            {
                side = GetSide(lineEndPoint, lineStartPoint, thePoint);
            }

            // GetSide reports the point's side of the line; the line lies on the opposite side of
            // the point, so the value is flipped.
            switch (side)
            {
                case LaneSide.Left:
                    targetSideWRToSource = LaneSide.Right;
                    break;
                default:
                    targetSideWRToSource = LaneSide.Left;
                    break;
            }

            if (!intersectedPoint.HasValue)
            {
                targetPointsAngle = double.NaN;
                return MaxDistanceValue;
            }
            else
            {
                // A crossing gives zero distance regardless of where the crossing lies, and
                // intersectedPoint holds the crossing location.
                if (sourcePointIsInsideLine)
                {
                    return 0.0;
                }

                return intersectedPoint.Value.Distance2DFrom(ref thePoint);
            }
        }

        /// <summary>
        /// Runs GetInterSectionPoint in both directions as closed polygons, in ShortestDistance
        /// mode with heading 0, and keeps the smaller result. The second call swaps the roles and
        /// its output order, so its points still land in the source and target variables. A tie
        /// goes to the second call.
        /// </summary>
        internal static void GetShortestInterSectionPointBetween2Polygons(List<LocalTangentPlane> sourcePoints,
            List<LocalTangentPlane> targetPoints, out LocalTangentPlane? intersectionPointOnTarget,
            out LocalTangentPlane? intersectionPointOnSource, out double minimumDistance)
        {
            double angle;
            LaneSide side;

            LocalTangentPlane? interSectionPointOnTarget1;
            LocalTangentPlane? interSectionPointOnSource1;
            double minDistance1;
            GetInterSectionPoint(sourcePoints, targetPoints, true, LineToPointDistanceCalculationMode.ShortestDistance, 0,
                out interSectionPointOnTarget1, out interSectionPointOnSource1,
                out minDistance1, out angle, out side, false, false);
            LocalTangentPlane? interSectionPointOnTarget2;
            LocalTangentPlane? interSectionPointOnSource2;
            double minDistance2;
            GetInterSectionPoint(targetPoints, sourcePoints, true, LineToPointDistanceCalculationMode.ShortestDistance, 0,
                out interSectionPointOnSource2, out interSectionPointOnTarget2,
                out minDistance2, out angle, out side, false, false);
            if (minDistance1 < minDistance2)
            {
                intersectionPointOnSource = interSectionPointOnSource1;
                intersectionPointOnTarget = interSectionPointOnTarget1;
                minimumDistance = minDistance1;
            }
            else
            {
                intersectionPointOnSource = interSectionPointOnSource2;
                intersectionPointOnTarget = interSectionPointOnTarget2;
                minimumDistance = minDistance2;
            }
        }

        internal static void GetShortestInterSectionPointBetweenPolygonAndPoint(LocalTangentPlane sourcePoint,
            List<LocalTangentPlane> targetPoints, out LocalTangentPlane? intersectionPointOnTarget,
            out double minimumDistance)
        {
            // A point inside the target polygon is at zero distance and is its own nearest point,
            // so the segment search is skipped.
            if (IsPointInPolygon(targetPoints, sourcePoint))
            {
                intersectionPointOnTarget = sourcePoint;
                minimumDistance = 0;
                return;
            }

            double angle;
            LaneSide side;
            LocalTangentPlane? interSectionPointOnSource;
            GetInterSectionPoint(new List<LocalTangentPlane>() {sourcePoint}, targetPoints, true,
                LineToPointDistanceCalculationMode.ShortestDistance, 0, out intersectionPointOnTarget,
                out interSectionPointOnSource, out minimumDistance, out angle, out side, false, false);
        }

        /// <summary>
        /// Uses the sign of the 2D cross product of A→B and A→point, with East as x and North as y.
        /// Example: A at E0 N0, B at E0 N1 and the point at E1 N0 give 1·1 − 0·0 = 1, so Right. A
        /// point on the line gives 0 and counts as Left.
        /// </summary>
        internal static LaneSide GetSide(LocalTangentPlane LinePointA, LocalTangentPlane LinePointB,
            LocalTangentPlane PointToCheck)
        {
            var sign = (LinePointB.North - LinePointA.North) * (PointToCheck.East - LinePointA.East) -
                       (LinePointB.East - LinePointA.East) * (PointToCheck.North - LinePointA.North);

            if (sign > 0)
            {
                return LaneSide.Right;
            }
            return LaneSide.Left;
        }

        #region IsIntersecting

        /// <summary>
        /// Tests two segments for a proper crossing; a zero determinant means parallel or collinear
        /// segments and no result. Otherwise both endpoints of each segment must fall on different
        /// sides of the other, and the crossing comes from the determinant line-intersection
        /// formula. Example: E0 N0 to E2 N2 and E0 N2 to E2 N0 give varA −8 and the point E1 N1.
        /// Because a point exactly on a line counts as Left, a touching endpoint may or may not
        /// register.
        /// </summary>
        public static bool IsIntersecting(LocalTangentPlane Line1PointA, LocalTangentPlane Line1PointB,
            LocalTangentPlane Line2PointA, LocalTangentPlane Line2PointB,
            out LocalTangentPlane? pointOfIntersection)
        {
            double varA = (Line1PointA.East - Line1PointB.East) * (Line2PointA.North - Line2PointB.North) -
                          (Line1PointA.North - Line1PointB.North) * (Line2PointA.East - Line2PointB.East);

            if (varA == 0)
            {
                // line segments are parallel, use Shortest Distance to line calc
                pointOfIntersection = null;
                return false;
            }

            // find which side the line segment points are
            LaneSide line2SideLine1 = GetSide(Line1PointA, Line1PointB, Line2PointA);
            LaneSide line2SideLine1b = GetSide(Line1PointA, Line1PointB, Line2PointB);
            LaneSide line1SideLine2 = GetSide(Line2PointA, Line2PointB, Line1PointA);
            LaneSide line1SideLine2b = GetSide(Line2PointA, Line2PointB, Line1PointB);

            // line segments are strictly bisecting each other

            if (line1SideLine2 != line1SideLine2b && line2SideLine1 != line2SideLine1b)
            {
                double xOfIntersectionB =
                    ((Line1PointA.East * Line1PointB.North) - (Line1PointA.North * Line1PointB.East)) *
                     (Line2PointA.East - Line2PointB.East) -
                     ((Line1PointA.East - Line1PointB.East) * ((Line2PointA.East * Line2PointB.North) -
                                                                (Line2PointA.North * Line2PointB.East)));

                double yOfIntersectionB =
                    ((Line1PointA.East * Line1PointB.North) - (Line1PointA.North * Line1PointB.East)) *
                     (Line2PointA.North - Line2PointB.North) -
                     ((Line1PointA.North - Line1PointB.North) *
                      ((Line2PointA.East * Line2PointB.North) - (Line2PointA.North * Line2PointB.East)));

                pointOfIntersection = new LocalTangentPlane(yOfIntersectionB / varA, xOfIntersectionB / varA, 0);
                return true;
            }

            pointOfIntersection = null;
            return false;
        }

        /// <summary>
        /// Walks the polygon's edges in vertex order, closing from the last vertex back to the
        /// first, and returns the first crossing found rather than the nearest.
        /// </summary>
        internal static bool IsIntersecting(List<LocalTangentPlane> Polygon, LocalTangentPlane LinePointA,
            LocalTangentPlane LinePointB, out LocalTangentPlane? pointOfIntersection)
        {
            for (int i = 0; i < Polygon.Count; i++)
            {
                if (i != Polygon.Count - 1)
                {
                    if (IsIntersecting(Polygon[i], Polygon[i + 1], LinePointA, LinePointB, out pointOfIntersection))
                    {
                        return true;
                    }
                }
                else
                {
                    if (IsIntersecting(Polygon[i], Polygon[0], LinePointA, LinePointB, out pointOfIntersection))
                    {
                        return true;
                    }
                }
            }

            pointOfIntersection = null;
            return false;
        }

        #endregion IsIntersecting

        /// <summary>
        /// Treats the point as inside when its perpendicular projection falls within every edge,
        /// closing edge included, so boundary points count as inside. Example: the square E0 N0, E2
        /// N0, E2 N2, E0 N2 accepts E1 N1 (u 0.5 on each edge) and rejects E3 N1 (u 1.5 on the
        /// bottom edge). An empty polygon has no edges and returns true.
        /// </summary>
        internal static bool IsPointInPolygon(List<LocalTangentPlane> polygon, LocalTangentPlane point)
        {
            for (int i = 0; i < polygon.Count; i++)
            {
                LocalTangentPlane lineP1 = polygon[i];
                LocalTangentPlane lineP2;
                if (i != polygon.Count - 1)
                {
                    lineP2 = polygon[i + 1];
                }
                else
                {
                    lineP2 = polygon[0];
                }


                var dx = lineP2.East - lineP1.East;
                var dy = lineP2.North - lineP1.North;
                var d = (dx * dx) + (dy * dy);

                var u = (((point.East - lineP1.East) * dx) + ((point.North - lineP1.North) * dy)) / d;

                if (u < 0 || u > 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Measures how far the full lane strays from its downsampled version. A LaneDeparture is
        /// built from the kept points about the lane reference, and each full point from index 1 on
        /// is measured with a polygon holding the single point (0, 0) in
        /// ShortestDistancePerpendicularToLane mode. The largest absolute distance is scaled by
        /// InfiniteTTCValue, and a null or empty reduced lane gives 0.
        /// </summary>
        private static double CalculateError(List<IndexedLocalTangentPlane> data, List<IndexedLocalTangentPlane> downSampledData,
            Geodetic? reference)
        {
            double error = 0;

            if (downSampledData != null && downSampledData.Count > 0)
            {
                var localPoints = new List<LocalTangentPlane>();

                foreach (IndexedLocalTangentPlane point in downSampledData)
                {
                    localPoints.Add(point.Point);
                }

                // GetLaneData reaches this only with at least two points, and points exist only
                // after a reference was set, so reference has a value.
                LaneDeparture laneDeparture = new LaneDeparture(reference.Value,
                    new System.Collections.ObjectModel.ReadOnlyCollection<LocalTangentPlane>(localPoints),
                    LaneType.Lane, 1, 5);

                ILaneDepartureResult laneDepartureData = new LaneDepartureResult();
                var polygon = new List<Point>()
                {
                    new Point(0,0)
                };
                // Index 0 is not measured; as the first point, RunDownSample keeps it in every
                // pass.
                for (var i = 1; i < data.Count; i++)
                {
                    laneDepartureData = laneDeparture.GetData(data[i].Point, polygon, 0, 0, 0, 0,
                        LaneSeperationCalculationMode.ShortestDistancePerpendicularToLane);

                    if (Math.Abs(laneDepartureData.Distance) > error)
                    {
                        error = Math.Abs(laneDepartureData.Distance);
                    }
                }
            }

            error *= InfiniteTTCValue;

            return error;
        }

        /// <summary>
        /// Finds the nearest point on a closed polygon. A source point inside gives 0 and itself;
        /// otherwise every edge, including the closing one, is measured. An unextended result ranks
        /// above any extended one whatever the distance, and among results with the same flag the
        /// smaller distance wins.
        /// </summary>
        private static double CalculateNearestPointsForTargetPolygon(
            LocalTangentPlane sourcePoint,
            List<LocalTangentPlane> targetPoints,
            LineToPointDistanceCalculationMode mode,
            double sourcePointHeading,
            bool extendLineToGetPerpendicularIntersection,
            out LocalTangentPlane? intersectionPoint,
            out double targetPointsAngle,
            out LaneSide sideOfSourceWRToTarget)
        {
            intersectionPoint = null;
            targetPointsAngle = 0;
            sideOfSourceWRToTarget = LaneSide.Left;
            
            if (IsPointInPolygon(targetPoints, sourcePoint))
            {
                intersectionPoint = sourcePoint;
                return 0;
            }

            double minimumDistance = double.MaxValue;
            bool allIntersectionIsOutside = true;

            for (int i = 0; i < targetPoints.Count; i++)
            {
                LocalTangentPlane targetPoint1 = targetPoints[i];
                LocalTangentPlane targetPoint2 = i < targetPoints.Count - 1 ? targetPoints[i + 1] : targetPoints[0];

                var distance = GetShortestDistanceBetweenLineAndPoint(targetPoint1, targetPoint2, sourcePoint, sourcePointHeading, mode, out var intersectPoint,
                    out var targetPointsAngleCalc,
                    out var sideWRToSource, extendLineToGetPerpendicularIntersection, out var extendedForPerpendicular);
                // Accepted when nearer with the same extended flag as the best, or when unextended
                // while the best is extended. allIntersectionIsOutside then records the new best's
                // flag.
                if (distance < minimumDistance && extendedForPerpendicular == allIntersectionIsOutside || (!extendedForPerpendicular && allIntersectionIsOutside))
                {
                    minimumDistance = distance;
                    intersectionPoint = intersectPoint;
                    targetPointsAngle = targetPointsAngleCalc;
                    sideOfSourceWRToTarget = sideWRToSource;
                    allIntersectionIsOutside = extendedForPerpendicular;
                }
            }

            return minimumDistance;
        }

        /// <summary>
        /// Chooses a vertex pair for the polyline segment search. Distance modes take the nearest
        /// vertex, then the nearer neighbour, with ties going right. Bearing modes take the vertex
        /// whose bearing from the source deviates least from the heading, then the neighbour with
        /// less deviation. Example: distances 5, 3, 4 give vertex 1 and neighbour 2. A missing
        /// neighbour at either end counts as infinitely far, so the other side is taken.
        /// </summary>
        private static void CalculateNearestPointsForTargetPolyline(LocalTangentPlane sourcePoint,
            List<LocalTangentPlane> targetPoints, LineToPointDistanceCalculationMode calculationMode, double sourceHeadingInDegree, out int point1Index, out int point2Index)
        {
            if (calculationMode == LineToPointDistanceCalculationMode.PerpendicularToLine ||
                calculationMode == LineToPointDistanceCalculationMode.ShortestDistance)
            {
                double shortestDistance = double.MaxValue;
                point1Index = -1;
                point2Index = -1;
                int i = 0;
                foreach (var targetPoint in targetPoints)
                {
                    LocalTangentPlane pt1 = targetPoint;
                    var distance = sourcePoint.Distance2DFrom(ref pt1);

                    // Using <= lets a later vertex at the same distance win.
                    if (distance <= shortestDistance)
                    {
                        shortestDistance = distance;
                        point1Index = i;
                    }
                    i += 1;
                }

                if (point1Index != -1)
                {
                    LocalTangentPlane neighbourPoint;

                    double leftProbableDistance;
                    if (point1Index <= 0)
                    {
                        leftProbableDistance = double.MaxValue;
                    }
                    else
                    {
                        neighbourPoint = targetPoints[point1Index - 1];
                        leftProbableDistance = sourcePoint.Distance2DFrom(ref neighbourPoint);
                    }

                    double rightProbableDistance;
                    if (point1Index >= targetPoints.Count - 1)
                    {
                        rightProbableDistance = double.MaxValue;
                    }
                    else
                    {
                        neighbourPoint = targetPoints[point1Index + 1];
                        rightProbableDistance = sourcePoint.Distance2DFrom(ref neighbourPoint);
                    }

                    point2Index = leftProbableDistance < rightProbableDistance ? point1Index - 1 : point1Index + 1;
                }
            }
            else
            {
                if (calculationMode == LineToPointDistanceCalculationMode.PerpendicularToPoint)
                {
                    // Bearings are measured from the heading turned back by 90 degrees.
                    sourceHeadingInDegree = sourceHeadingInDegree - 90.0;
                }

                double minHeadingChange = double.MaxValue;
                point1Index = -1;
                point2Index = -1;
                int i = 0;
                foreach (var targetPoint in targetPoints)
                {
                    var targetPointBearing = Core.Maths.CalculateAngle(sourcePoint.East, sourcePoint.North,
                                                     targetPoint.East, targetPoint.North) - sourceHeadingInDegree;
                    // Each deviation is folded once into -180..180 and made absolute, so 350
                    // degrees counts as 10.
                    if (targetPointBearing < -180)
                    {
                        targetPointBearing = targetPointBearing + 360;
                    }
                    else if (targetPointBearing > 180)
                    {
                        targetPointBearing = targetPointBearing - 360;
                    }

                    targetPointBearing = Math.Abs(targetPointBearing);


                    if (targetPointBearing < minHeadingChange)
                    {
                        minHeadingChange = targetPointBearing;
                        point1Index = i;
                    }
                    i += 1;
                }

                if (point1Index != -1)
                {
                    // A missing neighbour gets double.MaxValue, which stays huge after subtracting
                    // the heading and folding, so the existing neighbour always wins.
                    var leftBearingAngle = point1Index > 0 ? Core.Maths.CalculateAngle(sourcePoint.East, sourcePoint.North,
                                            targetPoints[point1Index - 1].East, targetPoints[point1Index - 1].North) : double.MaxValue;
                    var rightBearingAngle = point1Index < targetPoints.Count - 1 ? Core.Maths.CalculateAngle(sourcePoint.East, sourcePoint.North,
                                            targetPoints[point1Index + 1].East, targetPoints[point1Index + 1].North) : double.MaxValue;

                    var leftTargetPointBearing = leftBearingAngle - sourceHeadingInDegree;
                    var rightTargetPointBearing = rightBearingAngle - sourceHeadingInDegree;

                    if (leftTargetPointBearing < -180)
                    {
                        leftTargetPointBearing = leftTargetPointBearing + 360;
                    }
                    else if (leftTargetPointBearing > 180)
                    {
                        leftTargetPointBearing = leftTargetPointBearing - 360;
                    }
                    leftTargetPointBearing = Math.Abs(leftTargetPointBearing);

                    if (rightTargetPointBearing < -180)
                    {
                        rightTargetPointBearing = rightTargetPointBearing + 360;
                    }
                    else if (rightTargetPointBearing > 180)
                    {
                        rightTargetPointBearing = rightTargetPointBearing - 360;
                    }
                    rightTargetPointBearing = Math.Abs(rightTargetPointBearing);

                    point2Index = leftTargetPointBearing < rightTargetPointBearing ? point1Index - 1 : point1Index + 1;
                }
            }
        }

        /// <summary>
        /// Moves the pair one vertex down when neither index is 0; on failure the indices are left
        /// unchanged.
        /// </summary>
        private static bool CanShiftLeft(ref int point1Index, ref int point2Index)
        {
            if (point1Index <= 0 || point2Index <= 0)
            {
                return false;
            }
            point1Index -= 1;
            point2Index -= 1;
            return true;
        }

        /// <summary>
        /// Moves the pair one vertex up when neither index is the last; on failure the indices are
        /// left unchanged.
        /// </summary>
        private static bool CanShiftRight(int lastIndex, ref int point1Index, ref int point2Index)
        {
            if (point1Index >= lastIndex || point2Index >= lastIndex)
            {
                return false;
            }
            point1Index += 1;
            point2Index += 1;
            return true;
        }

        /// <summary>
        /// Repeats RunDownSample, which doubles the tolerance until the result fits. After each
        /// pass the tolerance moves halfway between the value that fitted and the starting value of
        /// that pass, until two consecutive passes return the same count. Example: from 0.001, a
        /// pass needing 0.004 sets previousTolerance to 0.001 and the next try to 0.0025. Input
        /// that already fits is returned as a full copy after one pass.
        /// </summary>
        private static List<IndexedLocalTangentPlane> DownSample(List<IndexedLocalTangentPlane> data, short maximumSamplesAllowed, double tolerance)
        {
            // Continue to smooth the data using 'fuzzier' tolerance settings until we have a representative amount of points
            List<IndexedLocalTangentPlane> result = null;
            double originalTolerance;
            double previousTolerance = 0;
            var previousPointCount = data.Count;

            do
            {
                // Store the tolerance and use the previous point count (so that it's consistent through iteration)
                originalTolerance = tolerance;
                if (result != null)
                {
                    previousPointCount = result.Count;
                }

                // Run smoother and get new tolerance
                result = RunDownSample(data, maximumSamplesAllowed, ref tolerance);

                // previousTolerance only moves when this pass had to raise the tolerance, so it
                // keeps the last starting value that was too small.
                if (Core.Maths.Compare(tolerance, originalTolerance) != ValueIs.Equal)
                {
                    previousTolerance = originalTolerance;
                }

                // Set tolerance up for the next round (if needed)
                tolerance = ((tolerance - previousTolerance) / 2) + previousTolerance;
            }
            while (result.Count != previousPointCount); // Repeat if we didn't get back enough samples

            // Add the last point to the result set (so start to finish is preserved)
            if (result[result.Count - 1] != data[data.Count - 1])
            {
                // This can take the count one past maximumSamplesAllowed, which is why callers
                // pass one less than their limit.
                result.Add(data[data.Count - 1]);
            }

            return result;
        }

        /// <summary>
        /// Finds where a line from the point at the given heading meets the segment. The heading
        /// becomes a math angle of 90 minus the heading, and the crossing with the segment's
        /// infinite line is solved. The result is dropped if it lies outside the segment or, when
        /// asked, more than 90 degrees off the heading; parallel lines give null.
        /// </summary>
        private static LocalTangentPlane? GetPointOnLineFromAPointAtAnAngle(LocalTangentPlane lineStartPoint,
            LocalTangentPlane lineEndPoint, LocalTangentPlane thePoint, double headingOfPoint, bool returnPointOnlyIfPointIsOnSameDirectionOfHeading = false)
        {
            double angleOfPointInDegree = 90 - headingOfPoint;
            var x = double.NaN;
            var y = double.NaN;

            // Headings of 0 or 180 give a north-south line with no finite tangent, so x is fixed
            // at the point's East and y is read off the segment's line. A segment that is itself
            // north-south leaves y NaN and gives null.
            if ((Math.Abs(angleOfPointInDegree) % 360 == 90) || (Math.Abs(angleOfPointInDegree) % 360 == 270))
            {
                x = thePoint.East;

                if (lineEndPoint.East != lineStartPoint.East)
                {
                    y = lineStartPoint.North +
                        ((x - lineStartPoint.East) / (lineEndPoint.East - lineStartPoint.East)) *
                        (lineEndPoint.North - lineStartPoint.North);
                }
            }
            else
            {
                // Intersects y = tan·(x − px) + py with the segment's line; a zero denominator
                // means the lines are parallel and gives null.
                double tanTheeta = Math.Tan((angleOfPointInDegree * Math.PI) / 180d);

                double sourceNumerator = (lineStartPoint.East * (thePoint.North - lineEndPoint.North)) +
                                         (lineEndPoint.East * (lineStartPoint.North - thePoint.North)) +
                                         (tanTheeta * thePoint.East * (lineEndPoint.East - lineStartPoint.East));

                double sourceDenominator = (tanTheeta * (lineEndPoint.East - lineStartPoint.East)) -
                                           lineEndPoint.North + lineStartPoint.North;
                if (sourceDenominator != 0)
                {
                    x = sourceNumerator / sourceDenominator;
                    y = (tanTheeta * (x - thePoint.East)) + thePoint.North;
                }
            }

            LocalTangentPlane? coordinate = ((double.IsNaN(x) || double.IsNaN(y)) ? (LocalTangentPlane?) null : new LocalTangentPlane(y, x, 0));

            if (coordinate.HasValue)
            {
                var dx = lineEndPoint.East - lineStartPoint.East;
                var dy = lineEndPoint.North - lineStartPoint.North;
                var d = (dx * dx) + (dy * dy);
                // Same projection fraction as in GetShortestDistanceBetweenLineAndPoint. Only 0..1
                // keeps the point, so no extension is applied here.
                double u = (((coordinate.Value.East - lineStartPoint.East) * dx) + ((coordinate.Value.North - lineStartPoint.North) * dy)) / d;
                if (u > 1 || u < 0)
                {
                    // The intersection is outside the segment
                    coordinate = null;
                }
            }

            // Uses the same fold to -180..180 as elsewhere; a crossing more than 90 degrees from
            // the heading is behind the point.
            if (coordinate.HasValue & returnPointOnlyIfPointIsOnSameDirectionOfHeading)
            {
                var angleBetweenPointAndIntersection = Core.Maths.CalculateAngle(thePoint.East, thePoint.North,
                                         coordinate.Value.East, coordinate.Value.North) -
                                     headingOfPoint;
                if (angleBetweenPointAndIntersection < -180)
                {
                    angleBetweenPointAndIntersection = angleBetweenPointAndIntersection + 360;
                }
                else if (angleBetweenPointAndIntersection > 180)
                {
                    angleBetweenPointAndIntersection = angleBetweenPointAndIntersection - 360;
                }

                if (Math.Abs(angleBetweenPointAndIntersection) > 90)
                {
                    coordinate = null;
                }
            }

            return coordinate;
        }

        /// <summary>
        /// Adds one more target to pairs already aligned. It reads the time from each pair's
        /// Subject sample and builds a new TimeAlignedData from the existing pair and the matching
        /// target sample. Unlike the Sample overload it keeps no skip flag: after a GreaterThan
        /// result, the next subject sample starts with MoveNext, so that target sample is not
        /// compared again.
        /// </summary>
        private static IEnumerable<TimeAlignedData> GetTimeAlignedData(IEnumerable<TimeAlignedData> subject, IEnumerable<Sample> target, bool returnValuesForFullLengthOfSubject = false)
        {
            var targetEnumnerator = target.GetEnumerator();

            foreach (var subjectSample in subject)
            {
                var subjectAbsolute =
                    subjectSample.Subject.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Time)
                        .FirstOrDefault();

                if (subjectAbsolute == null)
                {
                    yield break;
                }

                bool subjectDataHasMatchingTargetData = false;

                while (targetEnumnerator.MoveNext())
                {
                    var targetSample = targetEnumnerator.Current;

                    var targetAbsolute =
                        targetSample.StandardChannels.Channels.Where(c => c.StandardChannel == VBoxChannel.Time)
                            .FirstOrDefault();

                    if (targetAbsolute == null)
                    {
                        yield break;
                    }

                    if (Core.Maths.Compare(subjectAbsolute.Value, targetAbsolute.Value) == ValueIs.GreaterThan)
                    {
                        break;
                    }

                    if (Core.Maths.Compare(subjectAbsolute.Value, targetAbsolute.Value) == ValueIs.Equal)
                    {
                        subjectDataHasMatchingTargetData = true;

                        yield return new TimeAlignedData(subjectSample, targetSample);

                        break;
                    }
                }

                if (returnValuesForFullLengthOfSubject && !subjectDataHasMatchingTargetData)
                {
                    yield return new TimeAlignedData(subjectSample, null);
                }
            }
        }

        /// <summary>
        /// Input that fits is copied. Otherwise, repeated passes walk forward from an anchor and
        /// test in-between points against the line from the anchor to data[i]. When one is farther
        /// than the tolerance, data[i−1] is kept and becomes the anchor. A pass that keeps too many
        /// doubles the tolerance and starts over, and the final tolerance reaches the caller
        /// through ref. The first point is always kept; the last is kept only when fewer than two
        /// were kept.
        /// </summary>
        private static List<IndexedLocalTangentPlane> RunDownSample(List<IndexedLocalTangentPlane> data, int maximumSamplesAllowed, ref double tolerance)
        {
            // This is suppose to apply the Ramer-Douglas-Peuker algorithm for downsampling point data to a representative set,
            // clearly it has been implemented slightly differently here
            List<IndexedLocalTangentPlane> result = null;
            double dBiggest;
            int count = data.Count;
            if (count <= maximumSamplesAllowed)
            {
                result = new List<IndexedLocalTangentPlane>();

                foreach (var point in data)
                {
                    result.Add(point);
                }
            }
            else
            {
                // Only every tenth intermediate point is tested, counting back from i − 1: with
                // anchor 0 and i = 25, points 24, 14 and 4 are checked.
                const int skip = 10;

                double lengthTwoPointLine;

                while (count > maximumSamplesAllowed)
                {
                    int startPoint = 0;

                    var smallestPointDistanceToLine = 0.0;

                    const int startAt = 2;

                    var filteredResult = new List<IndexedLocalTangentPlane>();

                    var from = data[startPoint];

                    filteredResult.Add(from);

                    for (int i = startAt; i < data.Count; i++)
                    {
                        var to = data[i];

                        var diffToX = to.Point.East - from.Point.East;
                        var diffToY = to.Point.North - from.Point.North;

                        for (int j = i - 1; j > startPoint; j -= skip)
                        {
                            var points = data[j];

                            var diffPointsX = points.Point.East - from.Point.East;
                            var diffPointsY = points.Point.North - from.Point.North;

                            // The perpendicular distance of the tested point from the
                            // anchor-to-data[i] line is the cross product's magnitude divided by
                            // the line length. Example: anchor E0 N0, end E10 N0 and point E5
                            // N0.002 give cross 0.02, length 10 and distance 0.002, above the
                            // 0.001 start tolerance.
                            var cross = (diffToX * diffPointsY) - (diffToY * diffPointsX);
                            var absCross = Math.Sqrt(cross * cross);

                            lengthTwoPointLine = Math.Sqrt((diffToX * diffToX) + (diffToY * diffToY));

                            dBiggest = absCross / lengthTwoPointLine;

                            if (dBiggest > tolerance)
                            {
                                filteredResult.Add(data[i - 1]);

                                startPoint = i - 1;
                                from = data[startPoint];
                            }
                            else if (dBiggest > smallestPointDistanceToLine)
                            {
                                smallestPointDistanceToLine = dBiggest;
                            }
                        }
                    }

                    count = filteredResult.Count;

                    if (count > maximumSamplesAllowed)
                    {
                        // The pass reruns on the full data with the doubled tolerance, since the
                        // kept list is rebuilt from scratch each time.
                        tolerance = tolerance * 2;
                    }
                    else
                    {
                        if (filteredResult.Count < 2)
                        {
                            // Guarantees a two-point line by adding the last input point when only
                            // the first was kept.
                            filteredResult.Add(data[data.Count - 1]);
                        }

                        result = new List<IndexedLocalTangentPlane>(filteredResult);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Smooths each coordinate separately with WindowSmooth at the given level, then rebuilds
        /// points with their original indices so the index mapping in GetLaneData still holds.
        /// xData holds North and yData holds East, matching the LocalTangentPlane constructor order
        /// used when rebuilding.
        /// </summary>
        private static List<IndexedLocalTangentPlane> Smooth(List<IndexedLocalTangentPlane> data, int smoothLevel)
        {
            var xData = new List<double>();
            var yData = new List<double>();
            var zData = new List<double>();

            foreach (var item in data)
            {
                xData.Add(item.Point.North);
                yData.Add(item.Point.East);
                zData.Add(item.Point.Down);
            }

            xData = Core.Maths.WindowSmooth(xData, smoothLevel);
            yData = Core.Maths.WindowSmooth(yData, smoothLevel);
            zData = Core.Maths.WindowSmooth(zData, smoothLevel);

            var smoothData = new List<IndexedLocalTangentPlane>();

            for (var i = 0; i < data.Count; i++)
            {
                smoothData.Add(new IndexedLocalTangentPlane(new LocalTangentPlane(xData[i], yData[i], zData[i]), data[i].Index));
            }

            return smoothData;
        }
    }
}
