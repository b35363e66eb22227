/*
 * Keeps the scenario editor's route map in step with the edited scenario. It listens to the map
 * service, the map view model's marker events and the location service, turns marker additions,
 * removals and edits into location changes, and re-raises them as MapChanged. The location list is
 * rebuilt on background tasks from EditedScenario.Locations, and the selected location is matched
 * to whichever marker is flagged as selected. While RefreshEditedScenario re-adds markers,
 * isLoadingScenario makes the marker and route handlers skip their work until the next route
 * update clears the flag. Overlays are drawn on demand, and a separate map built off screen saves
 * a PNG of the route next to the scenario file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Melmevo.Geodetics;
using Melmevo.Kinematics;
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Service;
using Melmevo.MapsLibrary.Win.Service;
using Melmevo.MapsLibrary.Win.ViewModels;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using ViewModelLocator = Melmevo.SatGen.Core.ViewModelLocator;
using IApplicationService = Melmevo.MapsLibrary.Service.IApplicationService;
using Dynamics = Melmevo.SatGen.Core.Dynamics;

internal class RouteMapViewModel : ScenarioEditorViewModel
{
    /// <summary>
    /// These overlay ids are created once per process and shared by every instance, so the
    /// off-screen map in GenerateMapImage registers and updates overlays under the same ids as the
    /// visible map.
    /// </summary>
    public static Guid RouteBreakdownOverlayId = Guid.NewGuid();
    public static Guid TimelineOverlayId = Guid.NewGuid();
    public static Guid CurrentPositionOverlayId = Guid.NewGuid();
    public static Guid LocationOverlayId = Guid.NewGuid();
    public static Guid RouteOverlayId = Guid.NewGuid();
    public readonly IMapService MapService;
    /// <summary>
    /// Receives location additions, removals and edits derived from marker events. It also reports
    /// its own changes through MapLocationUpdated, which are forwarded as MapChanged.
    /// </summary>
    private readonly MapLocationService mapLocationService;
    private readonly ScenarioService scenarioService;
    /// <summary>
    /// Its timed action renders the map image for EditedScenario.FilePath. The path is read when
    /// the action runs, not when the timer is built.
    /// </summary>
    private readonly CoefficientTimer mapImageTimer;
    private MapViewModel mapViewModel;
    /// <summary>
    /// Set by RefreshEditedScenario before markers are re-added. It stays set until the next
    /// OnRouteUpdated, and while it is set the marker, route and map-model handlers do nothing.
    /// </summary>
    private bool isLoadingScenario;
    /// <summary>
    /// True only inside SelectLocation. It stops OnMarkerUpdated from starting a second selection
    /// sync when SelectMarker flips a marker's IsSelected.
    /// </summary>
    private bool isSelectingLocation;
    /// <summary>
    /// Guards RefreshLocations so that only one rebuild task runs at a time. A call made while a
    /// rebuild is running is dropped, not queued.
    /// </summary>
    private bool isRefreshingLocations;
    private IEnumerable<MapLocationViewModel> locations;
    private MapLocationViewModel selectedLocation;
    /// <summary>
    /// The route drawn by the RouteOverlayId overlay. It is possibly thinned, and never null once
    /// the constructor has run.
    /// </summary>
    private PositionAlongRoute[] generatedRoutePositions;

    public RouteMapViewModel(
        SimulationModel simulationModel,
        ScenarioService scenarioService,
        IMapService mapService,
        MapLocationService mapLocationService,
        MapViewModel mapViewModel) : base(simulationModel)
    {
        this.scenarioService = scenarioService;
        MapService = mapService;
        this.mapLocationService = mapLocationService;
        this.mapViewModel = mapViewModel;

        // Both provider flags are set before anything else subscribes to the map view model.
        MapViewModel.MatchRouteProviderToMap = true;
        MapViewModel.MatchSearchProviderToMap = true;
        // Overlays and route styles must be registered before any UpdateOverlay call refers to
        // their ids.
        RegisterOverlays(MapService);

        mapImageTimer = new CoefficientTimer(StringLookup.LookupString(31123), 500, new CoefficientTimer.TimedAction(_ => GenerateMapImage(EditedScenario.FilePath), TimeSpan.FromSeconds(2)), null, null, null);

        locations = new List<MapLocationViewModel>();

        // Starts a background rebuild from the scenario's current locations before the event
        // handlers are attached.
        RefreshLocations();

        generatedRoutePositions = Array.Empty<PositionAlongRoute>();
        MapService.RouteUpdated += OnRouteUpdated;
        mapLocationService.MapLocationUpdated += OnMapLocationUpdated;
        ((BasePropertyChanged)EditedMapModel).PropertyChanged += OnEditedMapModelPropertyChanged;
        MapViewModel.Initialised += OnMapInitialised;
        MapViewModel.MarkerAdded += OnMarkerAdded;
        MapViewModel.MarkerRemoved += OnMarkerRemoved;
        MapViewModel.MarkerUpdated += OnMarkerUpdated;
    }

    public MapViewModel MapViewModel
    {
        get
        {
            return mapViewModel;
        }
        private set
        {
            mapViewModel = value;
            OnPropertyChangedUI(StringLookup.LookupString(31202), (InvokeMode)3);
        }
    }

    public IEnumerable<MapLocationViewModel> Locations => locations;

    public MapLocationViewModel SelectedLocation
    {
        get
        {
            return selectedLocation;
        }
        private set
        {
            // Assigning the current value again raises no property notification.
            if (selectedLocation == value)
            {
                return;
            }
            selectedLocation = value;
            OnPropertyChangedUI(StringLookup.LookupString(31193), (InvokeMode)3);
        }
    }

    public PositionAlongRoute[] GeneratedRoutePositions
    {
        get
        {
            return generatedRoutePositions;
        }
        set
        {
            generatedRoutePositions = value;
            OnPropertyChangedUI(StringLookup.LookupString(32261), (InvokeMode)3);
        }
    }

    public event EventHandler<MarkerEventArgs> MapChanged;

    public event EventHandler<MapLocationEventArgs> LocationSelected;

    /// <summary>
    /// Registers the three marker overlays and the two route colours on the given service. With the
    /// dark theme, the default route style and the simulation route overlay swap colours. The
    /// method is static so that the off-screen map can be set up the same way.
    /// </summary>
    public static void RegisterOverlays(IMapService service, bool useDarkTheme = false)
    {
        service.RegisterMarkerOverlay(RouteBreakdownOverlayId, () => new RouteBreakdownMarkerShape());
        service.RegisterMarkerOverlay(TimelineOverlayId, () => new TimelineEventMarkerShape());
        service.RegisterMarkerOverlay(CurrentPositionOverlayId, () => new CurrentPositionMarkerShape());
        if (useDarkTheme)
        {
            service.RegisterRouteStyle("#FF6495ED");
            service.RegisterRouteStyle(RouteOverlayId, "#56CCF2");
        }
        else
        {
            service.RegisterRouteStyle("#56CCF2");
            service.RegisterRouteStyle(RouteOverlayId, "#FF6495ED");
        }
    }

    public void FlushAutoSave()
    {
        // Schedules the map image timer, whose action regenerates the PNG for the scenario file.
        mapImageTimer.Schedule(null);
    }

    public void InsertWaypoint(int pos, Geodetic location, bool select)
    {
        // Clamps pos into the range 0 to Count-1. For example, pos 10 with 4 markers becomes 3,
        // and -2 becomes 0. The map model must hold at least one marker, because Markers[pos] is
        // read afterwards.
        pos = Math.Max(0, Math.Min(pos, simulation.EditedMapModel.Markers.Count - 1));
        MapService.InsertMarker(location, simulation.EditedMapModel.Markers[pos]);
        if (select)
        {
            MapService.SelectMarker(simulation.EditedMapModel.Markers[pos]);
        }
    }

    public void SelectLocation(MapLocationViewModel selectedLocation, bool updatePosition, bool showDetails, bool setSelection = true)
    {
        // The flag is set before SelectMarker so that the IsSelected change that SelectMarker
        // causes does not start another sync through OnMarkerUpdated. It is cleared before
        // LocationSelected is raised.
        isSelectingLocation = true;
        if (setSelection)
        {
            MapService.SelectMarker(selectedLocation?.marker);
        }
        SelectedLocation = selectedLocation;
        // The parameter hides the field, so this.selectedLocation is used to read the value just
        // stored by the property. Moving the map to a location happens only when updatePosition is
        // set and a location is selected.
        if (updatePosition && this.selectedLocation != null)
        {
            EditedMapModel.CurrentLocation = this.selectedLocation.Location;
        }
        isSelectingLocation = false;
        // LocationSelected is raised on every call, even when the selection did not change or was
        // cleared to null.
        LocationSelected?.Invoke(this, new MapLocationEventArgs(selectedLocation, updatePosition, showDetails));
    }

    public void RemoveLocationByMarkerId(int markerId)
    {
        // Only the first location whose MarkerID matches is removed. An unknown id, or a location
        // with no marker, does nothing.
        MapLocationViewModel mapLocationViewModel = Locations.FirstOrDefault((MapLocationViewModel x) => x.MarkerID == markerId);
        if (mapLocationViewModel?.marker != null)
        {
            // The marker is deselected before it is removed, so no selection points at a marker
            // that has gone.
            mapLocationViewModel.marker.IsSelected = false;
            MapService.RemoveMarker(mapLocationViewModel.marker);
        }
    }

    /// <summary>
    /// Clears the imported trajectory, the map, the scenario's locations and the timeline, and
    /// makes the scenario editable again. Passing false skips the ScenarioReset notification.
    /// </summary>
    public void ResetScenario(bool raiseEvents = true)
    {
        EditedScenario.CanEdit = true;
        EditedScenario.ImportedTrajectoryData = null;
        MapViewModel.ResetMap();
        EditedScenario.Locations.Clear();
        RefreshLocations();
        ViewModelLocator.Get<SimulationTimelineViewModel>().ResetTimeline();
        if (raiseEvents)
        {
            MapChanged?.Invoke(this, new MarkerEventArgs(MarkerEventArgs.EventKind.ScenarioReset, null, null));
        }
    }

    public void UpdateGeneratedRoute(IEnumerable<PositionAlongRoute> positions = null, bool appendRoute = true)
    {
        // Outside Standard and Custom editor modes, the generated route is cleared to an empty
        // array.
        PositionAlongRoute[] generatedRoutePositions = Array.Empty<PositionAlongRoute>();
        EditorMode editorMode = EditedScenario.EditorMode;
        if (editorMode == EditorMode.Standard || editorMode == EditorMode.Custom)
        {
            if (positions != null && positions.Any())
            {
                // When appending, the new positions follow the ones currently stored. When no
                // positions are passed, the whole route is taken again from the simulation's
                // edited route.
                generatedRoutePositions = (appendRoute ? GeneratedRoutePositions.Concat(positions).ToArray() : positions.ToArray());
            }
            else
            {
                generatedRoutePositions = simulation.EditedRoutePositions.ToArray();
            }
            // Thinning runs in two cases. In mode 1 it runs whenever the route has points. In mode 0 it runs only when
            // there is no imported trajectory and the route has more points than the performance
            // limit. The && binds tighter than the ||, so the mode-1 test stands alone.
            if (EditedScenario.ImportedTrajectoryData == null && Melmevo.SatGen.ViewModelLocator.Settings.RouteDefinitionMode == 0 && generatedRoutePositions.Length > Melmevo.SatGen.ViewModelLocator.Settings.RouteDefinitionPerformanceLimit || ((int)Melmevo.SatGen.ViewModelLocator.Settings.RouteDefinitionMode == 1 && generatedRoutePositions.Length > 0))
            {
                List<PositionAlongRoute> list = new List<PositionAlongRoute>();
                list.Add(generatedRoutePositions.First());
                // The step is Length / limit. For example, 5000 points with a limit of 1000 give a
                // step of 5.0, so indices 1, 6, 11 up to 4996 are taken, 1000 points. With the
                // first and last points added that makes 1002 in all.
                for (double num = 1.0; num < (double)generatedRoutePositions.Length; num += (double)generatedRoutePositions.Length / (double)Melmevo.SatGen.ViewModelLocator.Settings.RouteDefinitionPerformanceLimit)
                {
                    list.Add(generatedRoutePositions[(int)num]);
                }
                list.Add(generatedRoutePositions.Last());
                generatedRoutePositions = list.ToArray();
            }
        }
        // The property setter is used, not the field, so the UI is notified of the new route.
        GeneratedRoutePositions = generatedRoutePositions;
    }

    /// <summary>
    /// Each flag redraws one overlay on its own, so callers redraw only what changed. When no map
    /// view model is passed, the visible one is used; GenerateMapImage passes the off-screen map
    /// instead.
    /// </summary>
    public void UpdateOverlay(ScenarioRouteViewModel2 settings, SimulationTimelineViewModel timelineViewModel, bool updateRouteBreakdown = false, bool updateSatelliteChanges = false, bool updateSelection = false, bool updateSimulationRoute = false, BaseMapViewModel mapViewModel = null)
    {
        if (mapViewModel == null)
        {
            mapViewModel = MapViewModel;
        }
        if (updateRouteBreakdown)
        {
            // When ShowRouteBreakdown is off, or there are no waypoints, an empty array is sent,
            // which clears the overlay.
            mapViewModel.UpdateMarkersOverlay(RouteBreakdownOverlayId, settings.ShowRouteBreakdown ? (settings.RouteWaypoints?.Select((Waypoint x) => new MarkerOverlayPosition(x.Location, 0.0)).ToArray() ?? Array.Empty<MarkerOverlayPosition>()) : Array.Empty<MarkerOverlayPosition>());
        }
        if (updateSatelliteChanges)
        {
            List<MarkerOverlayPosition> list = new List<MarkerOverlayPosition>();
            // Only timeline items that record a satellite change get a marker.
            foreach (TimelineItemViewModel item in timelineViewModel.TimelineData.Where((TimelineItemViewModel x) => x.SatellitesChanged))
            {
                PositionAlongRoute? positionAlongRoute = null;
                // An item tied to a waypoint is placed by its waypoint id. Otherwise it is placed
                // by elapsed time, and a missing time counts as 0.0, the route start. Items that
                // cannot be placed on the route are skipped.
                positionAlongRoute = ((!item.WaypointID.HasValue) ? settings.GetPositionAlongRoute(item.ElapsedTime ?? 0.0) : settings.GetPositionAlongRoute(item.WaypointID.Value));
                if (positionAlongRoute.HasValue)
                {
                    list.Add(new MarkerOverlayPosition(positionAlongRoute.Value.Location, 0.0));
                }
            }
            mapViewModel.UpdateMarkersOverlay(TimelineOverlayId, list.ToArray());
        }
        if (updateSelection)
        {
            // With no selected time on the timeline, or a time that does not map onto the route,
            // the current-position overlay is emptied.
            PositionAlongRoute? positionAlongRoute2 = timelineViewModel.SelectedElapsedTime.HasValue ? settings.GetPositionAlongRoute(timelineViewModel.SelectedElapsedTime.Value) : null;
            MarkerOverlayPosition[] positions = ((positionAlongRoute2 != null) ? new MarkerOverlayPosition[1]
            {
                new MarkerOverlayPosition(positionAlongRoute2.Value.Location, 0.0)
            } : Array.Empty<MarkerOverlayPosition>()).ToArray();
            mapViewModel.UpdateMarkersOverlay(CurrentPositionOverlayId, positions);
        }
        if (updateSimulationRoute)
        {
            // Draws the stored GeneratedRoutePositions, so UpdateGeneratedRoute must run first for
            // this to show fresh data.
            mapViewModel.UpdateRouteOverlay(RouteOverlayId, (from x in GeneratedRoutePositions
                                                             select x.Location).ToList());
        }
    }

    public void ApplyRouteStyle(bool simulationRoute)
    {
        // Switches the default route colour between the simulation colour and the standard one.
        MapService.RegisterRouteStyle(simulationRoute ? "DarkTurquoise" : "#FF6495ED");
    }

    public void ZoomToMarkers(IMapService mapService = null)
    {
        if (mapService == null)
        {
            mapService = MapService;
        }
        mapService.ZoomAndCenterMarkers();
    }

    /// <summary>
    /// Builds a stand-alone map stack from EditedMapModel: model, UI service, routing service, map
    /// service and view model. An existing map service can be passed in to be reused. The type
    /// argument must be RealTimeMapViewModel or one that a MapViewModel can be cast to, because any
    /// other type gets a MapViewModel and the final cast would fail.
    /// </summary>
    internal (IMapModel, IMapService, TMapViewModel) CreateMapViewModel<TMapViewModel>(IMapService mapService = null) where TMapViewModel : BaseMapViewModel
    {
        MapModel mapModel = new MapModel(EditedMapModel);
        IMapUIService mapUIService = new GMapNETMapUIService(ViewModelLocator.Get<INetworkService>(), ViewModelLocator.Get<IApplicationService>());
        IRouteService routeService = new RouteService(mapUIService, ViewModelLocator.Get<INetworkService>());

        IMapService mapService2 = mapService;

        if (mapService == null)
        {
            mapService2 = new MapService(mapModel, routeService, mapUIService, ViewModelLocator.Get<IElevationService>(), ViewModelLocator.Get<ISearchService>(), ViewModelLocator.Get<INetworkService>(), ViewModelLocator.Get<IApplicationService>());
        }
        IMapService mapService3 = mapService2;
        BaseMapViewModel baseMapViewModel;
        if (typeof(TMapViewModel) == typeof(RealTimeMapViewModel))
        {
            baseMapViewModel = new RealTimeMapViewModel(mapModel, mapService3, ViewModelLocator.Get<INetworkService>(), ViewModelLocator.Get<IExportService>(), mapUIService, ViewModelLocator.Get<MapModeSelectionViewModel>());
        }
        else
        {
            baseMapViewModel = new MapViewModel(mapModel, mapService3, ViewModelLocator.Get<INetworkService>(), ViewModelLocator.Get<IExportService>(), ViewModelLocator.Get<ISearchService>(), ViewModelLocator.Get<IApplicationService>(), mapUIService, ViewModelLocator.Get<MapModeSelectionViewModel>(), ViewModelLocator.Get<RoutingModeSelectionViewModel>(), ViewModelLocator.Get<SearchBoxViewModel>());
        }
        return (mapModel, mapService3, (TMapViewModel)(object)baseMapViewModel);
    }

    /// <summary>
    /// Shows a placeholder window holding a new map. Once the map has loaded, it waits for the
    /// first route update, draws the satellite-change and route overlays, zooms to the markers,
    /// then waits 500 ms before saving the image. The image path replaces the scenario file's
    /// extension with .png, so trip.dat becomes trip.png.
    /// </summary>
    private void GenerateMapImage(string filePath)
    {
        try
        {
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                (IMapModel, IMapService, MapViewModel) tuple = CreateMapViewModel<MapViewModel>();
                RegisterOverlays(tuple.Item2);
                GenerateMapImagePlaceholderWindow window = new GenerateMapImagePlaceholderWindow(tuple.Item3);
                tuple.Item3.Loaded += delegate
                {
                    // The overlays can only be drawn after the new map has produced its route, so
                    // the work waits for RouteUpdated, which RefreshMap triggers below.
                    tuple.Item2.RouteUpdated += delegate
                    {
                        UpdateOverlay(ViewModelLocator.Get<ScenarioRouteViewModel2>(), ViewModelLocator.Get<SimulationTimelineViewModel>(), false, true, false, true, tuple.Item3);
                        ZoomToMarkers(tuple.Item2);
                        // A one-shot delay lets the map finish drawing before the image is
                        // captured. The timer fires off the UI thread, so the capture is sent back
                        // to the dispatcher.
                        System.Timers.Timer timer = new System.Timers.Timer(500.0)
                        {
                            AutoReset = false
                        };
                        timer.Elapsed += delegate
                        {
                            Application.Current.Dispatcher.Invoke(delegate
                            {
                                tuple.Item2.GenerateImage(Path.ChangeExtension(filePath, ".png"));
                                // The off-screen view model is disposed and its window closed only
                                // after the image has been written.
                                tuple.Item3.Dispose();
                                window.Close();
                            });
                        };
                        timer.Start();
                    };
                    tuple.Item2.RefreshMap();
                };
                window.Show();
            });
        }
        catch
        {
        }
    }

    private void RefreshLocations()
    {
        if (isRefreshingLocations)
        {
            return;
        }
        isRefreshingLocations = true;
        // Runs on a thread pool thread. Property notification goes through OnPropertyChangedUI
        // with the same invoke mode as the other properties.
        Task.Run(delegate
        {
            var source = locations;
            if (source != null)
            {
                // Disposes the view models from the previous list before it is replaced.
                source.ToList().ForEach(delegate (MapLocationViewModel x)
                {
                    x.Dispose();
                });
            }
            // This is a deferred LINQ query, so each enumeration of Locations builds new
            // MapLocationViewModel objects. The marker is matched by location id and may be null
            // when the map has no such marker.
            locations = from n in EditedScenario.Locations
                        select new MapLocationViewModel(n, EditedMapModel.Markers.FirstOrDefault((Marker x) => x.MarkerID == n.ID), simulation);
            OnPropertyChangedUI(StringLookup.LookupString(25133), (InvokeMode)3);
            SyncSelectedLocation(updatePosition: false, showDetails: false, setSelection: false);
            // The guard is cleared at the end of the task, so calls made during the rebuild have
            // no effect.
            isRefreshingLocations = false;
        });
    }

    /// <summary>
    /// Runs on a background task. It compares the location whose marker is flagged as selected with
    /// SelectedLocation by MarkerNum, and calls SelectLocation only when they differ.
    /// </summary>
    private void SyncSelectedLocation(bool updatePosition, bool showDetails, bool setSelection)
    {
        Task.Run(() =>
        {
            MapLocationViewModel mapLocationViewModel = Locations.FirstOrDefault((MapLocationViewModel x) => x.IsSelected);
            long? markerId = mapLocationViewModel?.marker?.MarkerNum;
            long? markerId2 = SelectedLocation?.marker?.MarkerNum;
            // The HasValue test tells "no marker" apart from marker number 0. For example, a null
            // current selection against found marker 0 gives 0 == 0 by value, but differs in
            // HasValue, so the selection is updated.
            if (markerId.GetValueOrDefault() != markerId2.GetValueOrDefault() || markerId.HasValue != markerId2.HasValue)
            {
                SelectLocation(mapLocationViewModel, updatePosition, showDetails, setSelection);
            }
        });
    }

    private void UpdateMapEditing()
    {
        if (MapViewModel == null)
        {
            return;
        }
        // Editor modes other than Standard and Custom leave the map's editing settings as they
        // are.
        switch (EditedScenario.EditorMode)
        {
            case EditorMode.Standard:
                // In Standard mode, waypoint editing, the add button and search all follow the
                // scenario's CanEdit flag.
                MapViewModel.CanEditWaypoints = EditedScenario.CanEdit;
                MapViewModel.ShowAddWaypointButton = EditedScenario.CanEdit;
                MapViewModel.ShowRoutingModeSelection = false;
                MapViewModel.ShowSearchBox = EditedScenario.CanEdit;
                // The context menu is rebuilt after CanEditWaypoints is set, because
                // CreateContextMenu reads that flag to choose its items.
                MapViewModel.ContextMenu = CreateContextMenu();
                break;
            case EditorMode.Custom:
                // In Custom mode the map is editable only while the script editor is setting the
                // start position.
                MapViewModel.CanEditWaypoints = ViewModelLocator.Get<ScriptEditorViewModel2>().IsSettingStartPosition;
                MapViewModel.ShowAddWaypointButton = MapViewModel.CanEditWaypoints;
                MapViewModel.ShowRoutingModeSelection = false;
                MapViewModel.ShowSearchBox = MapViewModel.CanEditWaypoints;
                MapViewModel.ContextMenu = CreateContextMenu();
                if (!MapViewModel.CanEditWaypoints)
                {
                    if (EditedMapModel.Markers.Any())
                    {
                        // When editing is off, the current position moves to the last marker and
                        // the view zooms to fit. With no markers, the existing current location is
                        // set again.
                        EditedMapModel.SetCurrentPosition(EditedMapModel.Markers.Last().Location, true);
                        ZoomToMarkers(null);
                    }
                    else
                    {
                        EditedMapModel.SetCurrentPosition(EditedMapModel.CurrentLocation, true);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Custom mode offers only the start-position command. Other modes offer the waypoint commands
    /// when waypoints can be edited. The zoom-and-centre item is always last.
    /// </summary>
    private ObservableCollection<ContextMenuItemViewModel> CreateContextMenu()
    {
        ObservableCollection<ContextMenuItemViewModel> observableCollection = new ObservableCollection<ContextMenuItemViewModel>();
        if (EditedScenario.EditorMode == EditorMode.Custom)
        {
            observableCollection.Add(new ContextMenuItemViewModel(Resources.MapContextMenu_SetStartingPosition, new RelayCommand((object _) => ViewModelLocator.Get<ScriptEditorViewModel2>().BeginSettingStartPosition(true))));
        }
        else if (MapViewModel.CanEditWaypoints)
        {
            observableCollection.Add(new ContextMenuItemViewModel(Resources.MapContextMenu_AddWaypoint, MapViewModel.AddWaypointAtPositionCommand));
            observableCollection.Add(new ContextMenuItemViewModel(Resources.MapContextMenu_AddWaypointAtCentre, MapViewModel.AddWaypointCommand));
            observableCollection.Add(new ContextMenuItemViewModel(Resources.MapContextMenu_InsertWaypoint, MapViewModel.InsertWaypointCommand));
            // A null item is placed between the waypoint group and the remove commands.
            observableCollection.Add(null);
            observableCollection.Add(new ContextMenuItemViewModel(Resources.MapContextMenu_Remove, MapViewModel.DeleteWaypointCommand));
            observableCollection.Add(new ContextMenuItemViewModel(Resources.MapContextMenu_RemoveAll, new RelayCommand(delegate
            {
                ResetScenario();
            })));
        }
        // The null before the zoom item is added only when other items come before it.
        if (observableCollection.Count > 0)
        {
            observableCollection.Add(null);
        }
        observableCollection.Add(new ContextMenuItemViewModel(Resources.MapContextMenu_ZoomAndCentre, MapViewModel.ZoomAndCenterMarkersCommand));
        return observableCollection;
    }

    /// <summary>
    /// Runs only in Standard mode with at most one location. If the map's routing mode has a
    /// matching dynamics type and the scenario uses a different one, the user is asked to confirm
    /// before it is switched. Routing modes not in the table leave Dynamics unchanged.
    /// </summary>
    private void ApplyRoutingModeDynamics()
    {
        if (EditedScenario.EditorMode != EditorMode.Standard || EditedScenario.Locations.Count > 1)
        {
            return;
        }
        Dictionary<RoutingMode, Dynamics> dictionary = new Dictionary<RoutingMode, Dynamics>
        {
            {
                RoutingMode.Walking,
                Dynamics.Walk
            },
            {
                RoutingMode.Cycling,
                Dynamics.Cycle
            },
            {
                RoutingMode.MotorCycle,
                Dynamics.Motorcycle
            }
        };
        if (dictionary.TryGetValue(EditedMapModel.RoutingMode, out var value) && EditedScenario.Dynamics != value && ViewModelLocator.Messenger.ShowConfirmation(string.Format(Resources.RoutingMode_ApplyDynamics, ViewModelLocator.Localisation.GetString($"Dynamics_{value}"))) == MessageResult.Yes)
        {
            EditedScenario.Dynamics = value;
        }
    }

    private void SaveDefaultMapPosition()
    {
        // A null CurrentLocation is saved as the default Geodetic value. Altitude is always stored
        // as 0.
        Melmevo.SatGen.ViewModelLocator.Settings.DefaultMapPosition = new Geodetic(EditedMapModel.CurrentLocation.GetValueOrDefault().Latitude, EditedMapModel.CurrentLocation.GetValueOrDefault().Longitude, 0.0);
        Melmevo.SatGen.ViewModelLocator.Settings.DefaultMapZoom = EditedMapModel.Zoom;
        Melmevo.SatGen.ViewModelLocator.Settings.Save();
    }

    /// <summary>
    /// While a scenario is loading, the location update and rebuild are skipped. The first route
    /// update after loading ends that phase by clearing isLoadingScenario.
    /// </summary>
    private void OnRouteUpdated(object sender, RouteUpdatedEventArgs e)
    {
        if (!isLoadingScenario)
        {
            Application.Current.Dispatcher.Invoke(mapLocationService.UpdateRoute);
            RefreshLocations();
        }
        isLoadingScenario = false;
        // IsBusy is cleared on every route update, and the view zooms to the markers only when it
        // was set.
        if (simulation.IsBusy)
        {
            Application.Current.Dispatcher.Invoke(delegate
            {
                ZoomToMarkers(null);
            });
        }
        simulation.IsBusy = false;
        MapChanged?.Invoke(this, new MarkerEventArgs(MarkerEventArgs.EventKind.RouteUpdated, null, null));
    }

    private void OnEditedMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Reacts only to CurrentPosition changes, and never while a scenario is loading.
        if (!(e.PropertyName == "CurrentPosition") || isLoadingScenario)
        {
            return;
        }
        ApplyRoutingModeDynamics();
    }

    private void OnMapInitialised(object sender, EventArgs e)
    {
        // The handler detaches itself first, so the startup file is opened only once, on the first
        // initialisation.
        MapViewModel.Initialised -= OnMapInitialised;
        string fileToOpenAtStartup = ViewModelLocator.Get<Melmevo.SatGen.Core.IApplicationService>().GetFilePathToOpenAtStartup();
        if (!string.IsNullOrEmpty(fileToOpenAtStartup))
        {
            scenarioService.OpenScenario(fileToOpenAtStartup);
        }
    }

    private void OnMarkerAdded(object sender, Marker marker)
    {
        if (!isLoadingScenario)
        {
            // A new marker becomes a location with the default target speed and apex distance
            // limit from settings.
            mapLocationService.AddLocation(marker, Melmevo.SatGen.ViewModelLocator.Settings.DefaultTargetSpeed, Melmevo.SatGen.ViewModelLocator.Settings.DefaultApexDistanceLimit);
            RefreshLocations();
            MapChanged?.Invoke(this, new MarkerEventArgs(MarkerEventArgs.EventKind.MarkerAdded, marker, null));
        }
    }

    private void OnMarkerUpdated(object sender, PropertyChangedEventArgs e)
    {
        if (isLoadingScenario)
        {
            return;
        }
        if (!(sender is Marker m))
        {
            return;
        }
        // Selection changes are not passed to the location service. They only re-sync
        // SelectedLocation, and that happens only when SelectLocation did not cause the change.
        if (e.PropertyName == "IsSelected")
        {
            if (!isSelectingLocation)
            {
                SyncSelectedLocation(updatePosition: false, showDetails: true, setSelection: false);
            }
            MapChanged?.Invoke(this, new MarkerEventArgs(MarkerEventArgs.EventKind.MarkerUpdated, m, e.PropertyName));
        }
        else if (mapLocationService.UpdateLocation(m, e))
        {
            MapChanged?.Invoke(this, new MarkerEventArgs(MarkerEventArgs.EventKind.MarkerUpdated, m, e?.PropertyName ?? string.Empty));
        }
    }

    private void OnMarkerRemoved(object sender, Marker marker)
    {
        if (!isLoadingScenario)
        {
            mapLocationService.RemoveLocation(marker);
            RefreshLocations();
            MapChanged?.Invoke(this, new MarkerEventArgs(MarkerEventArgs.EventKind.MarkerRemoved, marker, null));
        }
    }

    private void OnMapLocationUpdated(object sender, string level)
    {
        MapChanged?.Invoke(this, new MarkerEventArgs(MarkerEventArgs.EventKind.LocationUpdated, null, level));
    }

    protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.EditedScenario_PropertyChanged(sender, e);
        string propertyName = e.PropertyName;
        if (propertyName == "EditorMode")
        {
            // A change of editor mode asks the location service to fetch elevation again.
            mapLocationService.GetElevation();
        }
        else if (propertyName == "Dynamics")
        {
            OnPropertyChangedUI("Dynamics", (InvokeMode)3);
            // A Dynamics change re-raises Dynamics for the UI, re-syncs the selection without
            // moving the map, and refreshes the editing settings.
            SyncSelectedLocation(updatePosition: false, showDetails: false, setSelection: false);
            UpdateMapEditing();
        }
        else if (propertyName == "CanEdit")
        {
            // The map model's editability follows the scenario's CanEdit before the editing
            // controls are updated.
            EditedMapModel.CanEditMap = EditedScenario.CanEdit;
            UpdateMapEditing();
        }
    }

    protected override void RefreshEditedScenario()
    {
        base.RefreshEditedScenario();
        EditedMapModel.CanEditMap = EditedScenario.CanEdit;
        UpdateMapEditing();
        // The position of the map being replaced is saved as the default before markers are reset.
        SaveDefaultMapPosition();
        if (MapViewModel != null)
        {
            // Set before ResetMap and AddMarkers, so the marker and route events they raise do not
            // write back into the scenario. OnRouteUpdated clears the flag.
            isLoadingScenario = true;
            MapViewModel.ResetMap();
            // Markers are re-added in location id order, and each one carries its stored inbound
            // routing mode and route positions.
            List<MarkerInfo> markers = (from x in EditedScenario.Locations.OrderBy((MapLocation l) => l.ID)
                                        select new MarkerInfo(x.Location, x.InboundRoute.RoutingMode, x.InboundRoute.Positions.ToArray())).ToList();
            MapService.AddMarkers(markers);
            MapViewModel.CancelWaypointSelection();
            RefreshLocations();
            ZoomToMarkers(null);
        }
        // ScenarioReset is raised even when there is no map view model.
        MapChanged?.Invoke(this, new MarkerEventArgs(MarkerEventArgs.EventKind.ScenarioReset, null, null));
    }

    protected override void DisposeVM()
    {
        SaveDefaultMapPosition();
        base.DisposeVM();
        // Removes the handlers attached in the constructor. Initialised is not listed because
        // OnMapInitialised detaches itself.
        MapService.RouteUpdated -= OnRouteUpdated;
        mapLocationService.MapLocationUpdated -= OnMapLocationUpdated;
        ((BasePropertyChanged)EditedMapModel).PropertyChanged -= OnEditedMapModelPropertyChanged;
        MapViewModel.MarkerAdded -= OnMarkerAdded;
        MapViewModel.MarkerRemoved -= OnMarkerRemoved;
        MapViewModel.MarkerUpdated -= OnMarkerUpdated;
    }
}
