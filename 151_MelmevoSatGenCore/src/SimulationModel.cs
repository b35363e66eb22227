/*
 * Central shared state for the simulation editor: the edited scenario, the map model, the selected
 * route and its positions, busy flags and the queue of generated output. Swapping the scenario
 * disposes the previous one and may reset the map model. It also rewires forwarding, so the new
 * scenario's property changes are re-raised through EditedScenarioPropertyChanged. Route positions
 * are either replaced wholesale or appended to in place by OnGeneratedRouteUpdated. Every setter
 * notifies only when the value actually changes, and IsGeneratingRoute clears the waiting flag
 * first.
 */
using Melmevo.DataTypes;
using Melmevo.Kinematics;
using Melmevo.MapsLibrary.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using IMapModel = Melmevo.MapsLibrary.Model.IMapModel;
using Route = Melmevo.Kinematics.Route;

namespace Melmevo.SatGen.Core;

public partial class SimulationModel : BaseModel
{
    #region Members
    /// <summary>
    /// Null until the first scenario is assigned; that null is what makes the first assignment
    /// count as a route model change.
    /// </summary>
    private Scenario simulationScenario;
    private IMapModel simulationMapModel;
    private Route editedRoute;
    private List<PositionAlongRoute> editedRoutePositions;
    private bool isBusy;
    private bool isWaitingToGenerateRoute;
    private bool isGeneratingRoute;
    private bool isGeneratingActiveSatelliteCount;
    private bool isInitialisingSimulation;
    /// <summary>
    /// Created once and exposed directly, so callers add to and remove from this same collection.
    /// </summary>
    private readonly ObservableRangeCollection<BaseOutput> outputQueue;
    #endregion

    /// <summary>
    /// Starts with no scenario, an empty position list and an empty output queue.
    /// </summary>
    public SimulationModel(IMapModel mapModel)
    {
        this.simulationScenario = null;
        this.simulationMapModel = mapModel;
        this.editedRoutePositions = new List<PositionAlongRoute>();
        this.outputQueue = new();
    }

    #region Public properties
    /// <summary>
    /// Current scenario that is being edited in the application.
    /// </summary>
    public virtual Scenario EditedScenario
    {
        get => this.simulationScenario;
        set
        {
            // A reference comparison, so assigning the same scenario again neither disposes nor
            // notifies.
            if (value == this.simulationScenario)
                return;

            // True only when no scenario is being replaced, as on the first assignment or after
            // disposal set it to null.
            bool routeModelChanged = this.simulationScenario is null;
            if (this.simulationScenario is not null)
            {
                this.simulationScenario.PropertyChanged -= this.OnEditedScenarioPropertyChanged;
                // The outgoing scenario is disposed here, so callers must not keep using it after
                // assigning a new one.
                this.simulationScenario.Dispose();
            }

            this.simulationScenario = value;
            // Services built on BaseSatGenService rebind to the new scenario from this
            // notification.
            OnPropertyChanged();

            if (this.simulationScenario is not null)
            {
                // A scenario without a file path puts the map model back to single-location mode
                // with every provider off; a scenario loaded from a file keeps the current map
                // settings.
                if (string.IsNullOrEmpty(this.simulationScenario.FilePath))
                    ResetMapModel(routeModelChanged);

                this.simulationScenario.PropertyChanged += this.OnEditedScenarioPropertyChanged;
            }
        }
    }

    /// <summary>
    /// Shared instance of route and position providers associated with SatGen,
    /// responsible for providing route and search functions, as well as
    /// retrieval of elevation data.
    /// </summary>
    public IMapModel EditedMapModel
    {
        get => this.simulationMapModel;
        private set
        {
            if (value == this.simulationMapModel)
                return;
            this.simulationMapModel = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the currently selected route.
    /// </summary>
    public Route EditedRoute
    {
        get => this.editedRoute;
        set
        {
            if (value == this.editedRoute)
                return;
            this.editedRoute = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the waypoints of the selected route.
    /// </summary>
    public IReadOnlyList<PositionAlongRoute> EditedRoutePositions
    {
        get => this.editedRoutePositions;
        private set
        {
            // Only references are compared, so a new list with the same items still replaces the
            // old one and notifies.
            if (value == this.editedRoutePositions)
                return;
            // Copy the IEnumerable to a List type so that EditedRoutePositions is
            // always instantiated in the same way.
            this.editedRoutePositions = new List<PositionAlongRoute>(value);
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Generated output to be sent to LabSat.
    /// </summary>
    public ObservableRangeCollection<BaseOutput> OutputQueue => this.outputQueue;

    public bool IsBusy
    {
        get => this.isBusy;
        set
        {
            if (value == this.isBusy)
                return;
            this.isBusy = value;
            OnPropertyChanged();
        }
    }
    
    public bool IsWaitingToGenerateRoute
    {
        get => this.isWaitingToGenerateRoute;
        set
        {
            if (value == this.isWaitingToGenerateRoute)
                return;
            this.isWaitingToGenerateRoute = value;
            OnPropertyChanged();
        }
    }

    public bool IsGeneratingRoute
    {
        get => this.isGeneratingRoute;
        set
        {
            // Starting generation clears the waiting flag even when generation was already
            // running.
            if (value)
                    IsWaitingToGenerateRoute = false;
            if (value == this.isGeneratingRoute)
                return;
            this.isGeneratingRoute = value;
            OnPropertyChanged();
        }
    }

    public bool IsGeneratingActiveSatelliteCount
    {
        get => this.isGeneratingActiveSatelliteCount;
        set
        {
            if (value == this.isGeneratingActiveSatelliteCount)
                return;
            this.isGeneratingActiveSatelliteCount = value;
            OnPropertyChanged();
        }
    }

    public bool IsInitialisingSimulation
    {
        get => this.isInitialisingSimulation;
        set
        {
            if (value == this.isInitialisingSimulation)
                return;
            this.isInitialisingSimulation = value;
            OnPropertyChanged();
        }
    }
    #endregion

    #region Public events
    public event EventHandler<PropertyChangedEventArgs>? EditedScenarioPropertyChanged;
    #endregion

    #region Public method
    /// <summary>
    /// With reset, the positions are copied into a new list that replaces the old one. Without it,
    /// they are appended to the current list in place, and the notification is raised by hand
    /// because the setter is bypassed. An empty sequence without reset still raises that
    /// notification.
    /// </summary>
    public void OnGeneratedRouteUpdated(IEnumerable<PositionAlongRoute> routePositions, bool reset = false)
    {
        // generatedRoute has changed reference data (i.e. a new route has been generated)
        // so reset route collection entirely
        if (reset)
        {
            EditedRoutePositions = routePositions.ToList();
            return;
        }

        // add to the already existing route (e.g. Manual Route mode)
        this.editedRoutePositions.AddRange(routePositions);
        OnPropertyChanged(nameof(EditedRoutePositions));
    }
    #endregion

    #region Protected method
    protected virtual void ResetMapModel(bool resetPosition = false)
    {
        EditedMapModel.AutomaticallySelectMarker = false;
        EditedMapModel.ElevationProvider = ElevationProvider.None;
        EditedMapModel.RouteProvider = RouteProvider.None;
        EditedMapModel.SearchProvider = SearchProvider.None;
        EditedMapModel.TrajectoryMode = TrajectoryMode.SingleLocation;
    }
    #endregion

    #region Event handlers
    /// <summary>
    /// Forwards with the original sender, so handlers see the scenario rather than this model as
    /// the sender.
    /// </summary>
    private void OnEditedScenarioPropertyChanged(object? sender, PropertyChangedEventArgs e)
        => EditedScenarioPropertyChanged?.Invoke(sender, e);
    #endregion

    /// <summary>
    /// Assigning null goes through the setter, which unhooks and disposes the current scenario
    /// before base disposal. No map reset happens, since the new value is null.
    /// </summary>
    protected override void DisposeModel()
    {
        EditedScenario = null!;
        base.DisposeModel();
    }
}
