/*
 * Keeps a scenario's satellite timeline in step with the route map, the waypoint overview and a
 * running output. UpdateTimeline builds TimelineData from the scenario's timeline entries, its
 * locations, the start and end delays and the selected time, and SetSelectedTime rounds and clamps
 * that selected time to the route. Edits to entries go to TimelineService, and route or scenario
 * changes schedule GenerateRoute on a CoefficientTimer, which stores visible-satellite counts at
 * sampled route positions. While an output runs, each progress callback applies the next due
 * TimelineData item to the SatelliteGroups, using timeSinceStartIndex, which OutputStarted resets.
 * Handlers attached in the constructor are detached in DisposeVM.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Melmevo.Gnss;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Constellation = Melmevo.Gnss.SatGen.Constellation;
using ViewModelLocator = Melmevo.SatGen.ViewModelLocator;

internal partial class SimulationTimelineViewModel : ScenarioEditorViewModel
{
    /// <summary>
    /// Route source: maps elapsed seconds to simulation time and to positions along the route, and
    /// supplies the satellites predicted at a time.
    /// </summary>
    private readonly ScenarioRouteViewModel2 mapVM;

    /// <summary>
    /// Holds the map locations and the selected waypoint marker; its selection feeds
    /// SelectedElapsedTime through WaypointOverviewVM_LocationSelected.
    /// </summary>
    private readonly RouteMapViewModel waypointOverviewVM;

    private readonly OutputViewModel outputBlockVM;

    /// <summary>
    /// Stores and edits the timeline entries; this class only forwards entry operations to it.
    /// </summary>
    private readonly TimelineService timelineService;

    /// <summary>
    /// Runs GenerateRoute; Schedule is called after route or scenario changes and StopAsync from
    /// CancelRouteRefresh.
    /// </summary>
    private readonly CoefficientTimer routeGeneraterTaskRunner;

    /// <summary>
    /// Null means no time is picked, which the rest of the class treats like the route start (0).
    /// </summary>
    private double? selectedElapsedTime;

    /// <summary>
    /// Ordered as start-delay items, then the other items sorted by elapsed time, then end-delay
    /// items; rebuilt by UpdateTimeline.
    /// </summary>
    private List<TimelineItemViewModel> timelineData;

    /// <summary>
    /// True only while SetSelectedTime runs, so a location-selected event raised as a side effect
    /// does not call back into SetSelectedTime.
    /// </summary>
    private bool isSelectingElapsedTime;

    /// <summary>
    /// Position in TimelineData of the next item to apply during an output run.
    /// </summary>
    private int timeSinceStartIndex;

    private BindingList<SatelliteGroup> satelliteGroups;

    public SimulationTimelineViewModel(SimulationModel editedModel, ScenarioRouteViewModel2 mapVM, RouteMapViewModel waypointOverviewVM, OutputViewModel outputBlockVM, TimelineService timelineService) : base(editedModel)
    {
        this.mapVM = mapVM;
        this.waypointOverviewVM = waypointOverviewVM;
        this.outputBlockVM = outputBlockVM;
        this.timelineService = timelineService;

        // The timer's only action is GenerateRoute, which receives a cancellation source to check
        // between positions.
        routeGeneraterTaskRunner = new CoefficientTimer(StringLookup.LookupString(32096), ResourceArrays.GetDouble(9), new CoefficientTimer.TimedAction(GenerateRoute, null), null, null, null);

        timelineData = new List<TimelineItemViewModel>();
        satelliteGroups = new BindingList<SatelliteGroup>();

        mapVM.RouteChanged += MapVM_RouteChanged;
        waypointOverviewVM.MapChanged += WaypointOverviewVM_MapChanged;
        waypointOverviewVM.LocationSelected += WaypointOverviewVM_LocationSelected;
        outputBlockVM.OutputStarted += outputBlockVM_OutputStarted;
        outputBlockVM.OutputBeforeProgress += outputBlockVM_BeforeProgress;
        outputBlockVM.OutputCompleted += outputBlockVM_OutputCompleted;
        outputBlockVM.OutputError += outputBlockVM_OutputError;
    }

    public event EventHandler<TimedMapLocationEventArgs> SelectedTimeChanged;

    public event EventHandler TimelineUpdated;

    /// <summary>
    /// Setting an equal value raises nothing; a new value also notifies PositionTime, which is
    /// derived from it.
    /// </summary>
    public double? SelectedElapsedTime
    {
        get
        {
            return selectedElapsedTime;
        }

        private set
        {
            if(value == selectedElapsedTime)
            {
                return;
            }

            selectedElapsedTime = value;
            OnPropertyChangedUI(nameof(SelectedElapsedTime), InvokeMode.SynchronousInvoke);
            OnPropertyChangedUI(nameof(PositionTime), InvokeMode.SynchronousInvoke);
        }
    }

    public DateTime PositionTime
    {
        get
        {
            return mapVM.ToSimulationTime(SelectedElapsedTime);
        }
    }

    public double RouteTime
    {
        get
        {
            // Time of the last route position rounded to one decimal, e.g. 123.46 gives 123.5;
            // SetSelectedTime clamps to this value.
            return Math.Round(simulation.EditedRoutePositions.LastOrDefault().Time, 1);
        }
    }

    public List<TimelineItemViewModel> TimelineData
    {
        get
        {
            return timelineData;
        }

        private set
        {
            timelineData = value;
            OnPropertyChangedUI(nameof(TimelineData), InvokeMode.SynchronousInvoke);
        }
    }

    public BindingList<SatelliteGroup> SatelliteGroups
    {
        get
        {
            return satelliteGroups;
        }

        // The collection is replaced as a whole rather than cleared, so bindings pick up the new
        // instance.
        private set
        {
            if (value == satelliteGroups)
            {
                return;
            }

            satelliteGroups = value;
            OnPropertyChangedUI(StringLookup.LookupString(32206), InvokeMode.SynchronousInvoke);
        }
    }

    /// <summary>
    /// Pass refresh as false when adding several changes, then call ForceTimelineRefresh once
    /// afterwards.
    /// </summary>
    public void AddChangeAtElapsedTime(double elapsedTime, SatelliteTimelineChange timelineChange, bool refresh = true)
    {
        timelineService.AddAtElapsedTime(elapsedTime).AddSatelliteChange(timelineChange);

        if (refresh)
        {
            timelineService.RefreshTimeline();
        }
    }

    /// <summary>
    /// Same as AddChangeAtElapsedTime, but the entry is keyed by waypoint ID, so it follows the
    /// waypoint when the route timing changes.
    /// </summary>
    public void AddChangeAtWaypoint(int waypointID, SatelliteTimelineChange timelineChange, bool refresh = true)
    {
        timelineService.AddAtWaypoint(waypointID).AddSatelliteChange(timelineChange);

        if (refresh)
        {
            timelineService.RefreshTimeline();
        }
    }

    public void CancelRouteRefresh()
    {
        routeGeneraterTaskRunner?.StopAsync();
    }

    /// <summary>
    /// Builds one list per constellation from the map's satellites at that time, each starting with
    /// its observed selected state and attenuation 0. It then applies every timeline entry at or
    /// before the time, in timeline order, so the last applicable change to a satellite wins.
    /// Example: entries at 10 s disabling PRN 5 and at 20 s enabling it give disabled at 15 s and
    /// enabled at 25 s.
    /// </summary>
    public Dictionary<ConstellationType, List<SatelliteAtPositionViewModel>> GetSatellitesAtPosition(double? elapsedTime = null)
    {
        // Falls back to the selected time, then to 0 when nothing is selected.
        elapsedTime = elapsedTime ?? SelectedElapsedTime ?? 0;
        var time = mapVM.ToSimulationTime(elapsedTime);

        var ret = mapVM.GetSatellites(time).ToDictionary(pair => pair.Key, pair => pair.Value.Select(obs => new SatelliteAtPositionViewModel(new SatelliteTimelineChange(pair.Key, obs.Prn, obs.Selected, 0), obs)).ToList());

        // Apply the timeline changes up to the given time to the predicted/calculated satellites.
        foreach (var entry in EditedScenario.SimulationTimeline.ToList())
        {
            // Waypoint-keyed entries take their time from the matching TimelineData item; with no
            // match they count as time 0 and always apply.
            double entryTime = entry.ElapsedTime ?? TimelineData.FirstOrDefault(t => t.WaypointID == entry.WaypointID)?.ElapsedTime ?? 0;
            if (entryTime > elapsedTime)
            {
                continue;
            }

            foreach (var change in entry.SatelliteChanges.ToList())
            {
                // Changes for a constellation or PRN not in the predicted set are skipped.
                if (ret.TryGetValue(change.ConstellationType, out var satellitesAtPosition))
                {
                    var satellite = satellitesAtPosition.Find(test => test.Prn == change.Prn);

                    if (satellite != null)
                    {
                        satellite.Update(change.Selected, change.Attenuation);
                    }
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// A constellation counts only if the scenario has a signal type for it and one of its planned
    /// signals is 0 or a flag in that type. Example: with only GPS signals enabled, Galileo
    /// satellites add nothing. Satellites must be both visible and selected after timeline changes.
    /// </summary>
    public int CountVisibleSatellites(double elapsedTime)
    {
        var enabledConstellationTypes = new List<ConstellationType>();

        foreach (var signalList in SignalPlanner.GetAllSignals())
        {
            if(EditedScenario.Signals.TryGetValue(signalList.Key, out SignalType signalType) && signalList.Value.Any(x => x == 0 || signalType.HasFlag(x)))
            {
                enabledConstellationTypes.Add(signalList.Key);
            }
        }

        return GetSatellitesAtPosition(elapsedTime).Where(t => enabledConstellationTypes.Contains(t.Key)).SelectMany(x => x.Value).Count(y => y.IsVisible && y.Selected);
    }

    public TimelineEntry GetEntryAtElapsedTime(double elapsedTime)
    {
        return timelineService.GetAtElapsedTime(elapsedTime);
    }

    public TimelineEntry GetEntryAtWaypoint(int waypointID)
    {
        return timelineService.GetAtWaypoint(waypointID);
    }

    public void MoveEntryToElapsedTime(TimelineEntry item, double newElapsedTime)
    {
        timelineService.MoveToElapsedTime(item, newElapsedTime);
    }

    public void MoveEntryToWaypoint(TimelineEntry item, int waypointID)
    {
        timelineService.MoveToWaypoint(item, waypointID);
    }

    public void ForceTimelineRefresh()
    {
        timelineService.RefreshTimeline();
    }

    /// <summary>
    /// With no item given, the entry is taken from the current selection: the selected waypoint's
    /// marker ID, else the selected time. A missing or zero selected time removes nothing.
    /// </summary>
    public void RemoveEntry(TimelineEntry item = null)
    {
        if (item == null)
        {
            if (SelectedElapsedTime == null || SelectedElapsedTime == 0)
            {
                return;
            }

            if (waypointOverviewVM.SelectedLocation != null)
            {
                item = GetEntryAtWaypoint(waypointOverviewVM.SelectedLocation.MarkerID);
            }
            else
            {
                item = GetEntryAtElapsedTime(SelectedElapsedTime.Value);
            }
        }

        if (item != null)
        {
            timelineService.Remove(item);
        }
    }

    public void ResetTimeline()
    {
        timelineService.Reset();
    }

    /// <summary>
    /// Takes the first waypoint-backed location item later than the time and uses its waypoint ID
    /// minus one as the insert index, or 0 if there is none. Example: location items for waypoints
    /// 1 at 0 s and 2 at 40 s, with time 25 s, give index 1.
    /// </summary>
    public void CenterMapOnElapsedTime(double elapsedTime)
    {
        var location = mapVM.GetPositionAlongRoute(elapsedTime);

        int waypoint = 0;
        for (int i = 0; i < TimelineData.Count; i++)
        {
            if (TimelineData[i] is LocationTimelineDataViewModel location1)
            {
                if (location1.WaypointID.HasValue && location1.ElapsedTime > elapsedTime)
                {
                    waypoint = location1.WaypointID.Value - 1;
                    break;
                }
            }
        }

        waypointOverviewVM.InsertWaypoint(waypoint, location.Location, false);
    }

    /// <summary>
    /// toEnd backward clears the selection (route start), and toEnd forward selects RouteTime.
    /// Otherwise TimelineData is scanned in order: backward keeps the last item before the current
    /// time, forward takes the first item after it. Example: items at 0, 12 and 30 s with 12
    /// selected step back to 0 or forward to 30. A missing selection is treated as 0.
    /// </summary>
    public void StepSelection(bool forward, bool toEnd)
    {
        if (toEnd)
        {
            if (!forward)
            {
                SetSelectedTime(null);
            }
            else
            {
                SetSelectedTime(RouteTime);
            }
        }
        else
        {
            var elapsedTime = SelectedElapsedTime.GetValueOrDefault();
            TimelineItemViewModel target = null;
            foreach (var item in TimelineData)
            {
                if (!forward)
                {
                    if (item.ElapsedTime < elapsedTime)
                    {
                        target = item;
                        continue;
                    }
                }

                if (forward && item.ElapsedTime > elapsedTime)
                {
                    target = item;
                    break;
                }
            }
            if (target != null)
            {
                // For waypoint-backed items the marker is selected on the map instead, and this
                // method sets no time itself.
                if (target is LocationTimelineDataViewModel locationItem && locationItem.WaypointID.HasValue)
                {
                    MapLocationViewModel mapLocation = waypointOverviewVM.Locations.FirstOrDefault(l => l.MarkerID == locationItem.WaypointID);
                    if (mapLocation != null)
                    {
                        waypointOverviewVM.SelectLocation(mapLocation, false, false, true);
                    }

                    return;
                }

                SetSelectedTime(target.ElapsedTime);
            }
        }
    }

    /// <summary>
    /// A call without location arguments cancels the map's waypoint selection, so a free time is
    /// not left attached to an earlier waypoint.
    /// </summary>
    public void SetSelectedTime(double? elapsedTime, MapLocationEventArgs locationEventArgs = null)
    {
        this.isSelectingElapsedTime = true;
        if(locationEventArgs == null)
        {
            waypointOverviewVM.MapViewModel.CancelWaypointSelection();
        }

        // Rounded to 0.1 s, then clamped to 0..RouteTime. Example: 130.27 with RouteTime 120
        // becomes 130.3, then 120.
        SelectedElapsedTime = elapsedTime == null ? null : Math.Round(elapsedTime.Value, 1);

        if(SelectedElapsedTime != null)
        {
            SelectedElapsedTime = Math.Max(0, Math.Min(SelectedElapsedTime.Value, RouteTime));
        }

        // The timeline is rebuilt before the guard is cleared, so a selection change raised while
        // rebuilding is still ignored.
        UpdateTimeline();

        this.isSelectingElapsedTime = false;

        // Listeners get the final clamped value together with the originating location arguments,
        // if any.
        SelectedTimeChanged?.Invoke(this, new TimedMapLocationEventArgs(this.SelectedElapsedTime, locationEventArgs));
    }

    private void UpdateTimeline()
    {
        var timeline = EditedScenario.SimulationTimeline.ToList();

        var startItems = new List<TimelineItemViewModel>();
        // Delay items appear only when there is more than one location.
        if (EditedScenario.Locations.Count > 1 && EditedScenario.IsStartDelayEnabled)
        {
            startItems.Add(new DelayTimelineDataViewModel(DelayTimelineDataViewModel.DelayKind.Start, EditedScenario.StartDelay, mapVM, this));
        }

        var endItems = new List<TimelineItemViewModel>();
        if (EditedScenario.Locations.Count > 1 && EditedScenario.IsEndDelayEnabled)
        {
            endItems.Add(new DelayTimelineDataViewModel(DelayTimelineDataViewModel.DelayKind.End, EditedScenario.EndDelay, mapVM, this));
        }

        var items = new List<TimelineItemViewModel>();
        foreach (var entry in timeline)
        {
            // Entries at exactly time 0 are left out; waypoint-keyed entries with no elapsed time
            // still pass this check.
            if (entry == null || entry.ElapsedTime == 0)
            {
                continue;
            }

            bool added = false;
            if (entry.WaypointID.HasValue)
            {
                // An entry for a waypoint that no longer exists is still shown, but as a plain
                // timeline item.
                MapLocation location = EditedScenario.Locations.FirstOrDefault(l => l.ID == entry.WaypointID);
                if (location != null)
                {
                    items.Add(new LocationTimelineDataViewModel(location, EditedScenario, mapVM, waypointOverviewVM, this));
                    added = true;
                }
            }

            if (!added)
            {
                items.Add(new TimelineDataViewModel(entry, EditedScenario, mapVM, this, false));
            }
        }

        // A single location gets two items, one at the start and one at the end of the timeline.
        if (EditedScenario.Locations.Count == 1)
        {
            MapLocation location = EditedScenario.Locations[0];
            items.Add(new WaypointTimelineItemViewModel(location, DelayTimelineDataViewModel.TimelineItemPosition.Start, EditedScenario, mapVM, waypointOverviewVM, this));
            items.Add(new WaypointTimelineItemViewModel(location, DelayTimelineDataViewModel.TimelineItemPosition.End, EditedScenario, mapVM, waypointOverviewVM, this));
        }
        else
        {
            for (int i = 0; i < EditedScenario.Locations.Count; i++)
            {
                MapLocation location = EditedScenario.Locations[i];
                // Locations already represented by a timeline entry are not added twice.
                if (location != null && items.All(t => t.WaypointID != location.ID))
                {
                    items.Add(new LocationTimelineDataViewModel(location, EditedScenario, mapVM, waypointOverviewVM, this));
                }
            }
        }

        // A placeholder item for the selected time is added only strictly between 0 and RouteTime,
        // with no waypoint selected and no item already at that time.
        if (SelectedElapsedTime.HasValue && SelectedElapsedTime.Value > 0 && SelectedElapsedTime < RouteTime && waypointOverviewVM.SelectedLocation == null && items.All(t => t.ElapsedTime != SelectedElapsedTime.Value))
        {
            items.Add(new TimelineDataViewModel(new TimelineEntry(SelectedElapsedTime.Value), EditedScenario, mapVM, this, true));
        }

        var timelineItems = new List<TimelineItemViewModel>();
        timelineItems.AddRange(startItems);
        timelineItems.AddRange(items.OrderBy(t => t.ElapsedTime));
        timelineItems.AddRange(endItems);

        // Assigned through the application dispatcher, so the property and its notification run on
        // the UI thread whichever thread called.
        Application.Current.Dispatcher.Invoke(() => TimelineData = timelineItems);
    }

    protected override void OnSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnSimulationPropertyChanged(sender, e);
        switch (e.PropertyName)
        {
            // New route positions arriving while a route is being generated stop the pending
            // refresh.
            case "EditedRoutePositions":
            {
                if (simulation.IsGeneratingRoute)
                {
                    CancelRouteRefresh();
                }

                break;
            }

            // Ignored while GenerateRoute is counting satellites. Otherwise the selected time is
            // cleared, with location arguments only when a waypoint is selected; they record
            // whether the waypoint overview tab is active.
            case nameof(MapLocationViewModel.IsSelected):
            {
                if (simulation.IsGeneratingActiveSatelliteCount)
                {
                    break;
                }

                var contextTabs = ViewModelLocator.Get<ContextTabsViewModel>();
                var locationChanged = waypointOverviewVM.SelectedLocation != null ? new MapLocationEventArgs(waypointOverviewVM.SelectedLocation, false, contextTabs.SelectedContextTab == contextTabs.WaypointOverviewViewModel) : null;

                SetSelectedTime(null, locationChanged);

                break;
            }
        }
    }

    protected override void RefreshEditedScenario()
    {
        base.RefreshEditedScenario();
        // Switching the edited scenario stops a pending refresh computed for the previous one.
        CancelRouteRefresh();
    }

    protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.EditedScenario_PropertyChanged(sender, e);
        string propertyName = e.PropertyName;
        if (propertyName == null)
        {
            return;
        }

        // These two properties rebuild the timeline and reschedule GenerateRoute, but only in
        // route-generator mode; the properties in the next branch only rebuild the timeline.
        if (propertyName == StringLookup.LookupString(26186) || propertyName == StringLookup.LookupString(26281))
        {
            if(EditedScenario.EditorMode == EditorMode.RouteGenerator)
            {
                UpdateTimeline();
                routeGeneraterTaskRunner.Schedule(TimeSpan.FromSeconds(1));
            }
        }
        else if (propertyName == StringLookup.LookupString(26273) || propertyName == StringLookup.LookupString(26288) || propertyName == StringLookup.LookupString(26244) || propertyName == StringLookup.LookupString(26381) || propertyName == StringLookup.LookupString(26387))
        {
            UpdateTimeline();
        }
    }

    private void MapVM_RouteChanged(object sender, RouteChangedEventArgs e)
    {
        // Route updates made during generation do not reschedule it.
        if (simulation.IsGeneratingRoute)
        {
            return;
        }

        routeGeneraterTaskRunner.Schedule(TimeSpan.FromSeconds(1));
    }

    private void WaypointOverviewVM_MapChanged(object sender, MarkerEventArgs e)
    {
        // Pending generation is stopped first, because waypoint-keyed entries are about to be
        // renumbered.
        CancelRouteRefresh();
        switch(e.Event)
        {
            case MarkerEventArgs.EventKind.MarkerAdded:
            {
                if (e.Marker != null)
                {
                    // Shifts entries up one ID, from the highest index down to the new marker, so
                    // no entry is moved onto one not yet moved. Example: with 5 markers and a new
                    // marker at ID 2, the moves are 4→5, 3→4 and 2→3.
                    for (int i = EditedMapModel.Markers.Count - 1; i >= e.Marker.MarkerID; i--)
                    {
                        var timeline = GetEntryAtWaypoint(i);
                        if (timeline != null)
                        {
                            MoveEntryToWaypoint(timeline, i + 1);
                        }
                    }
                }
            } break;

            case MarkerEventArgs.EventKind.MarkerRemoved:
            {
                if (e.Marker != null)
                {
                    // The removed waypoint's own entry is deleted before the later ones shift
                    // down.
                    var newTime = GetEntryAtWaypoint(e.Marker.MarkerID);
                    if (newTime != null)
                    {
                        RemoveEntry(newTime);
                    }

                    // Runs in ascending order, so each target ID has already been freed. Example:
                    // removing ID 2 moves 3→2, then 4→3.
                    for (int i = e.Marker.MarkerID + 1; i <= EditedMapModel.Markers.Count + 1; i++)
                    {
                        var timeline = GetEntryAtWaypoint(i);
                        if (timeline != null)
                        {
                            MoveEntryToWaypoint(timeline, i - 1);
                        }
                    }
                }
            } break;
        }
    }

    private void WaypointOverviewVM_LocationSelected(object sender, MapLocationEventArgs e)
    {
        // Selections raised by SetSelectedTime itself are ignored.
        if(isSelectingElapsedTime)
        {
            return;
        }

        if(waypointOverviewVM.SelectedLocation != null)
        {
            // Selects the elapsed time at which the route reaches the marker; when no position is
            // found, the selection is left unchanged.
            var position = mapVM.GetPositionAlongRoute(waypointOverviewVM.SelectedLocation.MarkerID);
            if(position.HasValue)
            {
                SetSelectedTime(position.Value.Time, e);
            }
        }
        else
        {
            SetSelectedTime(null, e);
        }
    }

    private void outputBlockVM_OutputStarted(object? sender, OutputStartedEventArgs e)
    {
        // Index reset so that output progress starts applying TimelineData from its first item.
        timeSinceStartIndex = 0;

        BaseOutput output = outputBlockVM.ActiveOutput;

        // Outputs without satellites leave SatelliteGroups as it was.
        if (output is not ISatellitesOutput satellitesOutput)
        {
            return;
        }

        var visibleSatellites = satellitesOutput.GetVisibleSatellites();
        var signalsAndLevels = satellitesOutput.GetSignalsAndLevels();

        // One group for each constellation type, in the order of Constellation.ConstellationTypes;
        // types that the output has no constellation for are dropped by OfType. Each group is
        // given its visible satellites and the output's signals and levels.
        SatelliteGroups = new BindingList<SatelliteGroup>(Constellation.ConstellationTypes.Select(x => satellitesOutput.GetConstellations().FirstOrDefault(y => y.ConstellationType == x)).OfType<Constellation>().Select(constellation => new SatelliteGroup(constellation, visibleSatellites[constellation.ConstellationType], signalsAndLevels.Item1, signalsAndLevels.Item2)).ToArray());
    }

    private void outputBlockVM_BeforeProgress(object? sender, OutputBeforeProgressEventArgs e)
    {
        // Change satellite console items based on the simulated time.
        if (SatelliteGroups?.Any() != true)
        {
            return;
        }

        // At most one item is applied per progress call, so several items due at once are applied
        // on successive calls.
        var nextTimelineChange = TimelineData.ElementAtOrDefault(timeSinceStartIndex);

        if (nextTimelineChange != null)
        {
            // Rounded to one decimal, the same rounding used for timeline times.
            var time = Math.Round(e.SimulatedTimeFromStart.Seconds, 1);

            if (time >= nextTimelineChange.ElapsedTime)
            {
                timeSinceStartIndex += 1;

                TimelineEntry timeline;

                // Items with no waypoint, or waypoint 1 or lower, are looked up by time; others by
                // waypoint ID. Example: items at 0, 10 and 25 s with the index at 1 apply the 10 s
                // entry once the rounded time reaches 10.0.
                if (nextTimelineChange.WaypointID == null || nextTimelineChange.WaypointID <= 1)
                {
                    timeline = timelineService.GetAtElapsedTime(nextTimelineChange.ElapsedTime.Value);
                }
                else
                {
                    timeline = timelineService.GetAtWaypoint(nextTimelineChange.WaypointID.Value);
                }

                if (timeline != null)
                {
                    foreach (var change in timeline.SatelliteChanges)
                    {
                        var group = SatelliteGroups.FirstOrDefault(x => x.ConstellationType == change.ConstellationType);
                        if (group != null)
                        {
                            // Changes are matched by constellation and PRN; changes with no
                            // matching group or satellite are skipped.
                            var satellite = group.Satellites.FirstOrDefault(x => x.Id == change.Prn);
                            if (satellite != null)
                            {
                                satellite.IsEnabled = change.Selected;
                                satellite.Attenuation = change.Attenuation;
                            }
                        }
                    }
                }

                OnPropertyChangedUI("TimeSinceStartIndex", InvokeMode.SynchronousInvoke);
            }
        }
    }

    private void outputBlockVM_OutputCompleted(object? sender, OutputCompletedEventArgs e)
    {
        // Completion and errors both clear the groups, so no console items remain from the
        // finished run.
        SatelliteGroups = new BindingList<SatelliteGroup>();
    }

    private void outputBlockVM_OutputError(object? sender, OutputErrorEventArgs e)
    {
        SatelliteGroups = new BindingList<SatelliteGroup>();
    }

    /// <summary>
    /// Recomputes visible-satellite counts at sampled route positions and writes them back in
    /// chunks. The flag set here makes OnSimulationPropertyChanged ignore selection changes until
    /// the run ends. An empty route returns without touching the flag.
    /// </summary>
    private void GenerateRoute(CancellationTokenSource tokenSource)
    {
        if (simulation.EditedRoutePositions.Count == 0)
        {
            return;
        }

        simulation.IsGeneratingActiveSatelliteCount = true;
        var editedRoutePositionsList = simulation.EditedRoutePositions.ToList();
        double fastestSpeed = 0;
        // With positions more than 1 s apart, fastestSpeed is below 1 and every position is
        // sampled. Otherwise it counts the positions before 1.0 s, i.e. positions per second, and
        // stays 0 if the first position is already at 1 s.
        if (mapVM.GetRoutePositionInterval() > 1)
        {
            fastestSpeed = 1 / mapVM.GetRoutePositionInterval();
        }
        else
        {
            for (int position = 0; position < editedRoutePositionsList.Count; position++)
            {
                if (Math.Round(editedRoutePositionsList[position].Time, 1) >= 1)
                {
                    break;
                }

                fastestSpeed += 1;
            }
        }

        var positionOffsets = new List<int>();
        // Sampling window of at least 60 s. Example: positions every 0.1 s give 10 per second, so
        // the step is 10×60 = 600 positions, about one sample per minute.
        var range = (int)Math.Max(TimeSpan.FromMinutes(1).TotalSeconds, mapVM.GetRoutePositionInterval());
        var i = 0;
        while (i < editedRoutePositionsList.Count)
        {
            positionOffsets.Add(i);
            // The last route position is always sampled, because the step is capped at the final
            // index.
            if (i >= editedRoutePositionsList.Count - 1)
            {
                break;
            }

            i = Math.Min(i + (fastestSpeed < 1 ? 1 : (int)(fastestSpeed * range)), editedRoutePositionsList.Count - 1);
        }

        foreach(var timeLine in TimelineData)
        {
            if(timeLine.SatellitesChanged)
            {
                if(timeLine.ElapsedTime != null)
                {
                    // Times with satellite changes are sampled too, at the first route position at or
                    // after that time, else the last one. Sorting keeps duplicates, so a position may be counted twice.
                    var offset = editedRoutePositionsList.FindIndex(p => Math.Round(p.Time, 1) >= Math.Round(timeLine.ElapsedTime.Value, 1));
                    positionOffsets.Add(offset < 0 ? editedRoutePositionsList.Count - 1 : offset);
                }
            }
        }

        // Sorting merges the change times with the regular samples so chunks advance along the
        // route.
        positionOffsets = positionOffsets.OrderBy(x => x).ToList();

        var updateIndex = 0;
        // Each chunk is counted, written into the local copy and published through
        // OnGeneratedRouteUpdated before the next chunk starts.
        foreach (var chunk in positionOffsets.Chunk(ResourceArrays.GetInt32(63)))
        {
            var updates = new List<(int index, PositionAlongRoute position)>();
            foreach(var updateOffset in chunk)
            {
                updateIndex = updateOffset;
                var visibleSatelliteCount = CountVisibleSatellites(editedRoutePositionsList[updateOffset].Time);
                updates.Add((updateOffset, new PositionAlongRoute(editedRoutePositionsList[updateOffset], visibleSatelliteCount)));

                // After a cancellation the positions counted so far in the chunk are still written
                // and published.
                if (tokenSource.IsCancellationRequested)
                {
                    break;
                }
            }

            foreach (var update in updates)
            {
                editedRoutePositionsList[update.index] = update.position;
            }

            simulation.OnGeneratedRouteUpdated(editedRoutePositionsList, true);
            // Intermediate TimelineUpdated events are raised only while later offsets remain; the
            // final event is raised after the loop.
            if (updateIndex < positionOffsets.Last())
            {
                TimelineUpdated?.Invoke(this, EventArgs.Empty);
            }

            if (tokenSource.IsCancellationRequested)
            {
                break;
            }
        }

        // Reached after a cancellation as well, so the flag is cleared in both cases.
        simulation.IsGeneratingActiveSatelliteCount = false;
        TimelineUpdated?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Detaches the handlers attached in the constructor, so the other view models no longer call
    /// into this instance.
    /// </summary>
    protected override void DisposeVM()
    {
        outputBlockVM.OutputError -= outputBlockVM_OutputError;
        outputBlockVM.OutputCompleted -= outputBlockVM_OutputCompleted;
        outputBlockVM.OutputBeforeProgress -= outputBlockVM_BeforeProgress;
        outputBlockVM.OutputStarted -= outputBlockVM_OutputStarted;
        waypointOverviewVM.LocationSelected -= WaypointOverviewVM_LocationSelected;
        waypointOverviewVM.MapChanged -= WaypointOverviewVM_MapChanged;
        mapVM.RouteChanged -= MapVM_RouteChanged;
        base.DisposeVM();
    }
}
