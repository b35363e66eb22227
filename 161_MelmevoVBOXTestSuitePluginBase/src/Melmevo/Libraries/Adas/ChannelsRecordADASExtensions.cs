/*
 * Derives ADAS measurement channels from a GNSS record and writes them onto it with
 * AddOrModifyChannelValue under the given context id. DepartsLane places the vehicle in each
 * lane's local frame and asks the lane departure objects for a result at every vehicle corner.
 * From those results it writes side, nearest-side, entrance-point, closest and angle channels.
 * GetLocationGeodetic supplies the position both methods use, and DistanceTo measures from a
 * corner to an entrance point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas.Extensions;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Point = System.Windows.Point;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;

namespace Melmevo.Libraries.Adas;

public static class ChannelsRecordADASExtensions
{
    /// <summary>
    /// Returns null when latitude or longitude is missing; a missing height becomes 0.
    /// </summary>
    public static Geodetic? GetLocationGeodetic(this ChannelsRecord record)
    {
        var lat = record.GetChannelValue(VBoxChannel.Latitude);
        var lon = record.GetChannelValue(VBoxChannel.Longitude);
        var alt = record.GetChannelValue(VBoxChannel.Height);
        // The angle channels are treated as minutes: dividing by 60 after scaling to radians
        // turns, for example, 3000 into 50 degrees.
        return lat == null || lon == null ? null : new Geodetic(lat.Value * AngleConstants.DegreeToRadians / 60.0, lon.Value * AngleConstants.DegreeToRadians / 60, alt ?? 0);
    }

    /// <summary>
    /// Horizontal distance from an entrance point to the vehicle position shifted by offset at the
    /// record's heading, which is 0 when missing. It calls Value on the location, so the record
    /// must have latitude and longitude; DepartsLane checks this before calling.
    /// </summary>
    public static double DistanceTo(this SimpleEntrancePoint entrancePoint, GNSSGroupChannelsRecord record, Point offset, SessionBase session )
    {
        var refPoint = entrancePoint.Point.ToEcefEGM96(entrancePoint.Reference.Value);
        var geodetic = record.GetLocationGeodetic().Value;
        var position = offset;
        var pos = HelperFunctions.MoveVehicle(geodetic, position, record.GetBestHeadingValue(session).GetValueOrDefault());
        var ned = refPoint.ToNed(pos);
        LocalTangentPlane origin = new LocalTangentPlane(0, 0, 0);
        return ned.Distance2DFrom(origin);
    }

    /// <summary>
    /// Returns null when lanes is null, when every departure list is null or empty, or when no lane
    /// has a definition or there are no corners. Otherwise it returns (lane id, sign) pairs, which
    /// stay empty unless MeasureToAllSides and SetNegativeSide are both set; a lane can appear once
    /// per corner.
    /// </summary>
    public static List<(string, int)> DepartsLane(this GNSSGroupChannelsRecord record, SessionBase session, string contextid, List<List<LaneDeparture>> laneDepartures, List<Lane> lanes, IList<Point> corners, IList<SimpleEntrancePoint> entrancePoints, LaneDepartureOptions options)
    {
        if (lanes == null)
        {
            return null;
        }

        lanes = lanes.Where(l => l.Definition != null).ToList();

        if (laneDepartures.TrueForAll(d => d == null || !d.Any()) || (!lanes.Any() || corners == null || !corners.Any()))
        {
            return null;
        }

        // Missing speed or heading become 0 instead of stopping the calculation.
        var speedKph = (SpeedKilometresPerHour)record.GetChannelValue(VBoxChannel.Speed).GetValueOrDefault();
        var heading = record.GetBestHeadingValue(session).GetValueOrDefault();
        // Carried across all corners, so the closest channel ends as the smallest distance over
        // every corner, never above MaximumRange.
        double minimumDistance = options.MaximumRange;

        // One local-frame position per lane; the vehicle position is the same for every lane, so
        // either all entries are null or none are.
        var refpoints = lanes.Select(l =>
        {
            var geodetic = record.GetLocationGeodetic();

            if (geodetic == null)
            {
                return null;
            }

            var ecef = geodetic.Value.ToEcefEGM96();
            return ecef.ToNed(l.Reference.Value, l.ReferenceEcef.GetValueOrDefault()) as LocalTangentPlane?;
        }).ToList();

        List<(string, int)> lanesCrossed = new();
        foreach (var (c, i) in corners.Select((c, i) => (c, i)))
        {
            // One result slot per lane, in lane order; ub is the last valid index.
            var results = lanes.Where(l => l.Definition != null).Select(l => (ILaneDepartureResult)null).ToList();
            var ub = results.ToArray().GetUpperBound(0);
            foreach (var (r, j) in refpoints.Where(v => v != null).Select((v, i) => (v, i)))
            {
                // Departure list j, item i: here i is the corner index, since the inner lambda's i
                // only numbers the refpoints.
                var d = laneDepartures[j];

                if (j > ub)
                {
                    continue;
                }

                if (d == null || !d.Any())
                {
                    continue;
                }

                results[j] = d[i].GetData(
                    r.GetValueOrDefault(),
                    new List<Point>
                    {
                        c
                    },
                    (double)speedKph,
                    heading,
                    options.CalculationMode);
            }

            if (options.MeasureToAllSides)
            {
                // The index is taken before null results are skipped, so it matches the lane.
                foreach (var (result, index) in results.Select((l, i) => (l, i)).Where(r => r.l != null))
                {
                    var distance = result.Distance;
                    // When SetNegativeSide is set, a result on that side is stored negative and
                    // recorded with sign -1; other sides get +1.
                    if (options.SetNegativeSide != null)
                    {
                        int m = result.Side == options.SetNegativeSide ? -1 : 1;
                        distance = m * result.Distance;
                        lanesCrossed.Add((lanes[index].Id, m));
                    }

                    record.AddOrModifyChannelValue(
                        session,
                        new MelmevoChannel(
                            String.Format(options.VehicleToAllSideChannelNameFormat, (i + 1).ToString(), lanes[index].Id),
                            distance
                        ),
                        contextid);
                }
            }

            // If any lane gave a result, the smallest result replaces MaximumRange even when it is
            // larger; for example, range 10 and results 12 and 15 give 12.
            double lowestDistance = options.MaximumRange;
            if (results.Any(r => r != null))
            {
                lowestDistance = results.Where(r => r != null).Min(d => d.Distance);
                if (options.MeasureToNearestSide)
                {
                    record.AddOrModifyChannelValue(
                        session,
                        new MelmevoChannel(
                            String.Format(options.VehicleToNearestSideChannelNameFormat, (i + 1).ToString()),
                            lowestDistance
                        ),
                        contextid);
                }
            }

            // Entrance points can only lower the value, and they reuse the all-side name format
            // with the entrance point id in place of a lane id.
            if (entrancePoints != null && entrancePoints.Any() && record.GetLocationGeodetic() != null)
            {
                foreach (var entrancePoint in entrancePoints.Where(e => !e.Empty))
                {
                    var d = entrancePoint.DistanceTo(record, c, session);
                    lowestDistance = Math.Min(lowestDistance, d);
                    if (options.MeasureToEntrancePoints)
                    {
                        record.AddOrModifyChannelValue(
                            session,
                            new MelmevoChannel(
                                String.Format(options.VehicleToAllSideChannelNameFormat, (i + 1).ToString(), entrancePoint.Id),
                                d
                            ),
                            contextid);
                    }
                }
            }

            // Example: MaximumRange 10, lowest 3.2 at corner 1 and 1.5 at corner 2, so the closest
            // channel is written as 3.2 and then again as 1.5.
            minimumDistance = Math.Min(lowestDistance, minimumDistance);
            if (options.MeasureMinimumDistance)
            {
                record.AddOrModifyChannelValue(session,
                    new MelmevoChannel(
                        options.ClosestChannelName,
                        minimumDistance),
                    contextid);
            }

            // Angles are taken only from the first corner's results, one channel per lane that has
            // a result.
            if (options.MeasureAngleWithAllLanes && i == 0)
            {
                for (var l = 0; l < lanes.Count; l++)
                {
                    if (results[l] == null)
                    {
                        continue;
                    }

                    var angle = results[l].Angle;
                    record.AddOrModifyChannelValue(
                        session,
                        new MelmevoChannel(
                            String.Format(options.AngleBetweenVehicleAndLaneChannelNameFormat, lanes[l].Id),
                            angle
                        ),
                        contextid);
                }
            }
        }
        return lanesCrossed;
    }
}
