/*
 * Shows the inbound and outbound route legs of the location selected on the map as a closable
 * contextual panel. When the selected location changes, or the waypoint route changes while no
 * route is being generated, UpdateRouteEditors disposes and rebuilds the two leg editors. It finds
 * each leg among the edited map's routes by marker ID and takes its duration from the route times
 * of neighbouring waypoints. It then raises UI notifications and re-queries the two select-marker
 * commands, which jump to the marker at the far end of a leg. Closing the panel deselects the
 * markers, and DisposeVM detaches the three manager event handlers.
 */
using GalaSoft.MvvmLight.CommandWpf;
using Melmevo.Maths;
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Service;
using Melmevo.MapsLibrary.Win;
using Melmevo.MapsLibrary.Win.ViewModels;
using Melmevo.MapsLibrary.Win.ViewModels;
using Melmevo.Maths;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace Melmevo.SatGen
{
    internal partial class WaypointOverviewViewModel : ContextItemViewModel
    {
        private readonly RouteMapViewModel mapManager;
        private readonly ScenarioRouteViewModel2 waypointManager;
        private readonly IEnumerable<RoutingMode> availableRoutingModes;
        private MapRouteViewModel inboundRouteViewModel;
        private MapRouteViewModel outboundRouteViewModel;
        private ICommand deleteMarkerCommand;
        private readonly RelayCommand selectInboundMarkerCommand;
        private readonly RelayCommand selectOutboundMarkerCommand;

        public override string Header
        {
            get
            {
                // Falls back to the base header when no location is selected or the selected
                // location has no name.
                return MapManager.SelectedLocation?.Name ?? base.Header;
            }
        }

        public override bool CanClose
        {
            get
            {
                return true;
            }
        }

        public override bool IsContextual
        {
            get
            {
                return true;
            }
        }

        public bool CanEdit
        {
            get
            {
                return EditedScenario.CanEdit;
            }
        }

        public bool IsRouteTrajectory
        {
            get
            {
                // A single location has no legs, so the inbound and outbound editors only describe
                // a trajectory once there are at least two locations.
                return EditedScenario.Locations.Count > 1;
            }
        }

        public IEnumerable<RoutingMode> AvailableRoutingModes
        {
            get
            {
                return availableRoutingModes;
            }
        }

        public RouteMapViewModel MapManager
        {
            get
            {
                return mapManager;
            }
        }

        public MapRouteViewModel InboundRouteViewModel
        {
            get
            {
                return inboundRouteViewModel;
            }
            private set
            {
                inboundRouteViewModel = value;
            }
        }

        public MapRouteViewModel OutboundRouteViewModel
        {
            get
            {
                return outboundRouteViewModel;
            }
            private set
            {
                outboundRouteViewModel = value;
            }
        }

        public ICommand DeleteMarkerCommand
        {
            get
            {
                return deleteMarkerCommand;
            }
            private set
            {
                deleteMarkerCommand = value;
            }
        }

        public RelayCommand SelectInboundMarkerCommand
        {
            get
            {
                return selectInboundMarkerCommand;
            }
        }

        public RelayCommand SelectOutboundMarkerCommand
        {
            get
            {
                return selectOutboundMarkerCommand;
            }
        }

        protected override void OnClose()
        {
            base.OnClose();

            // Clears the selection flag on every marker in the edited map so no marker stays
            // highlighted after the panel closes.
            EditedMapModel.Markers.ForEach(m => m.IsSelected = false);
        }

        private bool CanSelectMarker(int id)
        {
            // Serves as CanExecute for both select commands, so a command is disabled whenever the
            // marker ID at the far end of its leg matches no location.
            return MapManager.Locations.FirstOrDefault(m => m.MarkerID == id) != null;
        }

        private void SelectMarker(int id)
        {
            MapManager.SelectLocation(MapManager.Locations.FirstOrDefault(m => m.MarkerID == id), true, true, true);
        }

        private TimeSpan? GetDuration(MapLocationViewModel location, bool inbound)
        {
            if (location != null)
            {
                // For marker 3, inbound reads waypoints 2 and 3 and outbound reads 3 and 4; either
                // way the duration is the later RouteTime minus the earlier one.
                var previousWaypoint = waypointManager.GetWaypointOnRoute(inbound ? location.MarkerID - 1 : location.MarkerID);
                var currentWaypoint = waypointManager.GetWaypointOnRoute(inbound ? location.MarkerID : location.MarkerID + 1);

                if (previousWaypoint != null && currentWaypoint != null)
                {
                    // The int cast truncates to whole seconds, e.g. RouteTime 120.7 minus 45.2
                    // gives 75.5, which becomes 75 seconds.
                    return TimeSpan.FromSeconds((int)(currentWaypoint.RouteTime - (previousWaypoint?.RouteTime ?? 0)));
                }
            }

            // Reached when there is no location or when GetWaypointOnRoute gives null for either
            // end of the leg.
            return null;
        }

        private void UpdateRouteEditors(MapLocationViewModel location)
        {
            // The previous editors are disposed before being replaced; a null location still
            // produces two editors, built from null routes and a null duration.
            InboundRouteViewModel?.Dispose();
            OutboundRouteViewModel?.Dispose();

            // The inbound leg is the route ending at this marker (ToMarker); the outbound leg is
            // the route starting at it (FromMarker).
            InboundRouteViewModel = new MapRouteViewModel(
                location?.InboundRoute,
                EditedMapModel.Routes.FirstOrDefault(r => r.ToMarker?.MarkerID == location?.MarkerID),
                GetDuration(location, true));

            OutboundRouteViewModel = new MapRouteViewModel(
                location?.OutboundRoute,
                EditedMapModel.Routes.FirstOrDefault(r => r.FromMarker?.MarkerID == location?.MarkerID),
                GetDuration(location, false));

            // The private setters raise no notification, so the change is announced here;
            // IsRouteTrajectory is included because the location count can change along with the
            // route.
            OnPropertyChangedUI(nameof(InboundRouteViewModel));
            OnPropertyChangedUI(nameof(OutboundRouteViewModel));
            OnPropertyChangedUI(nameof(IsRouteTrajectory));

            // Both CanExecute results depend on the marker IDs of the editors that were just
            // rebuilt, so the commands must be re-queried.
            SelectInboundMarkerCommand.RaiseCanExecuteChanged();
            SelectOutboundMarkerCommand.RaiseCanExecuteChanged();
        }

        private void DeleteMarker()
        {
            // Deletion goes through the map view model's DeleteWaypointCommand and happens only
            // when the user answers Yes to the confirmation naming the selected location.
            if (Core.ViewModelLocator.Messenger.ShowConfirmation(
                string.Format(
                    Properties.Resources.MessageBox_DeleteSelectedWaypoint_Format,
                    MapManager.SelectedLocation?.Name))
                == MessageResult.Yes)
            {
                MapManager.MapViewModel.DeleteWaypointCommand.Execute(null);
            }
        }

        private void SelectedLocationManager_OnSelectionModeChanged(object sender, MarkerEventArgs e)
        {
            // Every map-change event re-announces the NonPersistableHotkeys property.
            OnPropertyChangedUI(nameof(HotkeyManager.NonPersistableHotkeys));

            // Only the ID selection mode affects which markers can be selected, so only that mode
            // refreshes the command states.
            if ((SelectionMode)e.Event == SelectionMode.ID)
            {
                SelectInboundMarkerCommand.RaiseCanExecuteChanged();
                SelectOutboundMarkerCommand.RaiseCanExecuteChanged();
            }
        }

        private void SelectedLocationManager_OnLocationChanged(object sender, MapLocationEventArgs e)
        {
            UpdateRouteEditors(e.Location);
        }

        private void WaypointManager_OnRouteSolutionChanged(object sender, RouteChangedEventArgs e)
        {
            // While a route is being generated, route changes are ignored and the editors keep
            // their previous values.
            if (simulation.IsGeneratingRoute)
            {
                return;
            }

            UpdateRouteEditors(mapManager.SelectedLocation);
        }

        protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.EditedScenario_PropertyChanged(sender, e);

            // Re-raises the scenario's CanEdit change under this view model's own CanEdit
            // property, which the view binds to.
            if (e.PropertyName == nameof(EditedScenario.CanEdit))
            {
                OnPropertyChangedUI(nameof(CanEdit));
            }
        }

        protected override void DisposeVM()
        {
            // Detaches the handlers before base cleanup so the map and waypoint managers no longer
            // call into this disposed view model.
            mapManager.MapChanged -= SelectedLocationManager_OnSelectionModeChanged;
            mapManager.LocationSelected -= SelectedLocationManager_OnLocationChanged;
            waypointManager.RouteChanged -= WaypointManager_OnRouteSolutionChanged;

            base.DisposeVM();
        }

        private void SelectInboundMarkerCommand_Execute()
        {
            // Inbound selection moves to the marker where the inbound leg starts.
            SelectMarker(InboundRouteViewModel.FromMarkerID);
        }

        private bool SelectInboundMarkerCommand_CanExecute()
        {
            return CanSelectMarker(InboundRouteViewModel.FromMarkerID);
        }

        private void SelectOutboundMarkerCommand_Execute()
        {
            // Outbound selection moves to the marker where the outbound leg ends.
            SelectMarker(OutboundRouteViewModel.ToMarkerID);
        }

        private bool SelectOutboundMarkerCommand_CanExecute()
        {
            return CanSelectMarker(OutboundRouteViewModel.ToMarkerID);
        }
    }
}
