using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Geodetics;

namespace Melmevo.LapTiming
{
    /// <summary>
    /// Provides lap timing functionality.
    /// </summary>
    public class LapTiming
    {
        /// <summary>
        /// Per-thread cache of the most recent EGM96 sample pair and its ECEF conversions, so that
        /// each thread processing a stream reuses its own last conversion.
        /// </summary>
        [ThreadStatic]
        private static Geodetics.Ecef lastVehiclePrevPointEcefCache;

        [ThreadStatic]
        private static Geodetics.Geodetic? lastVehiclePrevPointCache;

        [ThreadStatic]
        private static Geodetics.Ecef lastVehicleNextPointEcefCache;

        [ThreadStatic]
        private static Geodetics.Geodetic? lastVehicleNextPointCache;

        /// <summary>
        /// Per-thread cache for the WGS84 path, kept apart from the EGM96 fields because the
        /// DataSource and Geodetics types differ.
        /// </summary>
        [ThreadStatic]
        private static DataSource.Ecef lastVehiclePrevPointEcefCacheOld;

        [ThreadStatic]
        private static DataSource.Geodetic lastVehiclePrevPointCacheOld;

        [ThreadStatic]
        private static DataSource.Ecef lastVehicleNextPointEcefCacheOld;

        [ThreadStatic]
        private static DataSource.Geodetic lastVehicleNextPointCacheOld;

        /// <summary>
        /// Initialises a new instance of the <see cref="LapTiming"/> class.
        /// </summary>
        public LapTiming()
        {
        }

        /// <summary>
        /// Gets or sets the virtual gates.
        /// </summary>
        /// <value>
        /// The virtual gates.
        /// </value>
        private VirtualGate[] Gates { get; set; }

        /// <summary>
        /// Calculates the virtual gate information.
        /// </summary>
        /// <returns><c>true</c> if virtual gate information is generated; otherwise <c>false</c>.</returns>
        public static bool CalculateVirtualGateInformation()
        {
            // Gate geometry is built relative to the base point, so nothing is built until that
            // point exists, and any previous VirtualGates.Info is left as it was.
            bool calculated = BasePoint.Calculated;
            if (calculated)
            {
                // Rebuilds the gates from a snapshot of the global splits, so later edits to that
                // collection do not change the array built here.
                VirtualGates.Info = CalculateVirtualGateInformation(Global.Instance.Splits?.ToList());
            }

            return calculated;
        }

        /// <summary>
        /// Calculates the virtual gate information.
        /// </summary>
        /// <param name="splits">The splits to be calculated.</param>
        /// <returns>The virtual gate information.</returns>
        private static VirtualGate[] CalculateVirtualGateInformation(List<SplitPoint> splits)
        {
            // With null splits this returns null, which the caller reads as "no gates" and then
            // reports no crossings.
            VirtualGate[] GatesLocal = null;
            if (splits != null)
            {
                GatesLocal = new VirtualGate[splits.Count];
                // Gates keep the same index order as the splits, and the crossing loop depends on
                // gates[i] matching splits[i].
                for (int g = 0; g < splits.Count; g++)
                {
                    SplitPoint splitPoint = splits[g];
                    VirtualGate vg = new VirtualGate(splitPoint.Type, splitPoint.Name, splitPoint.LongitudeMinutes, splitPoint.LatitudeMinutes, splitPoint.LongitudeMinutesMinus10, splitPoint.LatitudeMinutesMinus10);
                    GatesLocal[g] = vg;
                    // Fills vg in place from the base point, so vg must already be stored in the
                    // array before the call.
                    BasePoint.CalculateVirtualGateInformation(splitPoint, vg);
                }
            }

            return GatesLocal;
        }

        /// <summary>
        /// Calculates the virtual gate crossing information for a given data point.
        /// </summary>
        /// <param name="timeNow">The time now in seconds.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="dataToInterpolate">Array of data to interpolate for a gate crossing.</param>
        /// <returns>The split results for this data sample.</returns>
        public static SplitResult[] VirtualGate(TimeSeconds timeNow, DataNowAndThen latitude, DataNowAndThen longitude, params DataNowAndThen[] dataToInterpolate)
        {
            return VirtualGate(0, 0, timeNow, 0, latitude, longitude, dataToInterpolate);
        }

        /// <summary>
        /// Calculates the virtual gate crossing information for a given data point.
        /// </summary>
        /// <param name="timeNow">The time now in seconds.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="altitude">The altitude.</param>
        /// <param name="dataToInterpolate">Array of data to interpolate for a gate crossing.</param>
        /// <returns>The split results for this data sample.</returns>
        public static SplitResult[] VirtualGate(TimeSeconds timeNow, DataNowAndThen latitude, DataNowAndThen longitude, DataNowAndThen altitude, params DataNowAndThen[] dataToInterpolate)
        {
            return VirtualGate(0, 0, timeNow, 0, latitude, longitude, altitude, dataToInterpolate);
        }

        /// <summary>
        /// Calculates the virtual gate crossing information for a given data point.
        /// </summary>
        /// <param name="timeNow">The time now in seconds.</param>
        /// <param name="speedNow">The speed now in kph.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="minimumSpeed">The minumum speed the vehicle must be travelling at for virtual gates to be processed.</param>
        /// <param name="dataToInterpolate">Array of data to interpolate for a gate crossing.</param>
        /// <returns>The split results for this data sample.</returns>
        public static SplitResult[] VirtualGate(TimeSeconds timeNow, SpeedKilometresPerHour speedNow, DataNowAndThen latitude, DataNowAndThen longitude, SpeedKilometresPerHour minimumSpeed, params DataNowAndThen[] dataToInterpolate)
        {
            return VirtualGate(minimumSpeed, 0, timeNow, speedNow, latitude, longitude, dataToInterpolate);
        }

        /// <summary>
        /// Calculates the virtual gate crossing information for a given data point.
        /// </summary>
        /// <param name="minimumTimeSinceLastPassedSplit">The minimum time between splits. Makes sure a split is not
        /// processed multiple times by insisting the time since the last split is at least this value.</param>
        /// <param name="timeNow">The time now in seconds.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="dataToInterpolate">Array of data to interpolate for a gate crossing.</param>
        /// <returns>The split results for this data sample.</returns>
        public static SplitResult[] VirtualGate(TimeSeconds minimumTimeSinceLastPassedSplit, TimeSeconds timeNow, DataNowAndThen latitude, DataNowAndThen longitude, params DataNowAndThen[] dataToInterpolate)
        {
            return VirtualGate(0, minimumTimeSinceLastPassedSplit, timeNow, 0, latitude, longitude, dataToInterpolate);
        }

        /// <summary>
        /// Calculates the virtual gate crossing information for a given data point.
        /// </summary>
        /// <param name="minimumSpeed">The minumum speed the vehicle must be travelling at for virtual gates to be processed.</param>
        /// <param name="minimumTimeSinceLastPassedSplit">The minimum time between splits. Makes sure a split is not
        /// processed multiple times by insisting the time since the last split is at least this value.</param>
        /// <param name="timeNow">The time now in seconds.</param>
        /// <param name="speedNow">The speed now in kph.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="dataToInterpolate">Array of data to interpolate for a gate crossing.</param>
        /// <returns>The split results for this data sample.</returns>
        public static SplitResult[] VirtualGate(SpeedKilometresPerHour minimumSpeed, TimeSeconds minimumTimeSinceLastPassedSplit, TimeSeconds timeNow, SpeedKilometresPerHour speedNow, DataNowAndThen latitude, DataNowAndThen longitude, params DataNowAndThen[] dataToInterpolate)
        {
            return VirtualGate(minimumSpeed, minimumTimeSinceLastPassedSplit, timeNow, speedNow, latitude, longitude, null, dataToInterpolate);
        }

        /// <summary>
        /// Calculates the virtual gate crossing information for a given data point.
        /// </summary>
        /// <param name="minimumSpeed">The minumum speed the vehicle must be travelling at for virtual gates to be processed.</param>
        /// <param name="minimumTimeSinceLastPassedSplit">The minimum time between splits. Makes sure a split is not
        /// processed multiple times by insisting the time since the last split is at least this value.</param>
        /// <param name="timeNow">The time now in seconds.</param>
        /// <param name="speedNow">The speed now in kph.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="altitude">The altitude.</param>
        /// <param name="dataToInterpolate">Array of data to interpolate for a gate crossing.</param>
        /// <returns>The split results for this data sample.</returns>
        public static SplitResult[] VirtualGate(SpeedKilometresPerHour minimumSpeed, TimeSeconds minimumTimeSinceLastPassedSplit, TimeSeconds timeNow, SpeedKilometresPerHour speedNow, DataNowAndThen latitude, DataNowAndThen longitude, DataNowAndThen altitude, params DataNowAndThen[] dataToInterpolate)
        {
            // An empty array, not null, is returned whenever nothing is crossed, so callers can
            // always enumerate the result.
            SplitResult[] splitResult = new SplitResult[0];

            if (Global.Instance.Splits == null || (double)speedNow < (double)minimumSpeed)
            {
                return splitResult;
            }

            List<SplitPoint> splits = ObtainSplits();

            // Uses the reference-point (local tangent plane) method only when every split has a
            // Reference; if even one lacks it, every split falls back to the base-point method.
            if (splits.Any() && splits.All(c => c.Reference != null))
            {
                // EGM96 heights are used only when all splits ask for them; a mix of splits sends
                // everything to WGS84.
                if (splits.Count > 0 && splits.All(c => c.UseEgm96Geoid))
                {
                    // With no altitude given, both samples use height 0, so the two points still
                    // pair up in the ECEF caches.
                    splitResult = VirtualGateEgm96(minimumSpeed, speedNow, latitude, longitude, altitude ?? new DataNowAndThen(0, 0), splits, dataToInterpolate);
                }
                else
                {
                    splitResult = VirtualGateWGS84(minimumSpeed, speedNow, latitude, longitude, altitude ?? new DataNowAndThen(0, 0), splits, dataToInterpolate);
                }
            }
            else
            {
                // A changed split count is the only thing that triggers a rebuild, so moving a
                // gate while keeping the count reuses the stale geometry.
                if (VirtualGates.Info == null || splits.Count != VirtualGates.Info.Length)
                {
                    if (BasePoint.Calculated)
                    {
                        VirtualGates.Info = CalculateVirtualGateInformation(splits);
                    }
                    else
                    {
                        // The first sample only fixes the base point, and its gates are built on
                        // the next call, so no crossing can be reported on this sample.
                        BasePoint.Calculate(latitude.Now, longitude.Now);
                    }
                }

                splitResult = VirtualGate(minimumSpeed, minimumTimeSinceLastPassedSplit, timeNow, speedNow, latitude, longitude, (double)Global.Instance.GateWidthMetres, splits, VirtualGates.Info, dataToInterpolate);
            }

            return splitResult;
        }

        private static List<SplitPoint> ObtainSplits()
        {
            // Splits that lack a Reference are replaced once by ECEF split points, and after that
            // every split has a Reference, so the base-point branch is skipped from then on.
            if (Global.Instance.Splits.Any(x => x.Reference == null))
            {
                var splitPoints = Global.Instance.Splits.ToList();
                var list = new List<SplitPoint>(splitPoints.Count);

                list.AddRange(
                    splitPoints.Select(splitPoint => SplitPoint.GetEcefSplitPoint(splitPoint.LatitudeMinutes,
                                                                                  splitPoint.LongitudeMinutes,
                                                                                  splitPoint.LatitudeMinutesMinus10,
                                                                                  splitPoint.LongitudeMinutesMinus10,
                                                                                  (double)Global.Instance.GateWidthMetres * 2,
                                                                                  splitPoint.Type,
                                                                                  splitPoint.Name)));

                // This replaces the shared collection itself, so any handler subscribed to the old
                // ObservableCollection gets no later changes.
                Global.Instance.Splits = new System.Collections.ObjectModel.ObservableCollection<SplitPoint>(list);
            }

            return Global.Instance.Splits.ToList();
        }

        /// <summary>
        /// Determines the VirtualGate results given a reference points list and vehicle location.
        /// </summary>
        /// <param name="timeNow">The time now in seconds.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="splits">The splits.</param>
        /// <param name="gateWidthMetres">The gate width in metres.</param>
        /// <param name="dataToInterpolate">Array of data to interpolate for a gate crossing.</param>
        /// <returns>Virtual gate result for all gates crossed.</returns>
        public SplitResult[] VirtualGate(TimeSeconds timeNow, DataNowAndThen latitude, DataNowAndThen longitude, List<SplitPoint> splits, double gateWidthMetres, DataNowAndThen[] dataToInterpolate)
        {
            return VirtualGate(timeNow, latitude, longitude, null, splits, gateWidthMetres, dataToInterpolate);
        }

        /// <summary>
        /// Determines the VirtualGate results given a reference points list and vehicle location.
        /// </summary>
        /// <param name="timeNow">The time now in seconds.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="altitude">The altitude.</param>
        /// <param name="splits">The splits.</param>
        /// <param name="gateWidthMetres">The gate width in metres.</param>
        /// <param name="dataToInterpolate">Array of data to interpolate for a gate crossing.</param>
        /// <returns>Virtual gate result for all gates crossed.</returns>
        public SplitResult[] VirtualGate(TimeSeconds timeNow, DataNowAndThen latitude, DataNowAndThen longitude, DataNowAndThen altitude, List<SplitPoint> splits, double gateWidthMetres, DataNowAndThen[] dataToInterpolate)
        {
            SplitResult[] splitResult = new SplitResult[0];
            if (splits != null)
            {
                if (splits.Count > 0 && splits.All(c => c.Reference != null))
                {
                    if (splits.Count > 0 && splits.All(c => c.UseEgm96Geoid))
                    {
                        splitResult = VirtualGateEgm96(0, 0, latitude, longitude, altitude ?? new DataNowAndThen(0, 0), splits, dataToInterpolate);
                    }
                    else
                    {
                        splitResult = VirtualGateWGS84(0, 0, latitude, longitude, altitude ?? new DataNowAndThen(0, 0), splits, dataToInterpolate);
                    }
                }
                else
                {
                    // Instance-level gate cache, kept apart from the static VirtualGates.Info so
                    // that instances can time against their own split lists.
                    if (Gates == null || splits.Count != Gates.Length)
                    {
                        if (BasePoint.Calculated)
                        {
                            Gates = CalculateVirtualGateInformation(splits);
                        }
                        else
                        {
                            BasePoint.Calculate(latitude.Now, longitude.Now);
                        }
                    }

                    splitResult = VirtualGate(0, 0, timeNow, 0, latitude, longitude, gateWidthMetres, splits, Gates, dataToInterpolate);
                }
            }

            return splitResult;
        }

        /// <summary>
        /// Each channel is interpolated to where the signed distance reaches zero, between the
        /// previous sample (d3) and the current one (lastd3). For example, with d3 = -2 and lastd3
        /// = 6 the gate lies a quarter of the way, so Old = 10 and Now = 30 give 15.
        /// </summary>
        private static double[] InterpolateData(DataNowAndThen[] dataToInterpolate, double d3, double lastd3)
        {
            return dataToInterpolate.Select(x => Core.Maths.FindExactValue(d3, lastd3, 0d, x.Old, x.Now)).ToArray();
        }

        /// <summary>
        /// Determines the VirtualGate results given a reference points list and vehicle location.
        /// </summary>
        /// <param name="minimumSpeed">The minumum speed the vehicle must be travelling at for virtual gates to be processed.</param>
        /// <param name="minimumTimeSinceLastPassedSplit">The minimum time between splits. Makes sure a split is not
        /// processed multiple times by insisting the time since the last split is at least this value.</param>
        /// <param name="timeNow">The time now in seconds.</param>
        /// <param name="speedNow">The speed now in kph.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="gateWidthMetres">The gate width in metres.</param>
        /// <param name="splits">The list of split points.</param>
        /// <param name="gates">The list of gates associated with the split points.</param>
        /// <param name="dataToInterpolate">Array of data to interpolate for a gate crossing.</param>
        /// <returns>Virtual gate result for all gates crossed.</returns>
        private static SplitResult[] VirtualGate(SpeedKilometresPerHour minimumSpeed, TimeSeconds minimumTimeSinceLastPassedSplit, TimeSeconds timeNow, SpeedKilometresPerHour speedNow, DataNowAndThen latitude, DataNowAndThen longitude, double gateWidthMetres, List<SplitPoint> splits, VirtualGate[] gates, DataNowAndThen[] dataToInterpolate)
        {
            var result = new List<SplitResult>();
            if (splits == null || gates == null || (double)speedNow < (double)minimumSpeed)
            {
                return result.ToArray();
            }

            // Flat-earth metres from the base point: longitude minutes are scaled by the base
            // point's own factor, and latitude minutes by a fixed metres-per-minute value.
            double p0 = (longitude.Now - BasePoint.Longitude) * BasePoint.MetresPerMinuteLongitude;
            double p1 = (latitude.Now - BasePoint.Latitude) * 1853.3404;

            double lp0 = (longitude.Old - BasePoint.Longitude) * BasePoint.MetresPerMinuteLongitude;
            double lp1 = (latitude.Old - BasePoint.Latitude) * 1853.3404;

            int length = splits.Count;
            for (int i = 0; i < length; i++)
            {
                // A gate is tested on its first pass, or once the debounce interval has gone by.
                // The third clause covers time-of-day wrapping past midnight: a gate last passed
                // after 23:00 (82800 s) is measured against timeNow plus 86400.
                if (gates[i].FirstTimeRound || (double)timeNow - gates[i].LastGateTime >= (double)minimumTimeSinceLastPassedSplit || (gates[i].LastGateTime > 82800 && (double)timeNow < gates[i].LastGateTime && (double)timeNow + 86400 - gates[i].LastGateTime >= (double)minimumTimeSinceLastPassedSplit))
                {
                    // Signed horizontal offsets of the previous and current points from the gate
                    // line x = (y - C2) / M2. A change of sign means the segment crossed the
                    // infinite line, which holds whichever way the vehicle was travelling.
                    double d1 = ((lp1 - gates[i].C2) / gates[i].M2) - lp0;
                    double d2 = ((p1 - gates[i].C2) / gates[i].M2) - p0;

                    double dx = gates[i].X2 - p0;
                    double dy = gates[i].Y2 - p1;

                    double len = Math.Sqrt((dx * dx) + (dy * dy));

                    // A zero on the current side counts as a crossing, but a zero on the previous
                    // side alone does not, so a point lying exactly on the line is not counted
                    // twice.
                    if ((d1 > 0 && d2 <= 0) || (d1 < 0 && d2 >= 0))
                    {
                        // The end is near enough when within half the width of the gate centre.
                        // Failing that, when within 20 widths, the segment is tested against a
                        // circle of that radius, which catches long steps between samples whose
                        // end falls outside while their path passes through.
                        bool inGate = len <= (gateWidthMetres / 2);
                        if (!inGate && len <= gateWidthMetres * 20)
                        {
                            inGate = Maths.Geometry.IsLineIntersectsCircle(new Maths.Point(gates[i].X2, gates[i].Y2), gateWidthMetres / 2, new Maths.Point(p0, p1), new Maths.Point(lp0, lp1), out _, out _);
                        }

                        if (inGate)
                        {
                            // The time is stamped only on a real crossing, so the debounce starts
                            // from the last accepted pass and not from the last sample tested.
                            gates[i].LastGateTime = (double)timeNow;
                            gates[i].FirstTimeRound = false;

                            double[] interpolatedData = dataToInterpolate == null ? null : InterpolateData(dataToInterpolate, d1, d2);
                            // SplitResult receives the current distance before the previous one,
                            // the reverse of InterpolateData's parameter order.
                            result.Add(interpolatedData == null ? new SplitResult(splits[i], d2, d1) : new SplitResult(splits[i], d2, d1, interpolatedData));
                        }
                    }
                }
            }

            return result.ToArray();
        }

        private static bool IsGateCrossedWgs84(DataSource.Ecef vehiclePrevPoint, DataSource.Ecef vehicleNextPoint, SplitPoint splitPoint, out double gateDistanceFromPrevPointInMetres, out double gateDistanceFromNextPointInMetres)
        {
            // Convert the vehicle points to North / East / Down relative to the split reference point

            bool IsOnGate(Maths.Point point)
            {
                // An exact zero means the point sits on the split reference itself, the origin of
                // the local plane.
                return point.X == 0d && point.Y == 0d && point.Z == 0d;
            }

            DataSource.Ecef referenceEcef = splitPoint.ReferenceEcef.Value;
            DataSource.LocalTangentPlane vehiclePrevPointLtp = referenceEcef.ToNed(vehiclePrevPoint);
            DataSource.LocalTangentPlane vehicleNextPointLtp = referenceEcef.ToNed(vehicleNextPoint);

            Maths.Point vehiclePrevPoint2D = new Maths.Point(vehiclePrevPointLtp.East, vehiclePrevPointLtp.North);
            Maths.Point vehicleNextPoint2D = new Maths.Point(vehicleNextPointLtp.East, vehicleNextPointLtp.North);
            Maths.Point gateStart = new Maths.Point(splitPoint.GateStartPoint.East, splitPoint.GateStartPoint.North);
            Maths.Point gateEnd = new Maths.Point(splitPoint.GateEndPoint.East, splitPoint.GateEndPoint.North);

            bool isIntersecting;
            Maths.Point? intersection = null;

            // A next point lying on the reference counts as crossed, with zero distance to the
            // gate. A previous point lying there does not, so a pass is counted only once across
            // two consecutive samples.
            if (IsOnGate(vehicleNextPoint2D))
            {
                isIntersecting = true;
                intersection = vehicleNextPoint2D;
            }
            else if (IsOnGate(vehiclePrevPoint2D))
            {
                isIntersecting = false;
            }
            else
            {
                isIntersecting = Maths.Geometry.IsIntersecting(vehiclePrevPoint2D, vehicleNextPoint2D, gateStart, gateEnd, out intersection);
            }

            if (isIntersecting && intersection.HasValue)
            {
                // The distance from the previous point is made negative and the one from the next
                // point is positive, so interpolating to zero lands on the crossing. For example,
                // -3 and +1 place it three quarters of the way from previous to next.
                gateDistanceFromPrevPointInMetres = -Math.Sqrt(((intersection.Value.X - vehiclePrevPoint2D.X) * (intersection.Value.X - vehiclePrevPoint2D.X)) + ((intersection.Value.Y - vehiclePrevPoint2D.Y) * (intersection.Value.Y - vehiclePrevPoint2D.Y)));
                gateDistanceFromNextPointInMetres = Math.Sqrt(((intersection.Value.X - vehicleNextPoint2D.X) * (intersection.Value.X - vehicleNextPoint2D.X)) + ((intersection.Value.Y - vehicleNextPoint2D.Y) * (intersection.Value.Y - vehicleNextPoint2D.Y)));
            }
            else
            {
                // When nothing is crossed both distances are 0, and callers must check the return
                // value, not the distances.
                gateDistanceFromPrevPointInMetres = 0;
                gateDistanceFromNextPointInMetres = 0;
            }

            return isIntersecting;
        }

        private static bool IsGateCrossedEgm96(Geodetics.Geodetic vehiclePrevPoint, Geodetics.Ecef vehiclePrevPointEcef, Geodetics.Geodetic vehicleNextPoint, Geodetics.Ecef vehicleNextPointEcef, SplitPoint splitPoint, out double gateDistanceFromPrevPointInMetres, out double gateDistanceFromNextPointInMetres)
        {
            // Convert the vehicle points to North / East / Down relative to the split reference point
            Geodetics.Ecef referenceEcef = new Geodetics.Geodetic(splitPoint.Reference.Latitude, splitPoint.Reference.Longitude, splitPoint.Reference.Altitude).ToEcef(Geodetics.Datum.WGS84, Geodetics.Geoid.EGM96);
            // Passed by ref, so ToNed may fill or reuse the supplied ECEF values, and the caller's
            // cached conversions feed straight in.
            Geodetics.LocalTangentPlane vehiclePrevPointLtp = referenceEcef.ToNed(ref vehiclePrevPoint, ref vehiclePrevPointEcef);
            Geodetics.LocalTangentPlane vehicleNextPointLtp = referenceEcef.ToNed(ref vehicleNextPoint, ref vehicleNextPointEcef);

            Maths.Point vehiclePrevPoint2D = new Maths.Point(vehiclePrevPointLtp.East, vehiclePrevPointLtp.North);
            Maths.Point vehicleNextPoint2D = new Maths.Point(vehicleNextPointLtp.East, vehicleNextPointLtp.North);
            Maths.Point gateStart = new Maths.Point(splitPoint.GateStartPoint.East, splitPoint.GateStartPoint.North);
            Maths.Point gateEnd = new Maths.Point(splitPoint.GateEndPoint.East, splitPoint.GateEndPoint.North);

            // Unlike the WGS84 path, there is no special case for a point lying exactly on the
            // reference; only the segment intersection decides.
            bool isIntersecting = Maths.Geometry.IsIntersecting(vehiclePrevPoint2D, vehicleNextPoint2D, gateStart, gateEnd, out Maths.Point? intersection);
            if (isIntersecting)
            {
                gateDistanceFromPrevPointInMetres = -Math.Sqrt(((intersection.Value.X - vehiclePrevPoint2D.X) * (intersection.Value.X - vehiclePrevPoint2D.X)) + ((intersection.Value.Y - vehiclePrevPoint2D.Y) * (intersection.Value.Y - vehiclePrevPoint2D.Y)));
                gateDistanceFromNextPointInMetres = Math.Sqrt(((intersection.Value.X - vehicleNextPoint2D.X) * (intersection.Value.X - vehicleNextPoint2D.X)) + ((intersection.Value.Y - vehicleNextPoint2D.Y) * (intersection.Value.Y - vehicleNextPoint2D.Y)));
                return isIntersecting;
            }

            gateDistanceFromPrevPointInMetres = 0;
            gateDistanceFromNextPointInMetres = 0;
            return isIntersecting;
        }

        private static SplitResult[] VirtualGateEgm96(SpeedKilometresPerHour minimumSpeed, SpeedKilometresPerHour speedNow, DataNowAndThen latitude, DataNowAndThen longitude, DataNowAndThen altitude, List<SplitPoint> splits, DataNowAndThen[] dataToInterpolate)
        {
            var result = new List<SplitResult>();
            if (splits != null && (double)speedNow >= (double)minimumSpeed)
            {
                // The inputs are in minutes of arc, so dividing by 60 gives degrees. For example,
                // 3060 minutes is 51 degrees.
                var vehiclePrevPoint = Geodetics.Geodetic.FromDegrees(latitude.Old / 60, longitude.Old / 60, altitude.Old);
                var vehicleNextPoint = Geodetics.Geodetic.FromDegrees(latitude.Now / 60, longitude.Now / 60, altitude.Now);

                Geodetics.Ecef vehiclePrevPointEcef;
                Geodetics.Ecef vehicleNextPointEcef;

                // When samples arrive in order, this sample's previous point equals the last
                // call's next point, so one ECEF conversion per call is usually reused and not
                // redone.
                if (lastVehiclePrevPointCache.HasValue && vehiclePrevPoint.Latitude == lastVehiclePrevPointCache.Value.Latitude && vehiclePrevPoint.Longitude == lastVehiclePrevPointCache.Value.Longitude && vehiclePrevPoint.Altitude == lastVehiclePrevPointCache.Value.Altitude)
                {
                    vehiclePrevPointEcef = lastVehiclePrevPointEcefCache;
                }
                else if (lastVehicleNextPointCache.HasValue && vehiclePrevPoint.Latitude == lastVehicleNextPointCache.Value.Latitude && vehiclePrevPoint.Longitude == lastVehicleNextPointCache.Value.Longitude && vehiclePrevPoint.Altitude == lastVehicleNextPointCache.Value.Altitude)
                {
                    vehiclePrevPointEcef = lastVehicleNextPointEcefCache;
                }
                else
                {
                    vehiclePrevPointEcef = vehiclePrevPoint.ToEcef(Geodetics.Datum.WGS84, Geodetics.Geoid.EGM96);
                }

                if (lastVehiclePrevPointCache.HasValue && vehicleNextPoint.Latitude == lastVehiclePrevPointCache.Value.Latitude && vehicleNextPoint.Longitude == lastVehiclePrevPointCache.Value.Longitude && vehicleNextPoint.Altitude == lastVehiclePrevPointCache.Value.Altitude)
                {
                    vehicleNextPointEcef = lastVehiclePrevPointEcefCache;
                }
                else if (lastVehicleNextPointCache.HasValue && vehicleNextPoint.Latitude == lastVehicleNextPointCache.Value.Latitude && vehicleNextPoint.Longitude == lastVehicleNextPointCache.Value.Longitude && vehicleNextPoint.Altitude == lastVehicleNextPointCache.Value.Altitude)
                {
                    vehicleNextPointEcef = lastVehicleNextPointEcefCache;
                }
                else
                {
                    vehicleNextPointEcef = vehicleNextPoint.ToEcef(Geodetics.Datum.WGS84, Geodetics.Geoid.EGM96);
                }

                // The caches are overwritten after every call, so only the pair from the
                // immediately preceding call on this thread can be reused.
                lastVehiclePrevPointCache = vehiclePrevPoint;
                lastVehiclePrevPointEcefCache = vehiclePrevPointEcef;
                lastVehicleNextPointCache = vehicleNextPoint;
                lastVehicleNextPointEcefCache = vehicleNextPointEcef;

                int length = splits.Count;
                for (int i = 0; i < length; i++)
                {
                    if (IsGateCrossedEgm96(vehiclePrevPoint, vehiclePrevPointEcef, vehicleNextPoint, vehicleNextPointEcef, splits[i], out double gateDistanceFromPrevPointInMetres, out double gateDistanceFromNextPointInMetres))
                    {
                        double[] interpolatedData = null;
                        if (dataToInterpolate != null && interpolatedData == null)
                        {
                            interpolatedData = InterpolateData(dataToInterpolate, gateDistanceFromPrevPointInMetres, gateDistanceFromNextPointInMetres);
                        }

                        if (interpolatedData == null)
                        {
                            result.Add(new SplitResult(splits[i], gateDistanceFromNextPointInMetres, gateDistanceFromPrevPointInMetres));
                        }
                        else
                        {
                            result.Add(new SplitResult(splits[i], gateDistanceFromNextPointInMetres, gateDistanceFromPrevPointInMetres, interpolatedData));
                        }
                    }
                }
            }

            return result.ToArray();
        }

        private static SplitResult[] VirtualGateWGS84(SpeedKilometresPerHour minimumSpeed, SpeedKilometresPerHour speedNow, DataNowAndThen latitude, DataNowAndThen longitude, DataNowAndThen altitude, List<SplitPoint> splits, DataNowAndThen[] dataToInterpolate)
        {
            var result = new List<SplitResult>();
            if (splits != null && (double)speedNow >= (double)minimumSpeed)
            {
                var vehiclePrevPoint = DataSource.Geodetic.FromDegrees(latitude.Old / 60, longitude.Old / 60, altitude.Old);
                var vehicleNextPoint = DataSource.Geodetic.FromDegrees(latitude.Now / 60, longitude.Now / 60, altitude.Now);

                DataSource.Ecef vehiclePrevPointEcef;
                DataSource.Ecef vehicleNextPointEcef;

                // The cache is looked up and read from the *Old fields, which only this method
                // writes.
                if (lastVehiclePrevPointCacheOld is object && vehiclePrevPoint.Latitude == lastVehiclePrevPointCacheOld.Latitude && vehiclePrevPoint.Longitude == lastVehiclePrevPointCacheOld.Longitude && vehiclePrevPoint.Altitude == lastVehiclePrevPointCacheOld.Altitude)
                {
                    vehiclePrevPointEcef = lastVehiclePrevPointEcefCacheOld;
                }
                else if (lastVehicleNextPointCacheOld is object && vehiclePrevPoint.Latitude == lastVehicleNextPointCacheOld.Latitude && vehiclePrevPoint.Longitude == lastVehicleNextPointCacheOld.Longitude && vehiclePrevPoint.Altitude == lastVehicleNextPointCacheOld.Altitude)
                {
                    vehiclePrevPointEcef = lastVehicleNextPointEcefCacheOld;
                }
                else
                {
                    vehiclePrevPointEcef = vehiclePrevPoint.ToEcef2();
                }

                if (lastVehiclePrevPointCacheOld is object && vehicleNextPoint.Latitude == lastVehiclePrevPointCacheOld.Latitude && vehicleNextPoint.Longitude == lastVehiclePrevPointCacheOld.Longitude && vehicleNextPoint.Altitude == lastVehiclePrevPointCacheOld.Altitude)
                {
                    vehicleNextPointEcef = lastVehiclePrevPointEcefCacheOld;
                }
                else if (lastVehicleNextPointCacheOld is object && vehicleNextPoint.Latitude == lastVehicleNextPointCacheOld.Latitude && vehicleNextPoint.Longitude == lastVehicleNextPointCacheOld.Longitude && vehicleNextPoint.Altitude == lastVehicleNextPointCacheOld.Altitude)
                {
                    vehicleNextPointEcef = lastVehicleNextPointEcefCacheOld;
                }
                else
                {
                    vehicleNextPointEcef = vehicleNextPoint.ToEcef2();
                }

                // This path writes only the *Old caches, so it does not replace the EGM96 ECEF
                // values kept in the other fields.
                lastVehiclePrevPointCacheOld = vehiclePrevPoint;
                lastVehiclePrevPointEcefCacheOld = vehiclePrevPointEcef;

                lastVehicleNextPointCacheOld = vehicleNextPoint;
                lastVehicleNextPointEcefCacheOld = vehicleNextPointEcef;

                int length = splits.Count;
                for (int i = 0; i < length; i++)
                {
                    // Every split is tested, so one sample can cross several gates and yield
                    // several results, in split order.
                    if (IsGateCrossedWgs84(vehiclePrevPointEcef, vehicleNextPointEcef, splits[i], out double gateDistanceFromPrevPointInMetres, out double gateDistanceFromNextPointInMetres))
                    {
                        double[] interpolatedData = null;
                        if (dataToInterpolate != null && interpolatedData == null)
                        {
                            interpolatedData = InterpolateData(dataToInterpolate, gateDistanceFromPrevPointInMetres, gateDistanceFromNextPointInMetres);
                        }

                        if (interpolatedData == null)
                        {
                            result.Add(new SplitResult(splits[i], gateDistanceFromNextPointInMetres, gateDistanceFromPrevPointInMetres));
                        }
                        else
                        {
                            result.Add(new SplitResult(splits[i], gateDistanceFromNextPointInMetres, gateDistanceFromPrevPointInMetres, interpolatedData));
                        }
                    }
                }
            }

            return result.ToArray();
        }
    }
}
