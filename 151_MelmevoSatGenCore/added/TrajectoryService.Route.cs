using Melmevo.Geodetics;
using Melmevo.Kinematics;

namespace Melmevo.SatGen.Core
{
    public partial class TrajectoryService
    {
        /// <summary>
        /// The waypoints of the scenario's route: each location in order, preceded by the points of its inbound
        /// route (secondary IDs from 1), at the inbound route's target speed and apex limit; a location waits its
        /// own delay. With <paramref name="applyStartDelay"/>/<paramref name="applyEndDelay"/> the scenario's
        /// start and end delays (where enabled) are added to the first and last waypoint.
        /// </summary>
        public List<Waypoint> GetWaypointsForRoute(Scenario scenario, bool applyStartDelay, bool applyEndDelay)
        {
            var waypoints = new List<Waypoint>();
            var locations = scenario.Locations;
            for (int i = 0; i < locations.Count; i++)
            {
                MapLocation location = locations[i];
                MapRoute route = location.InboundRoute;
                double? velocity = route?.TargetSpeed;
                double? apexLimit = route?.ApexDistanceLimit;

                if (i > 0 && route?.Positions is { } positions)
                {
                    // The route's own points lie between the previous location and this one.
                    int secondaryId = 1;
                    foreach (Geodetic position in positions.Skip(1).Take(Math.Max(0, positions.Count() - 2)))
                    {
                        waypoints.Add(new Waypoint(location.ID, secondaryId++, position, velocity, 0, apexLimit));
                    }
                }

                double delay = location.Delay;
                if (i == 0 && applyStartDelay && scenario.IsStartDelayEnabled)
                {
                    delay += scenario.StartDelay.TotalSeconds;
                }

                if (i == locations.Count - 1 && applyEndDelay && scenario.IsEndDelayEnabled)
                {
                    delay += scenario.EndDelay.TotalSeconds;
                }

                waypoints.Add(new Waypoint(location.ID, 0, location.Location, velocity, delay, apexLimit));
            }

            return waypoints;
        }

        /// <summary>
        /// The route through the waypoints with the scenario's vehicle dynamics (straight lines between them,
        /// km/h); null when there are no waypoints or the build was cancelled.
        /// </summary>
        public Route GetRoute(Scenario scenario, List<Waypoint> waypoints, CancellationToken? cancellationToken)
        {
            if (waypoints == null || waypoints.Count == 0)
            {
                return null;
            }

            var route = new StraightLineRoute(waypoints, TransportHelper.GetDynamics(scenario), 0, 0, in cancellationToken);
            return route.Cancelled ? null : route;
        }

        /// <summary>
        /// How long the edited scenario's trajectory runs: an imported trajectory's sampled span; a route of two or
        /// more locations its driving time with the enabled start and end delays; else the simulation length.
        /// </summary>
        public TimeSpan GetTrajectoryDuration()
        {
            var scenario = EditedScenario;
            if (scenario == null)
            {
                return TimeSpan.Zero;
            }

            if (scenario.ImportedTrajectoryData is { Samples.Count: > 1 } imported)
            {
                return TimeSpan.FromSeconds(imported.SampleSpan.Seconds * (imported.Samples.Count - 1));
            }

            if (scenario.Locations.Count > 1 && SimulationModel.EditedRoute is { } route)
            {
                var duration = TimeSpan.FromSeconds(route.Time);
                if (scenario.IsStartDelayEnabled)
                {
                    duration += scenario.StartDelay;
                }

                if (scenario.IsEndDelayEnabled)
                {
                    duration += scenario.EndDelay;
                }

                return duration;
            }

            return scenario.SimulationLength;
        }
    }
}
