/*
 * Base class for editor modes that keep a route map view model in step with route generation,
 * satellite-count generation, output runs and app settings. Most handlers first compare the
 * scenario's current EditorMode with this subclass's EditorMode, so only the active editor reacts.
 * Overlay redraws are routed through UpdateOverlay, which passes both generators to the editor.
 * While live output runs, a real-time map view model can replace the editor's map in MapViewModel.
 * RealTimeMapViewModel_Loaded configures it once loaded, and StopRealTimeMap tears it down on the
 * UI thread. Every subscription made in the constructor is undone in DisposeVM.
 */
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Service;
using Melmevo.MapsLibrary.Win;
using Melmevo.MapsLibrary.Win.ViewModels;
using Melmevo.MapsLibrary.Win.ViewModels;
using Melmevo.Utilities;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.WPF.Utilities;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

/// <summary>
/// Handles dynamic route generation, notification and updating of the associated map view model.
/// </summary>
internal abstract partial class RealTimeEditorBase : ScenarioEditorViewModel
{
    /// <summary>
    /// Route map view model that receives overlay and route updates and supplies the default
    /// MapViewModel.
    /// </summary>
    protected readonly RouteMapViewModel editor;
    protected readonly ScenarioRouteViewModel2 routeGenerator;
    /// <summary>
    /// Its DualAntennaRoutePoints changes trigger overlay updates, and the cancel-count command
    /// calls its CancelRouteRefresh.
    /// </summary>
    private readonly SimulationTimelineViewModel countGenerator;
    protected readonly OutputViewModel outputService;

    /// <summary>
    /// Set only while a real-time map is in use; MapViewModel prefers it during live output.
    /// </summary>
    protected Melmevo.MapsLibrary.Win.ViewModels.RealTimeMapViewModel realTimeMapVm;
    protected IMapService mapService;
    private IMapModel realTimeMapModel;

    /// <summary>
    /// Becomes true at the end of RealTimeMapViewModel_Loaded and is reset by StopRealTimeMap.
    /// </summary>
    private bool isRealTimeMapLoaded;
    /// <summary>
    /// WhileDisposingWait polls this flag every 100 ms before tearing down the real-time map.
    /// </summary>
    private bool isDisposing;

    private DateTime overlayRenderedTime;
    private int latestOverlayTaskID;
    private int nextOverlayTaskID;

    /// <summary>
    /// Each subclass returns its own mode, which the handlers compare with
    /// EditedScenario.EditorMode.
    /// </summary>
    public abstract Melmevo.SatGen.Core.EditorMode EditorMode { get; }

    protected RealTimeEditorBase(Melmevo.SatGen.Core.SimulationModel scenario,
                                 RouteMapViewModel editor,
                                 ScenarioRouteViewModel2 routeGenerator,
                                 SimulationTimelineViewModel countGenerator,
                                 OutputViewModel outputService)
        : base(scenario)
    {
        this.editor = editor;
        this.routeGenerator = routeGenerator;
        this.countGenerator = countGenerator;
        this.outputService = outputService;

        // Both cancel commands ignore their parameter and forward straight to the matching
        // generator.
        this.cancelRouteGenerationCommand = new RelayCommand(o => this.routeGenerator.CancelRouteUpdate());
        this.cancelActiveSatelliteCountGenerationCommand = new RelayCommand(o => this.countGenerator.CancelRouteRefresh());

        // Route generator property changes go to MapManager_OnPropertyChanged and its RouteChanged
        // events go to HandleLocationChanged.
        routeGenerator.PropertyChanged += this.MapManager_OnPropertyChanged;
        routeGenerator.RouteChanged += this.HandleLocationChanged;
        countGenerator.PropertyChanged += this.WaypointManager_OnPropertyChanged;
        outputService.OutputStarted += this.OutputViewModel_OnStart;
        outputService.OutputPropertyChanged += this.OutputViewModel_OnPropertyChanged;
        outputService.OutputProgressChanged += this.OutputViewModel_OnProgressChanged;
        outputService.OutputCompleted += this.OutputViewModel_OnCompleted;
        outputService.OutputError += this.OutputViewModel_OnError;
        Melmevo.SatGen.ViewModelLocator.Settings.PropertyChanged += this.Settings_PropertyChanged;
    }

    public bool IsWaitingToGenerateRoute
    {
        get
        {
            // The three status flags are made mutually exclusive in priority order: waiting, then
            // generating the route, then generating the satellite count. If the simulation reports
            // both waiting and generating, only this flag reads true.
            return simulation.IsWaitingToGenerateRoute;
        }
    }

    public bool IsGeneratingRoute
    {
        get
        {
            return !this.IsWaitingToGenerateRoute && simulation.IsGeneratingRoute;
        }
    }

    public bool IsGeneratingActiveSatelliteCount
    {
        get
        {
            return !this.IsWaitingToGenerateRoute && !this.IsGeneratingRoute && simulation.IsGeneratingActiveSatelliteCount;
        }
    }

    public BaseMapViewModel MapViewModel
    {
        get
        {
            // The editor's own map is used unless live output is active and a real-time map view
            // model exists.
            if (!SerialPortFinder.IsLiveOutputActive(this.outputService) || this.RealTimeMapViewModel == null)
            {
                return this.editor.MapViewModel;
            }

            return this.RealTimeMapViewModel;
        }
    }

    protected virtual Melmevo.MapsLibrary.Win.ViewModels.RealTimeMapViewModel RealTimeMapViewModel
    {
        get
        {
            return this.realTimeMapVm;
        }
        set
        {
            // Both MapViewModel and StartSimulationTimeString depend on this value, so setting it
            // (including to null) announces both.
            this.realTimeMapVm = value;
            this.OnPropertyChangedUI(nameof(this.MapViewModel));
            this.OnPropertyChangedUI(nameof(this.StartSimulationTimeString));
        }
    }

    private readonly ICommand cancelRouteGenerationCommand;
    public ICommand CancelRouteGenerationCommand
    {
        get
        {
            return this.cancelRouteGenerationCommand;
        }
    }

    private readonly ICommand cancelActiveSatelliteCountGenerationCommand;
    public ICommand CancelActiveSatelliteCountGenerationCommand
    {
        get
        {
            return this.cancelActiveSatelliteCountGenerationCommand;
        }
    }

    private void UpdateOverlay(bool clearOverlay = false,
                               bool updateMarkers = false,
                               bool updateWaypoints = false,
                               bool updateDualAntennaRoute = false,
                               BaseMapViewModel viewModel = null)
    {
        // Overlay updates are skipped entirely when this editor is not the scenario's active mode.
        if (this.EditedScenario.EditorMode != this.EditorMode)
        {
            return;
        }

        this.editor.UpdateOverlay(this.routeGenerator,
                                  this.countGenerator,
                                  clearOverlay,
                                  updateMarkers,
                                  updateWaypoints,
                                  updateDualAntennaRoute,
                                  viewModel);
    }

    protected override void OnSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnSimulationPropertyChanged(sender, e);

        if (this.EditorMode != this.EditedScenario.EditorMode)
        {
            return;
        }

        switch (e.PropertyName)
        {
            // Because the flags derive from one another, a change in the waiting state re-raises
            // all three, and a change in route generation re-raises two.
            case nameof(this.IsWaitingToGenerateRoute):
                this.OnPropertyChangedUI(nameof(this.IsWaitingToGenerateRoute));
                this.OnPropertyChangedUI(nameof(this.IsGeneratingRoute));
                this.OnPropertyChangedUI(nameof(this.IsGeneratingActiveSatelliteCount));
                break;

            case nameof(this.IsGeneratingRoute):
                this.OnPropertyChangedUI(nameof(this.IsGeneratingRoute));
                this.OnPropertyChangedUI(nameof(this.IsGeneratingActiveSatelliteCount));
                break;

            case nameof(this.IsGeneratingActiveSatelliteCount):
                this.OnPropertyChangedUI(nameof(this.IsGeneratingActiveSatelliteCount));
                break;

            default:
                break;
        }
    }

    protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.EditedScenario_PropertyChanged(sender, e);

        switch (e.PropertyName)
        {
            case nameof(this.EditedMapModel.ShowRouteTrail):
                // A change to route-trail visibility redraws the overlay with only the markers
                // flag set.
                this.UpdateOverlay(false, true, false, false);
                break;

            default:
                break;
        }
    }

    private void RealTimeMapViewModel_Loaded(object sender, EventArgs e)
    {
        if (this.EditedScenario.EditorMode != this.EditorMode)
        {
            return;
        }

        // Returning here leaves the Loaded handler attached, so configuration is retried on a
        // later load once the model, service and view model are all set.
        if (this.realTimeMapModel == null || this.mapService == null || this.RealTimeMapViewModel == null)
        {
            return;
        }

        // The trajectory counts as live when no data was imported or when the imported type is
        // neither NMEA nor VBOX.
        var isLiveTrajectory = this.EditedScenario.ImportedTrajectoryData == null ||
                               this.EditedScenario.ImportedTrajectoryData.DataType is not (ImportedTrajectoryData.ImportedDataType.NMEA or ImportedTrajectoryData.ImportedDataType.VBOX);

        // Detaching first makes the configuration below run once per successful load.
        this.RealTimeMapViewModel.Loaded -= this.RealTimeMapViewModel_Loaded;
        this.RealTimeMapViewModel.ResetMapModel((Melmevo.MapsLibrary.Model.MapModel)this.realTimeMapModel);
        this.realTimeMapModel.MapMode = this.EditedMapModel.MapMode;
        this.RealTimeMapViewModel.ShowMapModeSelection = true;
        // For a live trajectory, the editor zoom is capped by one resource value and then raised
        // to at least another; imported NMEA or VBOX data keeps the editor zoom unchanged.
        this.RealTimeMapViewModel.MapModel.Zoom = isLiveTrajectory
            ? Math.Max(Math.Min(ResourceArrays.GetInt32(5), this.EditedMapModel.Zoom), ResourceArrays.GetInt32(60))
            : this.EditedMapModel.Zoom;
        this.isRealTimeMapLoaded = true;
    }

    private void MapManager_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (this.EditedScenario.EditorMode != this.EditorMode)
        {
            return;
        }

        // A property name matching the looked-up string clears and redraws the overlay.
        if (e.PropertyName == StringLookup.LookupString(17575))
        {
            this.UpdateOverlay(true, false, false, false);
        }
    }

    private void WaypointManager_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (this.EditorMode != this.EditedScenario.EditorMode)
        {
            return;
        }

        switch (e.PropertyName)
        {
            case nameof(this.countGenerator.DualAntennaRoutePoints):
                // Only the updateWaypoints flag is set for this redraw.
                this.UpdateOverlay(false, false, true, false);
                break;

            default:
                break;
        }
    }

    private void OutputViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (this.EditorMode != this.EditedScenario.EditorMode)
        {
            return;
        }

        if (e.PropertyName == nameof(BaseOutput.SimulationState))
        {
            // A SimulationState change replays the start handler with a null sender and start
            // arguments built from null.
            this.OutputViewModel_OnStart(null, new OutputStartedEventArgs(null));
        }
    }

    private void OutputViewModel_OnCompleted(object sender, OutputCompletedEventArgs e)
    {
        // Completion and error both end in TaskCompletedHandler, without the editor-mode check
        // used elsewhere.
        this.TaskCompletedHandler();
    }

    private void OutputViewModel_OnError(object sender, OutputErrorEventArgs e)
    {
        this.TaskCompletedHandler();
    }

    private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (this.EditorMode != this.EditedScenario.EditorMode)
        {
            return;
        }

        switch (e.PropertyName)
        {
            case nameof(AppSettings.CenterOnCurrentLocation):
            case nameof(AppSettings.MapZoomToCurrentLocation):
                // Either location-following setting regenerates the displayed route and then
                // redraws the overlay with only the dual-antenna flag set.
                this.editor.UpdateGeneratedRoute(null, true);
                this.UpdateOverlay(false, false, false, true);
                break;

            default:
                break;
        }
    }

    protected override void DisposeVM()
    {
        Melmevo.SatGen.ViewModelLocator.Settings.PropertyChanged -= this.Settings_PropertyChanged;
        outputService.OutputError -= this.OutputViewModel_OnError;
        outputService.OutputCompleted -= this.OutputViewModel_OnCompleted;
        outputService.OutputProgressChanged -= this.OutputViewModel_OnProgressChanged;
        outputService.OutputPropertyChanged -= this.OutputViewModel_OnPropertyChanged;
        outputService.OutputStarted -= this.OutputViewModel_OnStart;

        countGenerator.PropertyChanged -= this.WaypointManager_OnPropertyChanged;
        routeGenerator.PropertyChanged -= this.MapManager_OnPropertyChanged;
        routeGenerator.RouteChanged -= this.HandleLocationChanged;
        base.DisposeVM();
    }

    private void WhileDisposingWait()
    {
        // Blocks the calling thread, polling every 100 ms, until isDisposing clears, then runs
        // StopRealTimeMap synchronously on the UI dispatcher.
        while (this.isDisposing)
        {
            Task.Delay(100).Wait();
        }

        Application.Current.Dispatcher.Invoke(this.StopRealTimeMap);
    }

    private void StopRealTimeMap()
    {
        // Tidy up the RealTimeMap - back in the UI
        this.RealTimeMapViewModel?.Dispose();
        // Clearing the real-time view model makes MapViewModel resolve to the editor's map, so the
        // location copy below lands on the editor's map model.
        this.RealTimeMapViewModel = null;
        this.mapService = null;
        this.realTimeMapModel = null;

        this.isRealTimeMapLoaded = false;

        // Reset the map view model on completion.
        this.MapViewModel.MapModel.CurrentLocation = this.EditedMapModel.CurrentLocation;
        this.OnPropertyChangedUI(nameof(this.MapViewModel));
    }

    private void RedrawRoute()
    {
        // The route style is switched off, the map is redrawn, and the style is switched back on,
        // in that order.
        this.editor.ApplyRouteStyle(false);
        this.editor.MapService.RedrawMap();
        this.editor.ApplyRouteStyle(true);
    }

    private void ZoomToMarkers()
    {
        // Passes null to the editor's ZoomToMarkers.
        this.editor.ZoomToMarkers(null);
    }
}
