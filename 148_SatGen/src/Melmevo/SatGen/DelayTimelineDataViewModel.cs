using System;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;

namespace Melmevo.SatGen
{
    //Class for extending Start/End Delay timeline data view model with additional properties and functions
    internal class DelayTimelineDataViewModel : TimelineItemViewModel
    {
        #region Constructors

        public DelayTimelineDataViewModel(DelayKind delay, TimeSpan delayTime, ScenarioRouteViewModel2 routeCalculationService, SimulationTimelineViewModel timelineService)
        {
            // DelayKind.Start marks a start delay and DelayKind.End an end delay.
            IsStartDelay = (delay == DelayKind.Start);
            IsEndDelay = (delay == DelayKind.End);
            if (IsStartDelay)
            {
                // A start delay always sits at elapsed time 0.
                ElapsedTime = 0;//elapsed time is always zero because positionAlongRoute is 0 at the start of simulation
                IsStartOfSimulation = true;
            }
            else if (IsEndDelay)
            {
                // An end delay sits at the end of the route time.
                ElapsedTime = timelineService.RouteTime;
                IsEndOfSimulation = true;
            }

            //Simulation time
            SimulationTime = routeCalculationService.ToSimulationTime(ElapsedTime);

            //Data Description
            SatellitesChanged = false;
            // Anything that is not a start delay gets the end header.
            HeaderDisplayText = ViewModelLocator.Localisation.GetString(IsStartDelay ? "StartDelayTimelineHeader" : "EndDelayTimelineHeader");
            DescriptionDisplayText = UpdateDescription(delayTime);
        }

        #endregion Constructors

        #region Properties

        public bool IsStartDelay { get; }
        public bool IsEndDelay { get; }

        #endregion Properties

        #region Methods

        private string UpdateDescription(TimeSpan delayTime)
        {
            // Uses the prefix and full unit names, e.g. 90 s gives 1 minute, 30 seconds after the
            // prefix.
            return FormatDuration(delayTime, true, false);
        }

        #endregion Methods

        #region Enumerations

        /// <summary>
        /// Used by WaypointTimelineItemViewModel to pick between the start and end entries.
        /// </summary>
        internal enum TimelineItemPosition
        {
            Waypoint,
            Start,
            End
        }

        internal enum DelayKind
        {
            End,
            Start
        }

        #endregion Enumerations
    }
}
