using System;
using System.Collections.Generic;
using System.Threading;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.Kinematics;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Melmevo.DataTypes.Win;

internal partial class ScenarioRouteViewModel2 : ScenarioEditorViewModel
{
    #region Fields

    /// <summary>
    /// The associated edit context.
    /// </summary>
    private readonly RouteMapViewModel editContext;

    /// <summary>
    /// A reference to the Satellite service that provides the satellite positions.
    /// </summary>
    private readonly SatellitesService satellitesService;

    /// <summary>
    /// A reference to the Trajectory Service that provides the trajectory.
    /// </summary>
    private readonly TrajectoryService trajectoryService;

    /// <summary>
    /// A reference to the Sample Applicator Action.
    /// </summary>
    private readonly CoefficientTimer trajectoryApplicator;

    /// <summary>
    /// The buffered <see cref="Scenario"/> properties.
    /// </summary>
    private readonly Dictionary<string, object> updatedScenarioProperties;

    /// <summary>
    /// A flag to indicate if the buffered properties are being applied.
    /// </summary>
    private bool windowClosing;

    /// <summary>
    /// The route waypoints.
    /// </summary>
    private List<Waypoint> routeWaypoints;

    /// <summary>
    /// is showing route breakdown.
    /// </summary>
    private bool showRouteBreakdown;

    /// <summary>
    /// The event raised to indicate a change to the route.
    /// </summary>
    private EventHandler<RouteChangedEventArgs> routeChanged;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ScenarioRouteViewModel2"/> class.
    /// </summary>
    /// <param name="simulationModel">The simulation model.</param>
    /// <param name="editContext">The associated edit context.</param>
    /// <param name="satellitesService">The satellites service.</param>
    /// <param name="trajectoryService">The trajectory service.</param>
    public ScenarioRouteViewModel2(SimulationModel simulationModel, RouteMapViewModel editContext, SatellitesService satellitesService, TrajectoryService trajectoryService) : base(simulationModel)
    {
        this.editContext = editContext;
        this.satellitesService = satellitesService;
        this.trajectoryService = trajectoryService;

        // 1280 / 128 evaluates to 10 at compile time.
        this.trajectoryApplicator = new CoefficientTimer(
            "RouteApplicator",
            1280 / 128,
            new CoefficientTimer.TimedAction(this.ApplyTrajectoryWithDelay, null),
            new CoefficientTimer.TimedAction(this.ApplyTrajectoryDispatchWithDelay, null),
            new CoefficientTimer.TimedAction(this.ApplyTrajectory, null),
            new CoefficientTimer.TimedAction(this.ApplyTrajectoryDispatch, null));

        this.updatedScenarioProperties = new Dictionary<string, object>();

        this.editContext.MapViewModel.Initialised += this.MapViewModel_Initialised;
        this.editContext.MapChanged += this.EditContext_MapChanged;
        ((BasePropertyChanged)this.trajectoryService).PropertyChanged += this.TrajectoryService_PropertyChanged;
    }

    #endregion

    #region Events

    /// <summary>
    /// Occurs when the route changes.
    /// </summary>
    public event EventHandler<RouteChangedEventArgs> RouteChanged
    {
        // Lock-free add: delegates are immutable, so Combine builds a new list, and
        // CompareExchange stores it only if the field still holds the list that was read. If
        // another thread changed it in between, the loop retries against the newer value, so no
        // concurrent subscription is lost.
        add
        {
            EventHandler<RouteChangedEventArgs> prevHandler;
            EventHandler<RouteChangedEventArgs> newHandler = this.routeChanged;
            do
            {
                prevHandler = newHandler;
                EventHandler<RouteChangedEventArgs> handler = (EventHandler<RouteChangedEventArgs>)Delegate.Combine(prevHandler, value);
                newHandler = Interlocked.CompareExchange(ref this.routeChanged, handler, prevHandler);
            }
            while (!object.ReferenceEquals(newHandler, prevHandler));
        }
        // Same retry loop as add, with Remove. Removing a handler that is not subscribed leaves
        // the list unchanged and the loop ends on the first pass.
        remove
        {
            EventHandler<RouteChangedEventArgs> prevHandler;
            EventHandler<RouteChangedEventArgs> newHandler = this.routeChanged;
            do
            {
                prevHandler = newHandler;
                EventHandler<RouteChangedEventArgs> handler = (EventHandler<RouteChangedEventArgs>)Delegate.Remove(prevHandler, value);
                newHandler = Interlocked.CompareExchange(ref this.routeChanged, handler, prevHandler);
            }
            while (!object.ReferenceEquals(newHandler, prevHandler));
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the route waypoints.
    /// </summary>
    public IReadOnlyList<Waypoint> RouteWaypoints => this.routeWaypoints;

    /// <summary>
    /// Gets or sets a value indicating whether the route breakdown is shown.
    /// </summary>
    public bool ShowRouteBreakdown
    {
        get => this.showRouteBreakdown;
        set
        {
            // Equal values return early, so no redundant PropertyChanged is raised.
            if (value == this.showRouteBreakdown)
            {
                return;
            }

            this.showRouteBreakdown = value;
            this.OnPropertyChanged(nameof(this.ShowRouteBreakdown));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether an additional smoothing step is applied to the routes latitude and longtitude values
    /// </summary>
    public bool ApplyRouteSmoothing
    {
        get { return this.trajectoryService.ApplyRouteSmoothing; }
        set
        {
            this.trajectoryService.ApplyRouteSmoothing = value;
            // Change notification is raised even when the value did not change.
            this.OnPropertyChangedUI(nameof(this.ApplyRouteSmoothing));
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the curve detection algorithm is applied to the generated trajectory.
    /// </summary>
    public bool ApplyCurveDetection
    {
        get { return this.trajectoryService.ApplyCurveDetection; }
        set
        {
            this.trajectoryService.ApplyCurveDetection = value;
            this.OnPropertyChangedUI(nameof(this.ApplyCurveDetection));
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Converts the simulation time into a date time.
    /// </summary>
    /// <param name="time">The new time.</param>
    /// <returns>A date time for the time.</returns>
    public DateTime ToSimulationTime(double? time)
    {
        // A null time counts as zero seconds, which gives the scenario's start time.
        DateTime dateTime = this.EditedScenario.SimulationTime.AddSeconds(time.GetValueOrDefault());

        return dateTime;
    }

    /// <summary>
    /// Bufffers a change to a scenario property.
    /// </summary>
    /// <param name="propertyName">The property to change.</param>
    /// <param name="data">The associated new data.</param>
    public void SetPendingValue(string propertyName, object data)
    {
        // The last value buffered under a name replaces any earlier one. The type is not checked
        // until the value is applied.
        this.updatedScenarioProperties[propertyName] = data;
    }

    /// <summary>
    /// Applies the buffered <see cref="Scenario"/> properties.
    /// </summary>
    private void ApplyScenarioProperties()
    {
        // The flag stays set while buffered values are written. Changes to the six properties
        // guarded in OnEditedScenarioPropertyChanged then do not each schedule a regeneration.
        this.windowClosing = true;
        foreach (KeyValuePair<string, object> kvp in this.updatedScenarioProperties)
        {
            switch (kvp.Key)
            {
                case nameof(Scenario.AltitudeDatum):
                    // Each value must be exactly the type cast here, or InvalidCastException is
                    // thrown before the buffer is cleared and the flag is reset. Keys without a
                    // case are ignored.
                    this.EditedScenario.AltitudeDatum = (GravitationalModel)kvp.Value;
                    break;
                case nameof(Scenario.IsStartDelayEnabled):
                    this.EditedScenario.IsStartDelayEnabled = (bool)kvp.Value;
                    break;
                case nameof(Scenario.StartDelay):
                    this.EditedScenario.StartDelay = (TimeSpan)kvp.Value;
                    break;
                case nameof(Scenario.IsEndDelayEnabled):
                    this.EditedScenario.IsEndDelayEnabled = (bool)kvp.Value;
                    break;
                case nameof(Scenario.EndDelay):
                    this.EditedScenario.EndDelay = (TimeSpan)kvp.Value;
                    break;
            }
        }

        this.updatedScenarioProperties.Clear();
        this.windowClosing = false;
    }

    /// <summary>
    /// Gets the duration of the generated trajectory.
    /// </summary>
    /// <returns>The duration (in seconds) of the generated route.</returns>
    public TimeSpan GetTrajectoryDuration()
    {
        return this.trajectoryService.GetTrajectoryDuration();
    }

    /// <summary>
    /// Gets the distance interval used when generating the route.
    /// </summary>
    /// <returns>The distance interval (in metres) used to generate the route.</returns>
    public double GetRoutePositionInterval()
    {
        return this.trajectoryService.GetRoutePositionInterval();
    }

    /// <summary>
    /// Gets the satellites for a passed in time.
    /// </summary>
    /// <param name="time">The required time.</param>
    /// <returns>The satellites for the past in time.</returns>
    public Dictionary<ConstellationType, ObservableRangeCollection<SatelliteObservation>> GetSatellites(DateTime time)
    {
        return this.satellitesService.GetSatellites(time);
    }

    /// <summary>
    /// Gets a waypoint on the trajectory.
    /// </summary>
    /// <param name="numberOfWaypoints">The number of waypoints.</param>
    /// <returns>The singled out waypoint.</returns>
    public Waypoint GetWaypointOnRoute(int? numberOfWaypoints)
    {
        return this.trajectoryService.GetWaypointOnRoute(numberOfWaypoints, this.simulation.EditedRoute);
    }

    /// <summary>
    /// Gets the waypoints for trajectory geometry.
    /// </summary>
    /// <param name="applyStartdelay">A flag to indicate if the trajectory start delay should be applied.</param>
    /// <param name="applyEndDelay">A flag to indicate if the trajectory end delay should be applied.</param>
    /// <returns>A list of route waypoints.</returns>
    public List<Waypoint> GetWaypointsForRoute(bool applyStartdelay, bool applyEndDelay)
    {
        return this.trajectoryService.GetWaypointsForRoute(this.EditedScenario, applyStartdelay, applyEndDelay);
    }

    /// <summary>
    /// Loads a read-only trajectory to use start delay and end delay
    /// </summary>
    public void LoadReadOnlyTrajectory(FixedLengthTrajectory routeTrajectory, string filename, object filter = null)
    {
        this.trajectoryService.LoadReadOnlyTrajectory(routeTrajectory, filename, filter);
    }

    /// <summary>
    /// Requests a regeneration of the route.
    /// <param name="cancelPending">A flag indicating whether to cancel a pending update first.</param>
    /// <param name="delay">An optional delay.</param>
    /// </summary>
    public void RequestRouteUpdate(bool cancelPending = true, TimeSpan? delay = default)
    {
        // The applicator is assigned only after the base constructor has run. This guard covers
        // calls that arrive before that assignment.
        if (this.trajectoryApplicator == null)
        {
            return;
        }

        if (cancelPending)
        {
            this.CancelRouteUpdate();
        }

        // The waiting flag is set before scheduling, so it is already true while the delay runs.
        this.simulation.IsWaitingToGenerateRoute = true;
        this.trajectoryApplicator.Schedule(delay);
    }

    /// <summary>
    /// Cancels a pending route update.
    /// </summary>
    public void CancelRouteUpdate()
    {
        // The stop is requested without waiting for it to finish.
        this.trajectoryApplicator?.StopAsync();
    }

    /// <summary>
    /// Applies the trajectory.
    /// </summary>
    /// <param name="actionData">The associated cancellation token source.</param>
    private void ApplyTrajectory(CancellationTokenSource actionData)
    {
        ////Create trajectory
        bool yieldChunk = false;

        // Listeners are reset to an empty route before generation starts, so later chunks are
        // appended to a cleared state rather than to the previous route.
        this.simulation.OnGeneratedRouteUpdated(Array.Empty<PositionAlongRoute>(), true);
        this.routeChanged?.Invoke(this, new RouteChangedEventArgs(this.simulation.EditedRoute));

        // The callback runs once per generated chunk. It forwards each chunk to the simulation and
        // to listeners as an append (Reset false), and records that at least one chunk was
        // delivered.
        IEnumerable<PositionAlongRoute> routeData = this.trajectoryService.GetRoutePositions(this.EditedScenario, this.simulation.EditedRoute, chunkPositions =>
        {
            yieldChunk = true;
            this.simulation.OnGeneratedRouteUpdated(chunkPositions, false);
            this.routeChanged?.Invoke(this, new RouteChangedEventArgs(this.simulation.EditedRoute, chunkPositions));
        }, null, this.GetRoutePositionInterval(), actionData);

        // On cancellation this returns early. IsGeneratingRoute and the buffered properties are
        // left unchanged, and any chunks already sent remain with listeners after the reset that
        // started this run.
        if (actionData.IsCancellationRequested)
        {
            return;
        }

        // The full result is published only when no chunks were streamed. Otherwise listeners
        // already hold every position, and sending them again would duplicate them.
        if (!yieldChunk)
        {
            this.simulation.OnGeneratedRouteUpdated(routeData, true);
        }

        // Buffered properties are discarded here without being applied to the scenario.
        this.updatedScenarioProperties.Clear();

        this.simulation.IsGeneratingRoute = false;

        // This closing event uses the route-only constructor, so it carries no positions and has
        // Reset set to true.
        this.routeChanged?.Invoke(this, new RouteChangedEventArgs(this.simulation.EditedRoute));
    }

    /// <summary>
    /// Applies the using dispatch.
    /// </summary>
    /// <param name="actionData">The associated action data.</param>
    private void ApplyTrajectoryDispatch(CancellationTokenSource actionData)
    {
        // Publishes an empty route without generating any positions, then ends the generating
        // state in the same way as ApplyTrajectory.
        this.simulation.OnGeneratedRouteUpdated(Array.Empty<PositionAlongRoute>(), true);
        this.updatedScenarioProperties.Clear();

        this.simulation.IsGeneratingRoute = false;

        this.routeChanged?.Invoke(this, new RouteChangedEventArgs(this.simulation.EditedRoute));
    }

    /// <summary>
    /// Stores the edited scenario's simulation time and length as the defaults.
    /// </summary>
    private void WindowClosing()
    {
        // The null-forgiving operator assumes Settings is set; if it is null, the assignment
        // throws NullReferenceException. This method runs from both UnsubscribeScenario and
        // DisposeVM, so the defaults can be saved twice.
        Melmevo.SatGen.ViewModelLocator.Settings!.DefaultScenarioSimulationTime = this.EditedScenario.SimulationTime;
        Melmevo.SatGen.ViewModelLocator.Settings.DefaultScenarioSimulationLength = this.EditedScenario.SimulationLength;
        Melmevo.SatGen.ViewModelLocator.Settings.Save();
    }

    #endregion

    #region Event Callback Methods

    /// <summary>
    /// Handles the Initialised event of the MapViewModel control.
    /// </summary>
    /// <param name="sender">The <see cref="object"/> instance containing the event data.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void MapViewModel_Initialised(object sender, EventArgs e)
    {
        // The first generation after the map initialises keeps any already scheduled run and
        // passes no delay.
        this.RequestRouteUpdate(false);
    }

    /// <summary>
    /// Handles the MapChanged event of the edit context.
    /// </summary>
    /// <param name="sender">The <see cref="object"/> instance containing the event data.</param>
    /// <param name="e">The <see cref="MarkerEventArgs"/> instance containing the event data.</param>
    private void EditContext_MapChanged(object sender, MarkerEventArgs e)
    {
        // Scenarios that cannot be edited never trigger a regeneration from map events.
        if (!this.EditedScenario.CanEdit)
        {
            return;
        }

        switch (e.Event)
        {
            case MarkerEventArgs.EventKind.StartEndDelayChanged:
            case MarkerEventArgs.EventKind.RouteChanged:
                // No regeneration while an import is in progress. The MapChanged event is dropped
                // here rather than deferred.
                if (ViewModelLocator.Get<ImportViewModel>().ImportStatus == Melmevo.SatGen.ImportStatus.Importing)
                {
                    break;
                }

                // Cancelling the pending run and rescheduling with a one-second delay means a
                // burst of edits produces only one generation, started one second after the last
                // edit.
                this.RequestRouteUpdate(true, TimeSpan.FromSeconds(1));
                break;
            case MarkerEventArgs.EventKind.EditedScenarioChanged:
            case MarkerEventArgs.EventKind.EditedRouteChanged:
                switch (e.PropertyName)
                {
                    case nameof(Scenario.SimulationLength):
                    case nameof(Scenario.SimulationTime):
                    case "GravitationalOriginAntennaHeight":
                        this.RequestRouteUpdate(true, TimeSpan.FromSeconds(1));
                        break;
                    default:
                        // The property name returned by this lookup also triggers a regeneration.
                        if (e.PropertyName == StringLookup.LookupString(24585))
                        {
                            this.RequestRouteUpdate(true, TimeSpan.FromSeconds(1));
                        }

                        break;
                }

                break;
        }
    }

    /// <summary>
    /// Handles the route content changed.
    /// </summary>
    private void TrajectoryService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(TrajectoryService.ApplyCurveDetection):
                // Mirrors the service change onto this view model's bound property, then schedules
                // a debounced regeneration.
                this.RaisePropertyChangedOnUI(nameof(this.ApplyCurveDetection));
                this.RequestRouteUpdate(true, TimeSpan.FromSeconds(1));
                break;

            case nameof(TrajectoryService.ApplyRouteSmoothing):
                this.RaisePropertyChangedOnUI(nameof(this.ApplyRouteSmoothing));
                this.RequestRouteUpdate(true, TimeSpan.FromSeconds(1));
                break;
        }
    }

    /// <summary>
    /// Handles a property change of the edited scenario.
    /// </summary>
    /// <param name="sender">The <see cref="object"/> instance containing the event data.</param>
    /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
    protected override void EditedScenario_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        base.EditedScenario_PropertyChanged(sender, e);
        switch (e.PropertyName)
        {
            case nameof(this.EditedScenario.AltitudeDatum):
            case "OutputTemperature":
            case "OutputPressure":
            case "OutputMagVarAndField":
            case "DisableIonosphericModelling":
            case "DisableTroposphericModelling":
                // Only these six properties are suppressed while buffered values are applied. The
                // properties in the other cases always regenerate.
                if (this.windowClosing)
                {
                    break;
                }

                this.RequestRouteUpdate(true, TimeSpan.FromSeconds(1));
                break;
            case nameof(Scenario.ImportedTrajectoryData):
                // Road-trajectory imports do not regenerate the route. A null
                // ImportedTrajectoryData is not equal to RoadTrajectory, so it does regenerate.
                if (this.EditedScenario.ImportedTrajectoryData?.DataType == ImportedTrajectoryData.ImportedDataType.Route)
                {
                    break;
                }

                this.RequestRouteUpdate(true, TimeSpan.FromSeconds(1));
                break;
            case "GravitationalOriginHeightCorrection":
            // GravitationalOriginAntennaHeight also triggers a regeneration from the map-change
            // path. Cancel-pending merges the two requests into a single run.
            case "GravitationalOriginAntennaHeight":
            case "GeometricOriginHeightCorrection":
                this.RequestRouteUpdate(true, TimeSpan.FromSeconds(1));
                break;
        }
    }

    /// <summary>
    /// Called when the scenario is unsubscribed.
    /// </summary>
    protected override void UnsubscribeScenario()
    {
        base.UnsubscribeScenario();
        this.WindowClosing();
    }

    /// <summary>
    /// Called when the edited scenario is refreshed.
    /// </summary>
    protected override void RefreshEditedScenario()
    {
        base.RefreshEditedScenario();
        // cancelPending defaults to true, so a refresh replaces any pending run.
        this.RequestRouteUpdate(delay: TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Releases resources held by the instance.
    /// </summary>
    protected override void DisposeVM()
    {
        // Defaults are saved before the handlers are detached, while EditedScenario is still
        // reachable.
        this.WindowClosing();

        ((BasePropertyChanged)this.trajectoryService).PropertyChanged -= this.TrajectoryService_PropertyChanged;
        // Detaching the handlers stops the edit context and map view model from calling into this
        // instance after disposal. It also stops them from keeping the instance alive.
        this.editContext.MapChanged -= this.EditContext_MapChanged;
        this.editContext.MapViewModel.Initialised -= this.MapViewModel_Initialised;
        base.DisposeVM();
    }
    #endregion

}

/// <summary>
/// Event data for a route change.
/// </summary>
internal class RouteChangedEventArgs : EventArgs
{
    #region Fields

    /// <summary>
    /// The new route.
    /// </summary>
    private readonly Route newRoute;

    /// <summary>
    /// A flag indicating whether to reset the current route.
    /// </summary>
    private readonly bool reset;

    /// <summary>
    /// The route positions.
    /// </summary>
    private readonly IEnumerable<PositionAlongRoute> chunkPositions;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="RouteChangedEventArgs"/> class.
    /// </summary>
    /// <param name="newRoute">The new route.</param>
    /// <param name="chunkPositions">The chunk positions.</param>
    public RouteChangedEventArgs(Route newRoute, IEnumerable<PositionAlongRoute> chunkPositions)
    {
        this.newRoute = newRoute;
        this.chunkPositions = chunkPositions;
        // The chunk constructor marks the event as an append to the current route.
        this.reset = false;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RouteChangedEventArgs"/> class.
    /// </summary>
    /// <param name="newRoute">The new route.</param>
    public RouteChangedEventArgs(Route newRoute)
    {
        this.newRoute = newRoute;
        this.chunkPositions = Array.Empty<PositionAlongRoute>();
        // The route-only constructor always means a reset with no positions.
        this.reset = true;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the new route.
    /// </summary>
    public Route Route => this.newRoute;

    /// <summary>
    /// Gets the chunk positions.
    /// </summary>
    public IEnumerable<PositionAlongRoute> ChunkPositions => this.chunkPositions;

    /// <summary>
    /// Gets a value indicating whether to reset the current route.
    /// </summary>
    public bool Reset => this.reset;

    #endregion
}
