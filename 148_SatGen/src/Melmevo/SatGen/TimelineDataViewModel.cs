/*
 * Builds the description for a dynamic timeline row at its elapsed time. An invalid row gets a
 * single invalid-data line. An addable row gets the position computed by the route service plus
 * the visible-satellite count from the timeline service, joined by JoinLines.
 */
using System;
using System.Collections.Generic;
using Melmevo.SatGen.Core;

namespace Melmevo.SatGen
{
    //Class for extending the data timeline view model with additional properties and functions
    internal partial class TimelineDataViewModel : TimelineItemViewModel
    {
        #region Constructors

        protected TimelineDataViewModel()
        {
        }

        #endregion Constructors

        #region Properties

        public bool CanAdd { get; }

        #endregion Properties

        #region Private Methods

        private string UpdateDescription(Scenario scenario, ScenarioRouteViewModel2 routeCalculationService, SimulationTimelineViewModel timelineService)
        {
            string[] strings = Array.Empty<string>();

             if( !IsValid)
             {
                 strings = new[] { ViewModelLocator.Localisation.GetString("Timeline_InvalidData") };
             }
             else if (CanAdd) //Only need to display data for dynamic timeline entries
             {
                string satelliteChangesDescriptor = ViewModelLocator.Localisation.GetString("TimelineData_SatellitesChanged");
                string velocity = string.Empty;
                string altitude = string.Empty;
                string satregisters = string.Empty;

                // A null elapsed time is treated as 0 seconds, the start of the route.
                double elapsedTime = ElapsedTime.GetValueOrDefault();
                PositionAlongRoute position = routeCalculationService.ComputeLocationAtTime(elapsedTime);
                // The visible-satellite count is pushed into the position before
                // ActiveSatelliteCount is read for the satellite text.
                position.UpdateActiveSatelliteCount(timelineService.CountVisibleSatellites(elapsedTime));

                velocity = string.Format(ViewModelLocator.Localisation.GetString("Timeline_Velocity"), Math.Round(position.Velocity, 2));
                altitude = string.Format(ViewModelLocator.Localisation.GetString("Timeline_Altitude"), Math.Round(position.Location.Altitude, 2));

                // The second format argument depends on whether the count is exactly 1; a null
                // count reads as 0 here and takes the non-empty text.
                satregisters = string.Format(ViewModelLocator.Localisation.GetString("Timeline_SatelliteData"), position.ActiveSatelliteCount, (position.ActiveSatelliteCount.GetValueOrDefault() == 1 ? string.Empty : " register in Code Simulatorfile mode"));

                // The Environment.NewLine entries are not empty, so JoinLines keeps them and
                // splits the output into separate groups at those points.
                strings = new[] { satelliteChangesDescriptor, Environment.NewLine, velocity, altitude, Environment.NewLine, satregisters };
             }

            return JoinLines(strings);
        }

        #endregion
    }
}
