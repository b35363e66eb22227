/*
 * Turns planned routes or imported, sampled trajectories into time-stamped positions, each holding
 * a time in seconds, a speed and a geodetic location. Positions for a route are read from a
 * `Route` built out of the scenario's waypoints with the current smoothing and curve-detection
 * settings. Imported trajectories are read at a regular interval that depends on the trajectory's
 * duration. While it does this, the service records which sample each whole second maps to, in a
 * lookup that it rebuilds on every pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Melmevo.Almanacs;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Kinematics;
using Melmevo.MapsLibrary;
using Melmevo.Utilities;

namespace Melmevo.SatGen.Core
{
    public partial class TrajectoryService : BaseSatGenService
    {
        public delegate void RoutePositionsUpdatingCallBack(IEnumerable<PositionAlongRoute> positions);
        /// <summary>
        /// Maps the whole-second time of each emitted imported sample to that sample's index. It is
        /// cleared and refilled on every imported-data pass, so it only reflects the most recent
        /// pass.
        /// </summary>
        private readonly Dictionary<int, int> vehicleEcefTrajectorySampleSpanLookup;
        private bool applyCurveDetection;
        private bool applyRouteSmoothing;

        public TrajectoryService(SimulationModel simulationModel)
            : base(simulationModel)
        {
            applyCurveDetection = false;
            applyRouteSmoothing = false;
            vehicleEcefTrajectorySampleSpanLookup = new Dictionary<int, int>();
        }

        public bool ApplyCurveDetection
        {
            get => applyCurveDetection;
            // Each setter raises a property-changed notification. The flags take effect the next
            // time `GetRoute(Scenario)` builds waypoints.
            set
            {
                applyCurveDetection = value;
                OnPropertyChanged(nameof(ApplyCurveDetection));
            }
        }

        public bool ApplyRouteSmoothing
        {
            get => applyRouteSmoothing;
            set
            {
                applyRouteSmoothing = value;
                OnPropertyChanged(nameof(ApplyRouteSmoothing));
            }
        }

        public PositionAlongRoute GetPositionAlongRoute(Waypoint waypoint, Scenario scenario, Route route)
        {
            // The scenario start delay is added only for the first waypoint (ID 0), and only when
            // the scenario has locations and the delay is enabled.
            var startDelay = waypoint.ID == 0 && scenario.Locations.Count > 0 && scenario.IsStartDelayEnabled
                ? scenario.StartDelay.TotalSeconds
                : 0;
            var time = waypoint.RouteTime + startDelay;
            // `time` is passed by reference to both route lookups, so any change the route makes
            // to it is carried into the location lookup and the returned position. Without a
            // route, the waypoint's own velocity is used (0 when unset), scaled by `KmhtoMs` the
            // same way.
            var velocity = (route?.VelocityAtTime(ref time) ?? waypoint.Velocity.GetValueOrDefault()) * MathConstants.KmhtoMs;
            var location = route?.LocationAtTime(ref time) ?? waypoint.Location;

            return new PositionAlongRoute(time, velocity, location);
        }

        public PositionAlongRoute GetPositionAlongRoute(double time, Route route)
        {
            // With no route, the result is speed 0 at a default location. The time is passed
            // through as given.
            var velocity = route != null ? route.VelocityAtTime(ref time) * MathConstants.KmhtoMs : 0;
            var location = route?.LocationAtTime(ref time) ?? default;
            return new PositionAlongRoute(time, velocity, location);
        }

        public Route GetRoute(List<Waypoint> waypoints, CancellationToken? cancellationToken) =>
            GetRoute(EditedScenario, waypoints, cancellationToken);

        public Route GetRoute(Scenario scenario)
        {
            // This token source is never cancelled, so the route build cannot be cancelled through
            // it. It is disposed once the build returns.
            var cancelSource = new CancellationTokenSource();
            var waypoints = GetWaypointsForRoute(scenario, ApplyRouteSmoothing, ApplyCurveDetection);
            var route = GetRoute(scenario, waypoints, cancelSource.Token);
            cancelSource.Dispose();
            return route;
        }

        private IEnumerable<PositionAlongRoute> GetPositionsAlongRoute(double[] times, Route route)
        {
            // Speeds are converted with `KmhtoMs` and rounded to one decimal. With no route, every
            // time gets speed 0 and a default `Geodetic`. Both arrays are indexed by sample in the
            // loop, so they must match `times` in length.
            var velocities = (route != null
                ? route.VelocitiesAtTimes(times).Select(x => Math.Round(x * MathConstants.KmhtoMs, 1))
                : times.Select(x => 0d)).ToArray();
            var locations = (route?.LocationsAtTimes(times) ?? times.Select(a => new Geodetic())).ToArray();
            var result = new List<PositionAlongRoute>();

            for (var sample = 0; sample < times.Length; sample += 1)
            {
                result.Add(new PositionAlongRoute(times[sample], velocities[sample], locations[sample]));
            }

            return result;
        }

        public double GetRoutePositionInterval()
        {
            var duration = GetTrajectoryDuration();
            TimeSpan outputInterval;
            // The interval grows with the trajectory's duration. For example, a 10-day duration
            // falls in the 6-to-19-day band, which gives 6 minutes, so 360 seconds is returned.
            // Anything under 6 days gets 17.5 ms.
            if (duration.TotalDays >= 28)
            {
                outputInterval = TimeSpan.FromHours(6);
            }
            else if (duration.TotalDays >= 19)
            {
                outputInterval = TimeSpan.FromMinutes(33);
            }
            else if (duration.TotalDays >= 6)
            {
                outputInterval = TimeSpan.FromMinutes(6);
            }
            else
            {
                outputInterval = TimeSpan.FromMilliseconds(17.5);
            }

            return outputInterval.TotalSeconds;
        }

        public Waypoint GetWaypointOnRoute(int? waypointId, Route route)
        {
            if (route is StraightLineRoute straightLineRoute)
            {
                // A null id counts as 0 here, so only an explicit 1 selects the first waypoint.
                if (waypointId.GetValueOrDefault() == 1)
                {
                    return straightLineRoute.Waypoints.FirstOrDefault();
                }
                else if (waypointId >= EditedScenario.Locations.Count)
                {
                    return straightLineRoute.Waypoints.LastOrDefault();
                }
                else
                {
                    // An id that matches no waypoint falls back to the last waypoint. Any route
                    // other than a straight-line route gives null.
                    return straightLineRoute.Waypoints.LastOrDefault(x => x.ID == waypointId) ?? straightLineRoute.Waypoints.LastOrDefault();
                }
            }

            return null;
        }

        public void LoadReadOnlyTrajectory(FixedLengthTrajectory trajectory, string filePath, object additionalParameters = null)
        {
            // A null trajectory makes the scenario editable again and clears the imported data. A
            // non-null one locks editing.
            EditedScenario.CanEdit = trajectory == null;
            // A trajectory type that none of the checks below matches is recorded as `Unknown`.
            var dataType = ImportedTrajectoryData.ImportedDataType.Unknown;

            if (trajectory is NmeaFileTrajectory)
            {
                dataType = ImportedTrajectoryData.ImportedDataType.NMEA;
            }
            else if (trajectory is VboxFileTrajectory)
            {
                dataType = ImportedTrajectoryData.ImportedDataType.VBOX;
            }
            else if (trajectory is OrbitalTrajectory)
            {
                dataType = ImportedTrajectoryData.ImportedDataType.OrbitalTrajectory;
            }
            else if (trajectory is EcefTrajectory)
            {
                dataType = ImportedTrajectoryData.ImportedDataType.Script;
            }

            EditedScenario.ImportedTrajectoryData = trajectory == null
                ? null
                : new ImportedTrajectoryData(dataType, filePath, trajectory, additionalParameters);
        }

        private List<PositionAlongRoute> GetPositionsAlongRouteFromSampledData(ImportedTrajectoryData importedTrajectoryData)
        {
            vehicleEcefTrajectorySampleSpanLookup.Clear();
            var positionsAlongRoute = new List<PositionAlongRoute>();
            var samples = importedTrajectoryData.Samples;
            var previousSample = -1;
            var requiredSampleTimes = new List<double>();
            var duration = GetTrajectoryDuration().TotalSeconds;
            var routePositionInterval = GetRoutePositionInterval();
            var requiredSampleTime = 0d;
            // Builds the request times 0, interval, 2×interval, and so on, up to the duration,
            // then appends the duration itself. For example, a duration of 10 s and an interval of
            // 4 s give 0, 4, 8 and 10. A zero duration gives just 0.
            while (requiredSampleTime < duration)
            {
                requiredSampleTimes.Add(requiredSampleTime);
                requiredSampleTime += routePositionInterval;
            }

            if (requiredSampleTime - routePositionInterval < duration)
            {
                requiredSampleTimes.Add(duration);
            }

            foreach (var sampleTime in requiredSampleTimes)
            {
                // The request time is converted to a sample index and clamped to the last sample.
                // The reported time is that sample's own time, so times snap to the sample grid
                // and repeat when the interval is shorter than the sample span.
                var sampleNumber = Math.Min((int)(sampleTime / importedTrajectoryData.SampleSpan.Seconds), samples.Count - 1);
                var sample = samples[sampleNumber];
                var time = importedTrajectoryData.SampleSpan.Seconds * sampleNumber;
                var velocity = sample.Ecef.Velocity.Magnitude() * MathConstants.KmhtoMs;
                var location = sample.Ecef.ToGeodetic();

                // Request times only increase, so each distinct whole second is recorded once,
                // against the first sample index that maps to it.
                if (previousSample != (int)time)
                {
                    previousSample = (int)time;
                    vehicleEcefTrajectorySampleSpanLookup[previousSample] = sampleNumber;
                }

                positionsAlongRoute.Add(new PositionAlongRoute(time, velocity, location));
            }

            return new List<PositionAlongRoute>(positionsAlongRoute);
        }

        private static Geodetic[] SmoothPositions(Geodetic[] positions, MapLocation previousLocation, MapLocation location, ref RouteContext routeContext)
        {
            // When the current location is the same as the previous one, the positions are split
            // in half and each half is smoothed separately before the two are rejoined. With an
            // odd count, the second half gets the extra point; for example, 7 positions split 3
            // and 4. `location` must be non-null, while `previousLocation` may be null.
            if (previousLocation != null && previousLocation.Location == location.Location)
            {
                var smoothedPositions = new List<Geodetic>();
                var half = positions.Length / 2;
                smoothedPositions.AddRange(RouteSmoothingAlgorithm.Execute(positions[..half], routeContext.Scenario.AltitudeDatum));
                smoothedPositions.AddRange(RouteSmoothingAlgorithm.Execute(positions[half..], routeContext.Scenario.AltitudeDatum));
                positions = smoothedPositions.ToArray();
            }
            else
            {
                positions = RouteSmoothingAlgorithm.Execute(positions, routeContext.Scenario.AltitudeDatum);
            }

            return positions;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct RouteContext
        {
            public Scenario Scenario;
        }
    }
}
