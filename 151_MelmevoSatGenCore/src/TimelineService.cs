/*
 * Keeps the edited scenario's SimulationTimeline in a fixed order: entries keyed by elapsed time
 * come first, ascending, followed by entries keyed by waypoint ID. The add methods return an
 * existing entry with the same key or insert a new one at its sorted place. The move methods copy
 * an entry's satellite changes into a new entry, remove the old one and re-add the copy under the
 * new key. When the timeline is empty and the scenario has locations, a time-0 entry is seeded
 * with a selection change for each satellite. That check runs at construction and on scenario and
 * model property changes.
 */
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using System;
using System.ComponentModel;
using System.Linq;

namespace Melmevo.SatGen.Core
{
    public class TimelineService : BaseSatGenService
    {
        /// <summary>
        /// One decimal place, the same precision AddAtElapsedTime rounds times to.
        /// </summary>
        public const int IntervalDecimalPlace = 1;
        /// <summary>
        /// Timeline step in seconds, also used by SatellitesService for its second elevation
        /// sample.
        /// </summary>
        public const double Interval = 0.1;
        private readonly SatellitesService satellitesService;

        public TimelineService(SimulationModel simulationModel, SatellitesService satellitesService) : base(simulationModel)
        {
            this.satellitesService = satellitesService;
            // satellitesService must be assigned before this call, because seeding may query it.
            AddTimelineIfEmpty();
        }

        public TimelineEntry AddAtElapsedTime(double elapsedTime)
        {
            return AddAtElapsedTime(null, elapsedTime);
        }

        public TimelineEntry AddAtWaypoint(int waypointID)
        {
            return AddAtWaypoint(null, waypointID);
        }

        public TimelineEntry? GetAtElapsedTime(double elapsedTime)
        {
            // elapsedTime is compared exactly and is not rounded here, so callers must pass the
            // rounded value that was stored.
            return EditedScenario.SimulationTimeline.Find(x => x.ElapsedTime == elapsedTime);
        }

        public TimelineEntry? GetAtWaypoint(int waypointID)
        {
            return EditedScenario.SimulationTimeline.Find(x => x.WaypointID == waypointID);
        }

        public TimelineEntry MoveToElapsedTime(TimelineEntry entry, double elapsedTime)
        {
            // ToList gives the new entry its own list of changes, and the waypoint key is dropped.
            var newEntry = new TimelineEntry(elapsedTime, null, entry.SatelliteChanges.ToList());
            // The old entry is removed before adding. If it already had the target time,
            // AddAtElapsedTime would otherwise find and return it.
            Remove(entry);
            return AddAtElapsedTime(newEntry, elapsedTime);
        }

        public TimelineEntry MoveToWaypoint(TimelineEntry entry, int waypointID)
        {
            var newEntry = new TimelineEntry(null, waypointID, entry.SatelliteChanges.ToList());
            Remove(entry);
            return AddAtWaypoint(newEntry, waypointID);
        }

        public void Remove(TimelineEntry entry)
        {
            EditedScenario.SimulationTimeline.Remove(entry);
            RefreshTimeline();
        }

        public void Reset()
        {
            EditedScenario.SimulationTimeline.Clear();
            AddTimelineIfEmpty();
            RefreshTimeline();
        }

        public void RefreshTimeline()
        {
            // Assigning a copy gives the property a new list instance rather than the same
            // reference.
            EditedScenario.SimulationTimeline = EditedScenario.SimulationTimeline.ToList();
        }

        private void AddTimelineIfEmpty()
        {
            if (EditedScenario.SimulationTimeline.Count == 0)
            {
                // With no locations the timeline stays empty.
                if (EditedScenario.Locations.Count > 0)
                {
                    var start = AddAtElapsedTime(0);
                    // Saved initial satellites win when there are any. Otherwise each satellite
                    // currently visible at SimulationTime supplies its PRN and Selected flag.
                    var initialSatellites = EditedScenario.InitialSatellites is { Count: > 0 } savedSatellites
                        ? savedSatellites
                        : satellitesService.GetSatellites(EditedScenario.SimulationTime)
                            .ToDictionary(x => x.Key, x => x.Value.Select(x => new SatelliteData(x.Prn, x.Selected)).ToList());
                    foreach (var satelliteType in initialSatellites)
                    {
                        // Each satellite becomes a change at time 0 on the start entry, keyed by
                        // its constellation.
                        satelliteType.Value.ForEach(x => start.AddSatelliteChange(new SatelliteTimelineChange(satelliteType.Key, x.Prn, x.Selected, 0)));
                    }
                }
            }
        }

        private TimelineEntry AddAtElapsedTime(TimelineEntry? entry, double elapsedTime)
        {
            // Times are kept to one decimal, for example 2.46 becomes 2.5, so equal keys compare
            // equal below.
            elapsedTime = Math.Round(elapsedTime, 1);
            // Appending at the end is the default when no later time or waypoint entry is found.
            var index = Math.Max(0, EditedScenario.SimulationTimeline.Count);
            for (int i = 0; i < EditedScenario.SimulationTimeline.Count; i++)
            {
                // When an entry with the same time exists it is returned, and any entry passed in
                // is not inserted.
                if (EditedScenario.SimulationTimeline[i].ElapsedTime == elapsedTime)
                {
                    return EditedScenario.SimulationTimeline[i];
                }

                // The scan stops at the first later time or the first waypoint entry, so a new
                // time goes after all earlier times and before any waypoint entry.
                if (EditedScenario.SimulationTimeline[i].ElapsedTime is null || EditedScenario.SimulationTimeline[i].ElapsedTime > elapsedTime)
                {
                    // Example: with [0, 5, wp3], adding 2.5 stops at 5 (index 1), giving [0, 2.5,
                    // 5, wp3].
                    index = i;
                    break;
                }
            }

            entry ??= new TimelineEntry(elapsedTime);
            EditedScenario.SimulationTimeline.Insert(index, entry);
            return entry;
        }

        private TimelineEntry AddAtWaypoint(TimelineEntry? entry, int waypointID)
        {
            if (waypointID <= 1) // For some reason waypointID is 1 based not 0 based.
            {
                // The time-0 entry is returned or created instead of a waypoint entry.
                return AddAtElapsedTime(entry, 0);
            }

            var index = EditedScenario.SimulationTimeline.Count;
            // The scan walks back from the end through waypoint entries. It stops after the last
            // time entry or after the first smaller waypoint. Example: [0, wp2, wp5] plus 4 stops
            // at wp2 (index 2), giving [0, wp2, wp4, wp5].
            for (int i = EditedScenario.SimulationTimeline.Count - 1; i >= 0; i--)
            {
                if (EditedScenario.SimulationTimeline[i].ElapsedTime is not null)
                {
                    index = i + 1;
                    break;
                }

                if (EditedScenario.SimulationTimeline[i].WaypointID == waypointID)
                {
                    // An existing entry for this waypoint is returned unchanged.
                    return EditedScenario.SimulationTimeline[i];
                }

                if (EditedScenario.SimulationTimeline[i].WaypointID < waypointID)
                {
                    index = i + 1;
                    break;
                }
            }

            entry ??= new TimelineEntry(waypointID);
            EditedScenario.SimulationTimeline.Insert(index, entry);
            return entry;
        }

        protected override void OnSimulationModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            base.OnSimulationModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                // A swapped-in scenario gets its own time-0 seed if its timeline is empty.
                case nameof(SimulationModel.EditedScenario):
                case nameof(SimulationModel.LoadedScenario):
                    AddTimelineIfEmpty();
                    break;
            }
        }

        protected override void OnEditedScenarioPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            base.OnEditedScenarioPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(Scenario.FilePath):
                case nameof(Scenario.IsDirty):
                case nameof(Scenario.SimulationTimeline):
                case nameof(Scenario.Constellations):
                case nameof(Scenario.Locations):
                case nameof(Scenario.ElevationMask):
                case nameof(Scenario.TrueHorizon):
                case nameof(Scenario.AltitudeDatum):
                case nameof(Scenario.TrajectoryType):
                case nameof(Scenario.TrajectoryFilePath):
                case nameof(Scenario.StartDateTime):
                    // Each listed change re-runs the seeding check. It acts only on an empty
                    // timeline, so, for example, adding the first location to an empty scenario
                    // seeds the time-0 entry.
                    AddTimelineIfEmpty();
                    break;
            }
        }
    }
}
