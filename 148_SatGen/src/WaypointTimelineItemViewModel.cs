/*
 * Builds the timeline row for a route location at a given position. Waypoint makes a
 * start-of-simulation row at elapsed time 0, Start makes an end-of-simulation row at the scenario
 * length, and End sets neither. The constructor first sets the times and the satellite-change
 * count looked up in the timeline service, then builds the header, description and state text from
 * them.
 */
using System;
using System.Collections.Generic;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using ViewModelLocator = Melmevo.SatGen.ViewModelLocator;

//Class for extending Start Waypoint data timeline view model with additional properties and functions
internal class WaypointTimelineItemViewModel : LocationTimelineDataViewModel
{
	public WaypointTimelineItemViewModel(MapLocation location, DelayTimelineDataViewModel.TimelineItemPosition position, Scenario scenario, ScenarioRouteViewModel2 routeCalculationService, RouteMapViewModel locationViewModelService, SimulationTimelineViewModel timelineService) : base(location, scenario, routeCalculationService, locationViewModelService, timelineService)
	{
		WaypointID = location.ID;
		ShowWaypointID = false;

		// Waypoint maps to the start of the simulation and Start to its end; for End both flags
		// stay false and ElapsedTime stays null, so SimulationTime is computed from 0.
		IsStartOfSimulation = position == DelayTimelineDataViewModel.TimelineItemPosition.Waypoint;
		IsEndOfSimulation = position == DelayTimelineDataViewModel.TimelineItemPosition.Start;

		int satelliteChangeCount = 0;
		if (position == DelayTimelineDataViewModel.TimelineItemPosition.Waypoint)
		{
			ElapsedTime = 0;
			// A missing timeline entry counts as 0 changes.
			satelliteChangeCount = timelineService.GetEntryAtWaypoint(WaypointID.Value)?.SatelliteChanges.Count ?? 0;
		}
		else if (position == DelayTimelineDataViewModel.TimelineItemPosition.Start)
		{
			ElapsedTime = scenario.SimulationLength.TotalSeconds;
			satelliteChangeCount = timelineService.GetEntryAtElapsedTime(ElapsedTime.Value)?.SatelliteChanges.Count ?? 0;
		}

		SimulationTime = routeCalculationService.ToSimulationTime(ElapsedTime.GetValueOrDefault());

		// Rows built for Start are not selectable; Waypoint and End rows stay selectable.
		CanSelect = position != DelayTimelineDataViewModel.TimelineItemPosition.Start;

		IsSelected = false;

		// Must be set before GetSatelliteChangesText runs, since that returns empty text while
		// SatellitesChanged is false.
		SatellitesChanged = satelliteChangeCount > 0;

		HeaderDisplayText = UpdateHeader(position);
		DescriptionDisplayText = UpdateDescription(position, scenario);
		StateDisplayText = GetSatelliteChangesText(satelliteChangeCount);
	}

	#region Private Methods

	//Build Timeline header
	private string UpdateHeader(DelayTimelineDataViewModel.TimelineItemPosition position)
	{
		string[] strings = Array.Empty<string>();

		// The start row omits the elapsed time, which is 0 there.
		string simTimeString = FormatSimulationTime(!IsStartOfSimulation);
		string simDateString = SimulationTime.ToShortDateString();

		if (position == DelayTimelineDataViewModel.TimelineItemPosition.Waypoint)
		{
			string headerString = string.Format(ViewModelLocator.Localisation.GetString("StartDelayTimelineHeader"), simTimeString);
			strings = new string[]
			{
				headerString, simDateString
			};
		}
		else if (position == DelayTimelineDataViewModel.TimelineItemPosition.Start)
		{
			string headerString = string.Format(ViewModelLocator.Localisation.GetString("EndDelayTimelineHeader"), simTimeString);
			strings = new string[]
			{
				headerString
			};
		}

		return JoinLines(strings);
	}


	//Build Timeline Description
	private string UpdateDescription(DelayTimelineDataViewModel.TimelineItemPosition position, Scenario scenario)
	{
		string[] strings = Array.Empty<string>();

		if (position == DelayTimelineDataViewModel.TimelineItemPosition.Waypoint)
		{
			// Only the Waypoint row gets a description: the scenario length in full unit names
			// without the prefix; other positions return empty text.
			string length = string.Format(ViewModelLocator.Localisation.GetString("Timeline_DurationText"), FormatDuration(scenario.SimulationLength, false, false));

			strings = new string[]
			{
				length
			};
		}

		return JoinLines(strings);
	}

	#endregion
}
