/*
 * Backs the timeline view. It exposes the selected time both as seconds and as an absolute date,
 * plus the row list held by the timeline service. Row commands become calls on the timeline, route
 * and map services. Time changes are written into the timeline service, and this class raises UI
 * notifications for the values derived from it. Route changes and some timeline service property
 * changes are relayed to the UI, and both subscriptions are removed in DisposeVM.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight.CommandWpf;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using ViewModelLocator = Melmevo.SatGen.ViewModelLocator;

/// <summary>
/// A specialised <see cref="ScenarioEditorViewModel"/> that controls the state of the timeline component.
/// </summary>
internal class TimelineViewModel : ScenarioEditorViewModel
{
    #region Fields

    /// <summary>
    /// The route and timeline services are also event sources, so DisposeVM must unsubscribe from
    /// them.
    /// </summary>
    private readonly ScenarioRouteViewModel2 _routeCalculationService;
    private readonly SimulationTimelineViewModel _timelineService;
    private readonly RouteMapViewModel _locationViewModelService;

    #endregion Fields

    #region Constructors

    public TimelineViewModel(Melmevo.SatGen.Core.SimulationModel simulationModel, ScenarioRouteViewModel2 routeCalculationService, SimulationTimelineViewModel timelineService, RouteMapViewModel locationViewModelService) : base(simulationModel)
    {
        _routeCalculationService = routeCalculationService;
        _timelineService = timelineService;
        _locationViewModelService = locationViewModelService;

        ResetElapsedTimeCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ResetElapsedTime);

        SelectTimelineDataCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<TimelineItemViewModel>(SelectTimelelineData, CanSelectTimelineData);

        CreateWaypointCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<TimelineItemViewModel>(CreateWaypoint, CanCreateWaypoint);
        EditWaypointCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<TimelineItemViewModel>(EditWaypoint, CanEditWaypoint);
        DeleteWaypointCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<TimelineItemViewModel>(DeleteWaypoint, CanDeleteWaypoint);

        // Editing satellites shares the selection guard because EditSatellites starts by selecting
        // the row.
        EditSatellitesCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<TimelineItemViewModel>(EditSatellites, CanSelectTimelineData);
        ResetSatelliteChangesCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand<TimelineItemViewModel>(ResetSatelliteChanges, CanResetSatelliteChanges);

        // These handlers keep this view model referenced by the services until DisposeVM removes
        // them.
        routeCalculationService.RouteChanged += RouteCalculationService_RouteChanged;
        timelineService.PropertyChanged += TimelineService_PropertyChanged;
    }

    #endregion Constructors

    #region Properties

    #region Position Data

    //Position Time functions
    public double SelectedElapsedTime
    {
        // No selection reads as 0 seconds.
        get => _timelineService.SelectedElapsedTime.GetValueOrDefault();
        set
        {
            // Unlike the PositionTime setter, the value is passed on without clamping; both names
            // are raised because PositionTime reads the same selection.
            _timelineService.SetSelectedTime(value);

            //Force the dependent properties to update
            OnPropertyChangedUI(nameof(SelectedElapsedTime));
            OnPropertyChangedUI(nameof(PositionTime));
        }
    }

    public DateTime PositionTime
    {
        get => _timelineService.PositionTime;
        set
        {
            // Converts the absolute time to seconds after the scenario start and clamps it to
            // 0..RouteDuration. Example: start 10:00:00, route 600 s, value 10:12:00 gives 720 s,
            // clamped to 600; value 09:59:00 gives -60, clamped to 0.
            var newTime = Math.Max(0, Math.Min((value - EditedScenario.SimulationTime).TotalSeconds, RouteDuration));
            _timelineService.SetSelectedTime(newTime);

            //Force the dependent properties to update
            OnPropertyChangedUI(nameof(PositionTime));
            OnPropertyChangedUI(nameof(SelectedElapsedTime));
        }
    }

    public double RouteDuration => _timelineService.RouteTime;
    #endregion

    //Access to timeline table data
    public List<TimelineItemViewModel> TimelineData => _timelineService.TimelineData;

    #endregion Properties

    #region Commands

    public RelayCommand ResetElapsedTimeCommand { get; }

    public RelayCommand<TimelineItemViewModel> SelectTimelineDataCommand { get; }
    public RelayCommand<TimelineItemViewModel> CreateWaypointCommand { get; }
    public RelayCommand<TimelineItemViewModel> EditWaypointCommand { get; }
    public RelayCommand<TimelineItemViewModel> DeleteWaypointCommand { get; }
    public RelayCommand<TimelineItemViewModel> EditSatellitesCommand { get; }
    public RelayCommand<TimelineItemViewModel> ResetSatelliteChangesCommand { get; }

    #endregion Commands

    #region Command Actions

    private void ResetElapsedTime()
    {
        // Passes null instead of a time; SelectedElapsedTime reads a null selection as 0.
        _timelineService.SetSelectedTime(null);
    }

    //Set current elapsed time
    private bool CanSelectTimelineData(TimelineItemViewModel timelineEntry) => timelineEntry?.CanSelect ?? false;
    /// <summary>
    /// Order matters: WaypointTimelineItemViewModel derives from LocationTimelineDataViewModel. A
    /// waypoint row with a positive elapsed time only sets the time, while one at 0 or with no time
    /// falls to the map selection. A null ElapsedTime compares as false.
    /// </summary>
    private void SelectTimelelineData(TimelineItemViewModel timelineEntry)
    {
        //Update elapsed time
        if (timelineEntry is WaypointTimelineItemViewModel && (timelineEntry.ElapsedTime > 0))
        {
            _timelineService.SetSelectedTime(timelineEntry.ElapsedTime);
            return;
        }

        //Select the waypoint on the map
        if ((timelineEntry is LocationTimelineDataViewModel locationViewModel) && locationViewModel.WaypointID.HasValue)
        {
            // Rows are matched to map markers by WaypointID; if no marker matches, nothing is
            // selected and the selected time stays as it was.
            MapLocationViewModel _locationViewModel = _locationViewModelService.Locations.FirstOrDefault(x => x.MarkerID == locationViewModel.WaypointID);
            if (_locationViewModel != null)
            {
                _locationViewModelService.SelectLocation(_locationViewModel, false, false, true);
            }
            return;
        }

        // Any other row, such as delay and data rows, moves the selected time to its elapsed time,
        // which may be null.
        _timelineService.SetSelectedTime(timelineEntry.ElapsedTime);
    }

    //Waypoints
    private bool CanCreateWaypoint(TimelineItemViewModel timelineEntry)
    {
        // Only plain data rows can start a waypoint; location, waypoint and delay rows fail the
        // type check.
        return timelineEntry?.CanSelect == true && timelineEntry is TimelineDataViewModel;
    }

    private void CreateWaypoint(TimelineItemViewModel timelineEntry)
    {
        if ((timelineEntry is TimelineDataViewModel _timelineEntry) && _timelineEntry.ElapsedTime.HasValue)
        {
            // The action only centers the map on the row's time; rows without an elapsed time do
            // nothing.
            _timelineService.CenterMapOnElapsedTime(_timelineEntry.ElapsedTime.Value);
        }
    }

    private bool CanEditWaypoint(TimelineItemViewModel timelineEntry)
    {
        // Any selectable row enables the command, but EditWaypoint acts only on location rows with
        // a WaypointID whose marker exists.
        return timelineEntry?.CanSelect == true;
    }

    private void EditWaypoint(TimelineItemViewModel timelineEntry)
    {
        if ((timelineEntry is LocationTimelineDataViewModel locationViewModel) && locationViewModel.WaypointID.HasValue)
        {
            MapLocationViewModel _locationViewModel = _locationViewModelService.Locations.FirstOrDefault(x => x.MarkerID == locationViewModel.WaypointID);
            if (_locationViewModel != null)
            {
                // Differs from the call in SelectTimelelineData only in the first two flags, which
                // are true here.
                _locationViewModelService.SelectLocation(_locationViewModel, true, true, true);
                return;
            }
        }
    }

    private bool CanDeleteWaypoint(TimelineItemViewModel timelineEntry)
    {
        // Enabled for any selectable row; DeleteWaypoint ignores rows that are not location rows
        // with a WaypointID.
        return timelineEntry?.CanSelect == true;
    }

    private void DeleteWaypoint(TimelineItemViewModel timelineEntry)
    {
        if ((timelineEntry is LocationTimelineDataViewModel locationViewModel) && locationViewModel.WaypointID.HasValue)
        {
            // Removal is by marker ID, the same key the map lookups match against WaypointID.
            _locationViewModelService.RemoveLocationByMarkerId(locationViewModel.WaypointID.Value);
        }
    }

    //Satellite changes
    private void EditSatellites(TimelineItemViewModel timelineEntry)
    {
        // Selecting first moves the timeline or map to the row before the satellites tab is shown.
        SelectTimelelineData(timelineEntry);
        ContextTabsViewModel _satelliteChangesViewModel = ViewModelLocator.Get<ContextTabsViewModel>();
        _satelliteChangesViewModel.SelectContextTab(_satelliteChangesViewModel.SatellitesViewModel);
    }

    /// <summary>
    /// Returns false for a null row, a row with WaypointID 1, or a row at elapsed time 0. A null
    /// WaypointID reads as 0, so rows without one pass this check. The waypoint lookup then takes
    /// precedence over the elapsed-time lookup, and the command is enabled only when the timeline
    /// service has an entry for that key.
    /// </summary>
    private bool CanResetSatelliteChanges(TimelineItemViewModel timelineEntry)
    {
        //Satellite changes can be reset where the timeline holds an entry for the waypoint or the elapsed time
        if (timelineEntry == null || timelineEntry.WaypointID.GetValueOrDefault() == 1 || timelineEntry.ElapsedTime == 0)
        {
            return false;
        }

        if (timelineEntry.WaypointID.HasValue)
        {
            return _timelineService.GetEntryAtWaypoint(timelineEntry.WaypointID.Value) != null;
        }

        if (timelineEntry.ElapsedTime.HasValue)
        {
            return _timelineService.GetEntryAtElapsedTime(timelineEntry.ElapsedTime.Value) != null;
        }

        return false;
    }

    private void ResetSatelliteChanges(TimelineItemViewModel timelineEntry)
    {
        // Uses the same key order as CanResetSatelliteChanges, so it removes the entry that check
        // found.
        TimelineEntry entry = null;
        if (timelineEntry.WaypointID.HasValue)
        {
            entry = _timelineService.GetEntryAtWaypoint(timelineEntry.WaypointID.Value);
        }
        else if (timelineEntry.ElapsedTime.HasValue)
        {
            entry = _timelineService.GetEntryAtElapsedTime(timelineEntry.ElapsedTime.Value);
        }

        _timelineService.RemoveEntry(entry);
    }

    #endregion Command Actions

    #region Event Handlers

    /// <summary>
    /// React to a route change.
    /// </summary>
    /// <param name="sender">The route calculation service.</param>
    /// <param name="args">Additional information about the route change.</param>
    private void RouteCalculationService_RouteChanged(object sender, RouteChangedEventArgs args)
    {
        // These values depend on the route, so the UI is told to re-read them; IsReadOnly is
        // raised by name.
        OnPropertyChangedUI("IsReadOnly");
        OnPropertyChangedUI(nameof(PositionTime));
        OnPropertyChangedUI(nameof(RouteDuration));
    }

    //Update when timelineService properties change
    private void TimelineService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only these names are relayed; other timeline service property changes are not forwarded
        // by this handler.
        if (e.PropertyName == "BluesskyDataUpdated")
        {
            OnPropertyChangedUI("BluesskyDataUpdated");
            OnPropertyChangedUI("BluesskyDataChangeDescription");
        }
        else if (e.PropertyName == "ActiveSatelliteCount")
        {
            OnPropertyChangedUI("ActiveSatelliteCount");
        }
    }

    //Update dependent properties when a base property changes.
    protected override void InternalPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The base handler runs first, then the names that depend on SelectedPortVoltage are
        // raised.
        base.InternalPropertyChanged(sender, e);

        if (e.PropertyName == "SelectedPortVoltage")
        {
            OnPropertyChangedUI("BluesskyDataChangeDescription");
            OnPropertyChangedUI("PowerConsumptionDesc");
            OnPropertyChangedUI("RFInput_PowerText");
        }
    }

    #endregion Event Handlers

    #region Cleanup

    protected override void DisposeVM()
    {
        // Removing both handlers drops the services' references to this view model.
        _timelineService.PropertyChanged -= TimelineService_PropertyChanged;
        _routeCalculationService.RouteChanged -= RouteCalculationService_RouteChanged;

        base.DisposeVM();
    }

    #endregion Cleanup
}
