/*
 * Builds a timeline row for a map location. The constructor clears the three display texts, marks
 * the row valid and hides the waypoint ID. UpdateDescription can render the inbound route's target
 * speed and routing mode as lines through the shared JoinLines helper.
 */
using Melmevo.MapsLibrary;
using Melmevo.SatGen.Core;
using System;

namespace Melmevo.SatGen
{
    //Class for extending Location data timeline view model with additional properties and functions
    internal class LocationTimelineDataViewModel : TimelineItemViewModel
    {
        #region Fields

        /// <summary>
        /// When true, UpdateDescription skips the route details and returns an empty string.
        /// </summary>
        private readonly bool _isInvalid;

        #endregion

        #region Constructors

        public LocationTimelineDataViewModel(MapLocation location, Scenario scenario, ScenarioRouteViewModel2 routeCalculationService, RouteMapViewModel locationViewModelService, SimulationTimelineViewModel timelineService)
        {
            HeaderDisplayText = string.Empty;
            DescriptionDisplayText = string.Empty;
            StateDisplayText = string.Empty;

            IsValid = true;
            ShowWaypointID = false;
        }

        #endregion

        #region Properties

        public bool ShowWaypointID { get; protected set; }

        #endregion

        #region Private Methods

        private string UpdateDescription(MapLocation location)
        {
            string[] strings = Array.Empty<string>();

            //Invalid data for waypoint -> do not show any text
            if (!_isInvalid)
            {
                string velocity = string.Format(ViewModelLocator.Localisation.GetString("Timeline_TargetSpeed"), location.InboundRoute.TargetSpeed);
                // The routing mode value is appended to a fixed key prefix, so each mode needs a
                // matching localisation entry.
                string routingType = ViewModelLocator.Localisation.GetString($"MapLocationViewModel_RoutingMode_{location.InboundRoute.RoutingMode}");

                strings = new[] { velocity, routingType };
            }

            return JoinLines(strings);
        }

        #endregion
    }
}
