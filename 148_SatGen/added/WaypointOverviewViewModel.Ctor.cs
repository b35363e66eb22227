using GalaSoft.MvvmLight.CommandWpf;
using Melmevo.MapsLibrary.Model;
using Melmevo.SatGen.Core;
using System;
using System.Linq;

namespace Melmevo.SatGen
{
    internal partial class WaypointOverviewViewModel
    {
        /// <summary>
        /// The panel follows the map's selected waypoint (RouteMapViewModel) and the generated route's waypoints
        /// (ScenarioRouteViewModel2); DisposeVM undoes the subscriptions made here.
        /// </summary>
        public WaypointOverviewViewModel(SimulationModel simulation, OutputViewModel simulationContext, RouteMapViewModel mapManager, ScenarioRouteViewModel2 waypointManager)
            : base(simulation, simulationContext)
        {
            this.mapManager = mapManager;
            this.waypointManager = waypointManager;
            availableRoutingModes = Enum.GetValues(typeof(RoutingMode)).Cast<RoutingMode>().ToArray();

            deleteMarkerCommand = new RelayCommand(DeleteMarker);
            selectInboundMarkerCommand = new RelayCommand(SelectInboundMarkerCommand_Execute, SelectInboundMarkerCommand_CanExecute);
            selectOutboundMarkerCommand = new RelayCommand(SelectOutboundMarkerCommand_Execute, SelectOutboundMarkerCommand_CanExecute);

            mapManager.MapChanged += SelectedLocationManager_OnSelectionModeChanged;
            mapManager.LocationSelected += SelectedLocationManager_OnLocationChanged;
            waypointManager.RouteChanged += WaypointManager_OnRouteSolutionChanged;

            // The jump commands read the leg editors, so there are editors from the start.
            UpdateRouteEditors(mapManager.SelectedLocation);
        }
    }
}
