/*
 * An abstract WPF view model that binds the scenario editor's settings panel to the edited
 * scenario, the map model and the application settings object. Its properties read and write
 * straight through to those models, raising UI notifications only when a value really changes.
 * Delay and altitude-datum setters record the old value in UndoHistory before overwriting it. The
 * constructor subscribes to the map, route and output view models and to the map model, and
 * DisposeVM detaches all four handlers. Scenario property changes flow back in through
 * EditedScenario_PropertyChanged, which maps them onto this class's bindable property names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Melmevo.MapsLibrary.Model;
using Melmevo.Geodetics;
using Melmevo.Licensing;
using static Melmevo.MapsLibrary.Extensions;
using Melmevo.MapsLibrary.Providers;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using GravitationalModel = Melmevo.Geodetics.GravitationalModel;
using MapProvider = Melmevo.MapsLibrary.Model.MapProvider;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using System.Windows;
using Melmevo.SatGen.Core;
using ViewModelLocator = Melmevo.SatGen.ViewModelLocator;

internal abstract class SimulationSettingsViewModel : ScenarioEditorViewModel
{
    /// <summary>
    /// Injected collaborators shared with other view models; the constructor subscribes to events
    /// on LocationSource, UndoHistory and ModeSelectorSource, and DisposeVM unsubscribes them, so
    /// these references must stay the same instances for the object's lifetime.
    /// </summary>
    protected readonly RouteMapViewModel LocationSource;
    protected readonly ScenarioRouteViewModel2 UndoHistory;
    protected readonly ImportViewModel SimulationOptionsSource;
    protected readonly OutputViewModel ModeSelectorSource;
    private int selectedTabIndex;
    /// <summary>
    /// Not readonly because the valid geoids depend on the scenario's datum and earth model and are
    /// re-queried when either changes.
    /// </summary>
    private IEnumerable<GravitationalModel> availableHeightGeoids;
    private readonly List<RouteDefinition> availableRouteDefinitionModes;
    private readonly ICommand throwExceptionCommand;
    private readonly List<MapProvider> availableMapProviders;
    private readonly IEnumerable<Dynamics> availableDynamics;
    private readonly ICommand changeSimulationDateTimeToNowCommand;
    private readonly ICommand showDynamicsCommand;

    protected SimulationSettingsViewModel(SimulationModel simulationModel, RouteMapViewModel locationSource, ScenarioRouteViewModel2 undoHistory, ImportViewModel simulationOptionsSource, OutputViewModel modeSelectorSource)
        : base(simulationModel)
    {
        LocationSource = locationSource;
        UndoHistory = undoHistory;
        SimulationOptionsSource = simulationOptionsSource;
        ModeSelectorSource = modeSelectorSource;
        // Every Dynamics enum member, copied to an array once so the combo box list is fixed for
        // this instance.
        availableDynamics = ((Dynamics[])Enum.GetValues(typeof(Dynamics)))?.ToArray();
        // Computed from the scenario at construction; EditedScenario_PropertyChanged refreshes it
        // later through the AvailableHeightGeoids setter.
        availableHeightGeoids = EarthHelper.GetAvailableHeightGeoids(EditedScenario);
        availableMapProviders = new List<MapProvider>() { MapProviders.BingWorldStreetProvider, MapProviders.OpenStreetMapProvider, MapProviders.OpenCycleMapProvider, MapProviders.BingWorldHybridProvider };
        availableRouteDefinitionModes = Enum.GetValues<RouteDefinition>().ToList();
        changeSimulationDateTimeToNowCommand = new RelayCommand(ChangeSimulationDateTimeToNow);
        showDynamicsCommand = new RelayCommand(ShowDynamics);
        // The command parameter is turned into text and parsed as a boolean. scenario is null, so
        // assigning CanEdit raises a NullReferenceException. When the text parses as true, the
        // exception is caught and shown through the messenger. For any other text, the exception
        // leaves the command.
        throwExceptionCommand = new RelayCommand(delegate (object obj)
        {
            Scenario scenario = null;
            if (bool.TryParse(obj.ToString(), out bool result) && result)
            {
#pragma warning disable CS0168 // Variable is declared but never used
                try
                {
                    scenario.CanEdit = true;
                }
                catch (Exception ex)
                {
                    Melmevo.SatGen.Core.ViewModelLocator.Messenger.ShowError("The Edit button properly working, try again.", ex);
                }
#pragma warning restore CS0168 // Variable is declared but never used
            }
            else
            {
                scenario.CanEdit = true;
            }
        });

        // Each subscription here has a matching removal in DisposeVM; the handlers only re-raise
        // notifications or refresh derived values.
        EditedMapModel.PropertyChanged += EditedMapModel_PropertyChanged;
        LocationSource.MapChanged += OnScenarioChanged;
        UndoHistory.RouteChanged += OnHistoryChanged;
        ModeSelectorSource.PropertyChanged += ModeSelectorSource_PropertyChanged;
    }

    /// <summary>
    /// Reads live state from ModeSelectorSource on every get, but its change is only announced by
    /// RaiseAllOnPropertyChangedUI.
    /// </summary>
    public bool IsEnabled => !SerialPortFinder.IsLiveOutputActive(ModeSelectorSource);
    public bool CanEdit => EditedScenario.CanEdit;

    public bool UseCurrentDateTime => EditedScenario.OutputMode == OutputMode.RealTimeCurrent;
    public DateTime MinimumSimulationTime => new DateTime(1980, 1, 6);

    public DateTime SimulationTime
    {
        get => EditedScenario.SimulationTime;
        set
        {
            // The equality guard keeps a rebinding with an unchanged value from raising a
            // notification.
            if (value == EditedScenario.SimulationTime) return;
            EditedScenario.SimulationTime = value;
            OnPropertyChangedUI(nameof(SimulationTime));
        }
    }

    public TimeSpan SimulationLength
    {
        get => EditedScenario.SimulationLength;
        set
        {
            if (value == EditedScenario.SimulationLength) return;
            EditedScenario.SimulationLength = value;
            OnPropertyChangedUI(nameof(SimulationLength));
        }
    }

    /// <summary>
    /// A single location counts as a defined trajectory but not as a route; two or more are needed
    /// for IsRouteTrajectory.
    /// </summary>
    public bool IsTrajectoryDefined => EditedScenario.Locations.Count > 0;
    public bool IsRouteTrajectory => EditedScenario.Locations.Count > 1;

    public TimelineViewModel TimelineViewModel => Melmevo.SatGen.Core.ViewModelLocator.Get<TimelineViewModel>();

    public string TotalDistance
    {
        get
        {
            // Sums each location's inbound route distance, counting a missing route as 0, then
            // rounds to three decimals with Math.Round's default to-even rule. For example, 1.2344
            // + 2.5 gives 3.7344, which rounds to 3.734, shown as "3.734Km". The number is
            // formatted with the current culture.
            double totalDistance = Math.Round(EditedScenario.Locations.Sum(a => a.InboundRoute?.Distance ?? 0), 3);
            return $"{totalDistance}Km";
        }
    }

    public string TotalTravelTime
    {
        get
        {
            List<string> timeString = new List<string>();
            // Takes the duration from UndoHistory and shows only non-zero parts. Hours use whole
            // TotalHours, so 25 hours shows as "25hr", not days. 1 h 30 min 5 s gives "1hr 30m
            // 5s". 90 seconds gives "1m 30s". A duration under one second gives an empty string.
            TimeSpan travelTime = UndoHistory.GetTrajectoryDuration();
            if (travelTime.TotalHours >= 1)
            {
                timeString.Add($"{(int)travelTime.TotalHours}hr");
            }

            if (travelTime.Minutes > 0)
            {
                timeString.Add($"{travelTime.Minutes}m");
            }

            if (travelTime.Seconds > 0)
            {
                timeString.Add($"{travelTime.Seconds}s");
            }

            return string.Join(" ", timeString);
        }
    }

    public int SelectedTabIndex
    {
        get => selectedTabIndex;
        set
        {
            if (value == selectedTabIndex) return;
            selectedTabIndex = value;
            OnPropertyChangedUI(nameof(SelectedTabIndex));
        }
    }

    public IEnumerable<MapLocationViewModel> Locations => LocationSource.Locations;

    public double Altitude
    {
        get => EditedScenario.Altitude;
        set
        {
            if (value == EditedScenario.Altitude) return;
            EditedScenario.Altitude = value;
            OnPropertyChangedUI(nameof(Altitude));
        }
    }

    /// <summary>
    /// With no imported trajectory data, the scenario altitude is used.
    /// </summary>
    public virtual bool UseScenarioAltitude => EditedScenario.ImportedTrajectoryData?.UseScenarioAltitude ?? true;

    public bool UseElevation
    {
        get => EditedScenario.UseElevation;
        set
        {
            if (value == EditedScenario.UseElevation) return;
            EditedScenario.UseElevation = value;
            OnPropertyChangedUI(nameof(UseElevation));
        }
    }

    public double DefaultTargetSpeed
    {
        // Backed by the shared settings object rather than the scenario, so the value carries
        // across scenarios. The setter saves settings immediately.
        get => ViewModelLocator.Settings.DefaultTargetSpeed;
        set
        {
            if (value == ViewModelLocator.Settings.DefaultTargetSpeed) return;
            ViewModelLocator.Settings.DefaultTargetSpeed = value;
            ViewModelLocator.Settings.Save();
            OnPropertyChangedUI(nameof(DefaultTargetSpeed));
        }
    }

    public double DefaultApexDistanceLimit
    {
        get => ViewModelLocator.Settings.DefaultApexDistanceLimit;
        // This setter has no equality guard, so every assignment saves settings and raises the
        // notification even when the value is unchanged.
        set
        {
            ViewModelLocator.Settings.DefaultApexDistanceLimit = value;
            ViewModelLocator.Settings.Save();
            OnPropertyChangedUI(nameof(DefaultApexDistanceLimit));
        }
    }

    public List<RouteDefinition> AvailableRouteDefinitionModes => availableRouteDefinitionModes;

    public RouteDefinition RouteDefinitionMode
    {
        // Writes to the shared settings object but does not call Save here.
        get => ViewModelLocator.Settings.RouteDefinitionMode;
        set
        {
            if (value == ViewModelLocator.Settings.RouteDefinitionMode) return;
            ViewModelLocator.Settings.RouteDefinitionMode = value;
            OnPropertyChangedUI(nameof(RouteDefinitionMode));
        }
    }

    public int RouteDefinitionPerformanceLimit
    {
        get => ViewModelLocator.Settings.RouteDefinitionPerformanceLimit;
        set
        {
            if (value == ViewModelLocator.Settings.RouteDefinitionPerformanceLimit) return;
            ViewModelLocator.Settings.RouteDefinitionPerformanceLimit = value;
            OnPropertyChangedUI(nameof(RouteDefinitionPerformanceLimit));
        }
    }

    public ICommand ThrowExceptionCommand => throwExceptionCommand;

    public List<MapProvider> AvailableMapProviders => availableMapProviders;

    public MapProvider MapProvider
    {
        // The setter always assigns, notifies and saves, even for the same provider. The chosen
        // provider also becomes the default stored in settings.
        get => EditedMapModel.MapProvider;
        set
        {
            EditedMapModel.MapProvider = value;
            OnPropertyChangedUI(nameof(MapProvider));
            ViewModelLocator.Settings.DefaultMapProvider = value;
            ViewModelLocator.Settings.Save();
        }
    }

    public IEnumerable<Dynamics> AvailableDynamics => availableDynamics;

    public Dynamics Dynamics
    {
        get => EditedScenario.Dynamics;
        set
        {
            if (value == EditedScenario.Dynamics) return;
            EditedScenario.Dynamics = value;
            OnPropertyChangedUI(nameof(Dynamics));
        }
    }

    public IEnumerable<GravitationalModel> AvailableHeightGeoids
    {
        get => availableHeightGeoids;
        private set
        {
            // Reference comparison: a fresh sequence from GetAvailableHeightGeoids always counts
            // as a change and notifies.
            if (value == availableHeightGeoids) return;
            availableHeightGeoids = value;
            OnPropertyChangedUI(nameof(AvailableHeightGeoids));
        }
    }

    public GravitationalModel HeightGeoid
    {
        get => EditedScenario.AltitudeDatum;
        set
        {
            // The pending undo value is recorded under the scenario property name "AltitudeDatum",
            // and it must be taken before the assignment, or the new value would be stored as the
            // old one.
            if (value == EditedScenario.AltitudeDatum) return;
            UndoHistory.SetPendingValue(nameof(EditedScenario.AltitudeDatum), EditedScenario.AltitudeDatum);
            EditedScenario.AltitudeDatum = value;
            OnPropertyChangedUI(nameof(HeightGeoid));
        }
    }

    public double ElevationMask
    {
        get => EditedScenario.ElevationMask;
        set
        {
            if (value == EditedScenario.ElevationMask) return;
            EditedScenario.ElevationMask = value;
            OnPropertyChangedUI(nameof(ElevationMask));
        }
    }

    public bool TrueHorizon
    {
        get => EditedScenario.TrueHorizon;
        set
        {
            if (value == EditedScenario.TrueHorizon) return;
            EditedScenario.TrueHorizon = value;
            OnPropertyChangedUI(nameof(TrueHorizon));
        }
    }

    public bool IsStartDelayEnabled
    {
        get => EditedScenario.IsStartDelayEnabled;
        set
        {
            if (value == EditedScenario.IsStartDelayEnabled) return;
            // As with the other undo-tracked setters, the current value is captured first. The key
            // is the view-model property name, which matches the scenario's property name.
            UndoHistory.SetPendingValue(nameof(IsStartDelayEnabled), EditedScenario.IsStartDelayEnabled);
            EditedScenario.IsStartDelayEnabled = value;
            OnPropertyChangedUI(nameof(IsStartDelayEnabled));
        }
    }

    public TimeSpan StartDelay
    {
        get => EditedScenario.StartDelay;
        set
        {
            if (value == EditedScenario.StartDelay) return;
            UndoHistory.SetPendingValue(nameof(StartDelay), EditedScenario.StartDelay);
            EditedScenario.StartDelay = value;
            OnPropertyChangedUI(nameof(StartDelay));
        }
    }

    public bool IsEndDelayEnabled
    {
        get => EditedScenario.IsEndDelayEnabled;
        set
        {
            if (value == EditedScenario.IsEndDelayEnabled) return;
            UndoHistory.SetPendingValue(nameof(IsEndDelayEnabled), EditedScenario.IsEndDelayEnabled);
            EditedScenario.IsEndDelayEnabled = value;
            OnPropertyChangedUI(nameof(IsEndDelayEnabled));
        }
    }

    public TimeSpan EndDelay
    {
        get => EditedScenario.EndDelay;
        set
        {
            if (value == EditedScenario.EndDelay) return;
            UndoHistory.SetPendingValue(nameof(EndDelay), EditedScenario.EndDelay);
            EditedScenario.EndDelay = value;
            OnPropertyChangedUI(nameof(EndDelay));
        }
    }

    public WorldBaseMapType WorldBaseMap
    {
        // Stored on the simulation model, not the scenario, so it is not part of the edited
        // scenario.
        get => SatGenSimulationModel.WorldBaseMap;
        set
        {
            if (value == SatGenSimulationModel.WorldBaseMap) return;
            SatGenSimulationModel.WorldBaseMap = value;
            OnPropertyChangedUI(nameof(WorldBaseMap));
        }
    }

    public ICommand ChangeSimulationDateTimeToNowCommand => changeSimulationDateTimeToNowCommand;

    public ICommand ShowDynamicsCommand => showDynamicsCommand;

    /// <summary>
    /// Pushes the scenario-wide elevation flag onto every location, overwriting any per-location
    /// value.
    /// </summary>
    protected void ApplyElevationToLocations()
    {
        foreach (MapLocation location in EditedScenario.Locations)
        {
            location.UseElevation = UseElevation;
        }
    }

    /// <summary>
    /// Only locations with an inbound route carry a target speed; others are skipped.
    /// </summary>
    protected void ApplyTargetSpeedToLocations()
    {
        foreach (MapLocation location in EditedScenario.Locations)
        {
            if (location.InboundRoute != null) location.InboundRoute.TargetSpeed = DefaultTargetSpeed;
        }
    }

    /// <summary>
    /// Same rule as ApplyTargetSpeedToLocations: locations without an inbound route are left alone.
    /// </summary>
    protected void ApplyApexDistanceLimitToLocations()
    {
        foreach (MapLocation location in EditedScenario.Locations)
        {
            if (location.InboundRoute != null) location.InboundRoute.ApexDistanceLimit = DefaultApexDistanceLimit;
        }
    }

    /// <summary>
    /// For any preset other than Custom, the preset's horizontal velocity becomes both the default
    /// target speed and every route's target speed. For example, 10 m/s converts to 36 km/h.
    /// Assigning DefaultTargetSpeed also saves settings. A Custom selection leaves all speeds
    /// untouched.
    /// </summary>
    protected virtual void UpdateSpeedFromDynamics()
    {
        if (EditedScenario.Dynamics == Dynamics.Custom) return;
        double targetSpeed = TransportHelper.GetDynamics(EditedScenario).HorizontalVelocity;
        targetSpeed = TransportHelper.MetersPerSecondToKilometersPerHour(ref targetSpeed);
        DefaultTargetSpeed = targetSpeed;

        foreach (MapLocation location in EditedScenario.Locations)
        {
            if (location.InboundRoute != null) location.InboundRoute.TargetSpeed = targetSpeed;
        }
        OnPropertyChanged(nameof(DefaultTargetSpeed), false);
    }

    /// <summary>
    /// Both flags are passed to GetUTCNow; going through the SimulationTime setter raises the
    /// notification.
    /// </summary>
    private void ChangeSimulationDateTimeToNow(object obj)
    {
        SimulationTime = OutputHelper.GetUTCNow(true, true);
    }

    /// <summary>
    /// Opens the dynamics editor as a modal dialog owned by the main window. While it is open,
    /// DynamicsVM_PropertyChanged rebuilds custom dynamics on each edit. After it closes, the build
    /// runs once more so the final values are kept. The handler is removed before disposing the
    /// dialog's view model.
    /// </summary>
    private void ShowDynamics(object obj)
    {
        DynamicsViewModel dynamicsViewModel = new DynamicsViewModel(EditedScenario);

        dynamicsViewModel.PropertyChanged += DynamicsVM_PropertyChanged;
        DynamicsControl dynamicsControl = new DynamicsControl(dynamicsViewModel) { Owner = Application.Current.MainWindow };
        dynamicsControl.ShowDialog();

        if (EditedScenario.Dynamics == Dynamics.Custom)
        {
            EditedScenario.CustomDynamics = dynamicsViewModel.BuildDynamics();
        }

        dynamicsViewModel.PropertyChanged -= DynamicsVM_PropertyChanged;
        dynamicsViewModel.Dispose();

    }

    /// <summary>
    /// No totals are refreshed while the simulation is generating a route; later route events or a
    /// full refresh update them.
    /// </summary>
    protected virtual void OnHistoryChanged(object sender, RouteChangedEventArgs e)
    {
        if (simulation.IsGeneratingRoute) return;
        OnPropertyChangedUI(nameof(TotalDistance));
        OnPropertyChangedUI(nameof(TotalTravelTime));
    }

    /// <summary>
    /// Re-raises the output view model's L5 band change under the name SelectedL5Signal, the name
    /// used by bindings on this view model.
    /// </summary>
    private void ModeSelectorSource_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "UserSelectedBandForL5")
        {
            RaisePropertyChangedOnUI("SelectedL5Signal");
        }
    }

    /// <summary>
    /// Altitude edits in the dynamics dialog are ignored. Any other property rebuilds the custom
    /// dynamics, but only when the scenario is set to Custom.
    /// </summary>
    private void DynamicsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is DynamicsViewModel dynamicsVM)
        {
            switch (e.PropertyName)
            {
                case nameof(EditedScenario.Altitude):
                    break;
                default:
                    if (EditedScenario.Dynamics == Dynamics.Custom)
                    {
                        EditedScenario.CustomDynamics = dynamicsVM.BuildDynamics();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Keeps the MapProvider binding current when the map model changes its provider itself.
    /// </summary>
    private void EditedMapModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MapProvider))
        {
            OnPropertyChangedUI(nameof(MapProvider));
        }
    }

    /// <summary>
    /// Translates scenario property names into this view model's names. The base handler runs
    /// first. AltitudeDatum and EarthModel also rebuild the geoid list because valid geoids depend
    /// on both. A Dynamics change also recalculates speeds through UpdateSpeedFromDynamics.
    /// </summary>
    protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.EditedScenario_PropertyChanged(sender, e);
        switch (e.PropertyName)
        {
            case nameof(EditedScenario.CanEdit):
                OnPropertyChangedUI(nameof(CanEdit));
                break;
            case nameof(EditedScenario.OutputMode):
                OnPropertyChangedUI(nameof(UseCurrentDateTime));
                break;
            case nameof(EditedScenario.SimulationTime):
                OnPropertyChangedUI(nameof(SimulationTime));
                break;
            case nameof(EditedScenario.SimulationLength):
                OnPropertyChangedUI(nameof(SimulationLength));
                break;
            case nameof(EditedScenario.ImportedTrajectoryData):
                OnPropertyChangedUI(nameof(UseScenarioAltitude));
                break;
            case nameof(EditedScenario.AltitudeDatum):
                AvailableHeightGeoids = EarthHelper.GetAvailableHeightGeoids(EditedScenario);
                OnPropertyChangedUI(nameof(HeightGeoid));
                break;
            case nameof(EditedScenario.Dynamics):
                OnPropertyChangedUI(nameof(Dynamics));
                UpdateSpeedFromDynamics();
                break;
            // Matched by string literal; this view model itself has no EarthModel property.
            case "EarthModel":
                OnPropertyChangedUI("EarthModel");
                AvailableHeightGeoids = EarthHelper.GetAvailableHeightGeoids(EditedScenario);
                OnPropertyChangedUI(nameof(HeightGeoid));
                break;
            case nameof(EditedScenario.IsStartDelayEnabled):
                OnPropertyChangedUI(nameof(IsStartDelayEnabled));
                break;
            case nameof(EditedScenario.StartDelay):
                OnPropertyChangedUI(nameof(StartDelay));
                break;
            case nameof(EditedScenario.IsEndDelayEnabled):
                OnPropertyChangedUI(nameof(IsEndDelayEnabled));
                break;
            case nameof(EditedScenario.EndDelay):
                OnPropertyChangedUI(nameof(EndDelay));
                break;
        }
    }

    /// <summary>
    /// A map marker change can change the location count and the routes, so every value derived
    /// from Locations is refreshed.
    /// </summary>
    protected virtual void OnScenarioChanged(object sender, MarkerEventArgs e)
    {
        OnPropertyChangedUI(nameof(Locations));
        OnPropertyChangedUI(nameof(IsTrajectoryDefined));
        OnPropertyChangedUI(nameof(IsRouteTrajectory));
        OnPropertyChangedUI(nameof(TotalDistance));
        OnPropertyChangedUI(nameof(TotalTravelTime));
    }

    /// <summary>
    /// Copies the simulation model's base map into WorldBaseMap, but the setter's equality guard
    /// compares it with that same model value.
    /// </summary>
    protected override void OnSimulationPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnSimulationPropertyChanged(sender, e);
        if (e.PropertyName == nameof(SatGenSimulationModel.WorldBaseMap))
        {
            WorldBaseMap = SatGenSimulationModel.WorldBaseMap;
        }
    }

    /// <summary>
    /// Called to re-announce every bound value at once. Values refreshed only through their own
    /// events, such as the totals and the geoid list, are not included here.
    /// </summary>
    protected override void RaiseAllOnPropertyChangedUI()
    {
        base.RaiseAllOnPropertyChangedUI();
        OnPropertyChangedUI(nameof(IsEnabled));
        OnPropertyChangedUI(nameof(CanEdit));
        OnPropertyChangedUI(nameof(UseCurrentDateTime));
        OnPropertyChangedUI(nameof(SimulationTime));
        OnPropertyChangedUI(nameof(SimulationLength));
        OnPropertyChangedUI(nameof(IsTrajectoryDefined));
        OnPropertyChangedUI(nameof(IsRouteTrajectory));
        OnPropertyChangedUI(nameof(Altitude));
        OnPropertyChangedUI(nameof(UseScenarioAltitude));
        OnPropertyChangedUI(nameof(UseElevation));
        OnPropertyChangedUI(nameof(DefaultTargetSpeed));
        OnPropertyChangedUI(nameof(DefaultApexDistanceLimit));
        OnPropertyChangedUI(nameof(RouteDefinitionMode));
        OnPropertyChangedUI(nameof(RouteDefinitionPerformanceLimit));
        OnPropertyChangedUI(nameof(MapProvider));
        OnPropertyChangedUI(nameof(Dynamics));
        OnPropertyChangedUI(nameof(HeightGeoid));
        OnPropertyChangedUI(nameof(ElevationMask));
        OnPropertyChangedUI(nameof(TrueHorizon));
        OnPropertyChangedUI(nameof(IsStartDelayEnabled));
        OnPropertyChangedUI(nameof(StartDelay));
        OnPropertyChangedUI(nameof(IsEndDelayEnabled));
        OnPropertyChangedUI(nameof(EndDelay));
    }

    /// <summary>
    /// Removes the constructor's four subscriptions in reverse order before the base cleanup.
    /// Without this, the longer-lived sources would keep this view model reachable through their
    /// event handler lists.
    /// </summary>
    protected override void DisposeVM()
    {
        ModeSelectorSource.PropertyChanged -= ModeSelectorSource_PropertyChanged;
        UndoHistory.RouteChanged -= OnHistoryChanged;
        LocationSource.MapChanged -= OnScenarioChanged;
        EditedMapModel.PropertyChanged -= EditedMapModel_PropertyChanged;
        base.DisposeVM();
    }
}
