using System.Linq;
using Melmevo.SatGen.Core;

namespace Melmevo.SatGen
{
    internal partial class TimelineDataViewModel
    {
        /// <summary>
        /// A timeline entry at a time: its satellite changes, or (temporary) the free time selected on the route,
        /// where an entry can be added.
        /// </summary>
        public TimelineDataViewModel(TimelineEntry entry, Scenario scenario, ScenarioRouteViewModel2 routeCalculationService, SimulationTimelineViewModel timelineService, bool isTemporary)
        {
            ElapsedTime = entry.ElapsedTime;
            WaypointID = entry.WaypointID;
            SimulationTime = routeCalculationService.ToSimulationTime(entry.ElapsedTime);
            SatellitesChanged = entry.SatelliteChanges.Any();
            CanAdd = isTemporary;

            HeaderDisplayText = FormatSimulationTime();
            DescriptionDisplayText = UpdateDescription(scenario, routeCalculationService, timelineService);
        }
    }
}
