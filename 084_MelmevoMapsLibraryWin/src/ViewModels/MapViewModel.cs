/*
 * Connects a map control to a list of editable waypoints (markers) and the routes between them.
 * Mouse presses and releases, drag updates, context-menu commands and search-box results are
 * turned into MapService calls. Changes to the model's Markers and Routes collections are relayed
 * as events. Handlers are attached to those collections in the constructor, moved to the new
 * collections in ResetMapModel and detached in DisposeVM. The position stored on mouse press is
 * compared with the release point, and the context-menu commands reuse it as the point to insert
 * at.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Service;
using Melmevo.MapsLibrary.Win.Converters;
using Melmevo.MapsLibrary.Win.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.MapsLibrary.Win.ViewModels
{
    /// <summary>
    /// View model that adds waypoint editing, search and routing-mode selection on top of the
    /// shared map behaviour of BaseMapViewModel.
    /// </summary>
    public class MapViewModel : BaseMapViewModel
    {
        protected readonly ISearchService SearchService;
        protected readonly IApplicationService ApplicationService;

        public MapViewModel(IMapModel mapModel, IMapService mapService, INetworkService networkService, IExportService exportService, ISearchService searchService, IApplicationService applicationService,
            IMapUIService mapUIService, MapModeSelectionViewModel mapModeSelectionViewModel, RoutingModeSelectionViewModel routingModeSelectionViewModel, SearchBoxViewModel searchBoxViewModel) :
            base(mapModel, mapService, networkService, exportService, mapUIService, mapModeSelectionViewModel)
        {
            SearchService = searchService;
            ApplicationService = applicationService;

            this.RoutingModeSelectionViewModel = routingModeSelectionViewModel;
            this.SearchBoxViewModel = searchBoxViewModel;

            // These defaults turn on editing and the add and search UI; CanEditWaypoints writes
            // through to MapModel.CanEditMap rather than to a field here.
            this.ShowAddWaypointButton = true;
            this.ShowSearchBox = true;
            this.CanEditWaypoints = true;

            // Every one of these seven commands checks CanEditWaypoints in its CanExecute, so
            // switching editing off disables all of them.
            this.AddWaypointCommand = new RelayCommand(AddWaypointExecute, AddWaypointCanExecute);
            this.AddWaypointAtPositionCommand = new RelayCommand(AddWaypointAtPositionExecute, AddWaypointAtPositionCanExecute);
            this.CancelDraggingWaypointCommand = new RelayCommand(CancelDraggingWaypointExecute, CancelDraggingWaypointCanExecute);
            this.DeleteWaypointCommand = new RelayCommand(DeleteWaypointExecute, DeleteWaypointCanExecute);
            this.InsertWaypointCommand = new RelayCommand(InsertWaypointExecute, InsertWaypointCanExecute);
            this.MoveWaypointCommand = new RelayCommand(MoveWaypointExecute, MoveWaypointCanExecute);
            this.StartSearchCommand = new RelayCommand(StartSearchExecute, StartSearchCanExecute);

            // Each marker or route added to these collections gets a PropertyChanged handler here;
            // without this subscription, changes inside individual markers and routes would not
            // reach MarkerUpdated or MarkerSelected.
            this.MapModel.Markers.CollectionChanged += this.OnMarkersCollectionChanged;
            this.MapModel.Routes.CollectionChanged += this.OnRoutesCollectionChanged;
            if (this.SearchBoxViewModel != null)
            {
                this.SearchBoxViewModel.SearchResultSelected += this.OnSearchResultSelectedViaSearchBox;
            }
        }

        /// <summary>
        /// A new view model is built on each read, with an ID generated from the trajectory mode
        /// and the current markers; PropertyChanged is raised for it whenever the markers or
        /// TrajectoryMode change, so bound UI fetches a fresh ID.
        /// </summary>
        public WaypointViewModel NextMarkerPlaceholder => new WaypointViewModel(new Marker(MarkersHelper.GenerateMarkerID(this.MapModel.TrajectoryMode, this.MapModel.Markers)), MapModel) { CanActivate = false };

        public RoutingModeSelectionViewModel RoutingModeSelectionViewModel { get; }

        public SearchBoxViewModel SearchBoxViewModel { get; }

        /// <summary>
        /// Switching editing off also hides the add button and search box, but switching it back on
        /// does not show them again. ContextMenu is raised as well because DefaultContextMenu reads
        /// this value.
        /// </summary>
        public bool CanEditWaypoints
        {
            get => this.MapModel.CanEditMap;
            set
            {
                this.MapModel.CanEditMap = value;
                OnPropertyChangedUI(nameof(this.CanEditWaypoints));
                OnPropertyChangedUI(nameof(this.ContextMenu));
                if (!value)
                {
                    this.ShowAddWaypointButton = false;
                    this.ShowSearchBox = false;
                }
            }
        }

        private bool _createWaypointOnSearch;

        public bool CreateWaypointOnSearch
        {
            get => _createWaypointOnSearch;
            set
            {
                // Unlike the other flags here, this setter does nothing and raises no notification
                // when the value is unchanged.
                if (value == _createWaypointOnSearch) return;
                _createWaypointOnSearch = value;
                OnPropertyChangedUI(nameof(this.CreateWaypointOnSearch));
            }
        }

        private bool _matchRouteProviderToMap;

        public bool MatchRouteProviderToMap
        {
            get => _matchRouteProviderToMap;
            set
            {
                _matchRouteProviderToMap = value;
                OnPropertyChangedUI(nameof(this.MatchRouteProviderToMap));
            }
        }

        private bool _matchSearchProviderToMap;

        public bool MatchSearchProviderToMap
        {
            get => _matchSearchProviderToMap;
            set
            {
                _matchSearchProviderToMap = value;
                OnPropertyChangedUI(nameof(this.MatchSearchProviderToMap));
            }
        }

        private bool _showAddWaypointButton;

        public bool ShowAddWaypointButton
        {
            get => _showAddWaypointButton;
            set
            {
                _showAddWaypointButton = value;
                OnPropertyChangedUI(nameof(this.ShowAddWaypointButton));
            }
        }

        /// <summary>
        /// Visibility is stored on the child view model, so this property only forwards reads and
        /// writes and raises the notification.
        /// </summary>
        public bool ShowRoutingModeSelection
        {
            get => this.RoutingModeSelectionViewModel.IsVisible;
            set
            {
                this.RoutingModeSelectionViewModel.IsVisible = value;
                OnPropertyChangedUI(nameof(this.ShowRoutingModeSelection));
            }
        }

        public bool ShowSearchBox
        {
            get => this.SearchBoxViewModel.IsVisible;
            set
            {
                this.SearchBoxViewModel.IsVisible = value;
                OnPropertyChangedUI(nameof(this.ShowSearchBox));
            }
        }

        public event EventHandler Initialised;
        public event EventHandler<Marker> MarkerAdded;
        public event EventHandler<Marker> MarkerRemoved;
        public event EventHandler<Marker> MarkerSelected;
        public event EventHandler<PropertyChangedEventArgs> MarkerUpdated;
        /// <summary>
        /// The payload is the clicked location plus, for each route tag, the index, position and
        /// distance of the route point nearest to that location.
        /// </summary>
        public event EventHandler<(Geodetic, System.Collections.Generic.Dictionary<Guid, (int, Geodetic, double)>)> PositionSelected;

        public RelayCommand AddWaypointAtPositionCommand { get; }
        public RelayCommand AddWaypointCommand { get; }
        public RelayCommand CancelDraggingWaypointCommand { get; }
        public RelayCommand DeleteWaypointCommand { get; }
        public RelayCommand InsertWaypointCommand { get; }
        public RelayCommand MoveWaypointCommand { get; }
        public RelayCommand StartSearchCommand { get; }

        /// <summary>
        /// Built fresh on each read. With editing on, the items are add, insert, null, delete, null
        /// and export, with the null entries placed between groups. With editing off, the list
        /// holds only the export item, because the count check skips the second null.
        /// </summary>
        protected override ObservableCollection<ContextMenuItemViewModel> DefaultContextMenu
        {
            get
            {
                var contextMenu = new ObservableCollection<ContextMenuItemViewModel>();

                if (this.CanEditWaypoints)
                {
                    contextMenu.Add(new ContextMenuItemViewModel(Resources.AddWaypointAtEnd, this.AddWaypointAtPositionCommand));
                    contextMenu.Add(new ContextMenuItemViewModel(Resources.InsertWaypointBeforeSelected, this.InsertWaypointCommand));
                    contextMenu.Add(null);
                    contextMenu.Add(new ContextMenuItemViewModel(Resources.DeleteSelectedWaypoint, this.DeleteWaypointCommand));
                }

                if (contextMenu.Count > 0)
                {
                    contextMenu.Add(null);
                }

                contextMenu.Add(new ContextMenuItemViewModel(Resources.ExportToKml, this.ExportToKMLCommand));

                return contextMenu;
            }
        }

        /// <summary>
        /// The index selects the existing marker to insert before; ElementAtOrDefault yields null
        /// when the index is out of range, so with three markers an index of 5 passes null, the
        /// same as giving no index.
        /// </summary>
        public void AddWaypoint(Geodetic location, int? index = null)
        {
            Marker nextMarker = index.HasValue ? this.MapModel.Markers.ElementAtOrDefault(index.Value) : null;
            this.MapService.InsertMarker(location, nextMarker);
        }

        public void CancelWaypointDrag()
        {
            this.MapService.CancelWaypointDrag();
        }

        public void CancelWaypointSelection()
        {
            this.MapService.SelectMarker(null);
        }

        /// <summary>
        /// The reset flag is passed as both arguments to EndSearch, before keyboard focus goes to
        /// the map.
        /// </summary>
        public override void SetFocusOnMap(bool reset = false)
        {
            this.SearchBoxViewModel?.EndSearch(reset, reset);
            this.MapService.SetFocus();
        }

        /// <summary>
        /// The base setup runs first, then the map is refreshed, so Initialised subscribers only
        /// see a map that has been set up and refreshed.
        /// </summary>
        public override void Initialise(DependencyObject mapControl)
        {
            base.Initialise(mapControl);
            this.MapService.RefreshMap();
            Initialised?.Invoke(this, EventArgs.Empty);
        }

        public bool IsDraggingWaypoint()
        {
            return this.MapModel.Markers.Any(x => x.IsDragging);
        }

        /// <summary>
        /// The UI point is relative to the map control and is converted to a geodetic position
        /// first; moving a marker also clears the search text and any selected area.
        /// </summary>
        public void MoveMarker(int markerId, Point relativePoint)
        {
            this.MapService.MoveMarker(markerId, this.MapUIService.ConvertUIPositionToGeodetic(relativePoint.X, relativePoint.Y));
            this.MapModel.SearchString = null;
            this.MapUIService.ClearSelectedArea();
        }

        /// <summary>
        /// The handlers must come off the old model's collections before the base swaps MapModel;
        /// otherwise the old collections would keep calling into this view model. They are then
        /// attached to the new model's collections.
        /// </summary>
        public override void ResetMapModel(MapModel mapModel)
        {
            this.MapModel.Markers.CollectionChanged -= OnMarkersCollectionChanged;
            this.MapModel.Routes.CollectionChanged -= OnRoutesCollectionChanged;

            base.ResetMapModel(mapModel);

            this.MapModel.Markers.CollectionChanged += this.OnMarkersCollectionChanged;
            this.MapModel.Routes.CollectionChanged += this.OnRoutesCollectionChanged;
        }

        /// <summary>
        /// Sets the waypoint type before the base load logic runs.
        /// </summary>
        internal override void OnLoaded()
        {
            this.MapModel.MapWaypointType = MapWaypointType.Marker;
            base.OnLoaded();
        }

        /// <summary>
        /// After the base reset, the marker waypoint type is applied again and both child view
        /// models are pointed at the new model.
        /// </summary>
        protected override void OnMapModelReset()
        {
            base.OnMapModelReset();

            this.MapModel.MapWaypointType = MapWaypointType.Marker;

            this.RoutingModeSelectionViewModel?.ResetMapModel(this.MapModel);
            this.SearchBoxViewModel?.ResetMapModel(this.MapModel);
        }

        private bool AddWaypointAtPositionCanExecute(object sender)
        {
            return this.CanEditWaypoints;
        }

        /// <summary>
        /// Uses the position stored by the most recent mouse press or release, not the current
        /// pointer position.
        /// </summary>
        private void AddWaypointAtPositionExecute(object sender)
        {
            this.MapService.InsertMarker(this.MapUIService.ConvertUIPositionToGeodetic(_selectedPosition.X, _selectedPosition.Y), null);
            this.MapModel.SearchString = null;
        }

        private bool AddWaypointCanExecute(object sender)
        {
            return this.CanEditWaypoints;
        }

        private void AddWaypointExecute(object sender)
        {
            this.MapService.AddMarker(null);
            this.MapModel.SearchString = null;
        }

        /// <summary>
        /// Runs only when the drag query says the drag should be cancelled; any other parameter
        /// type yields false.
        /// </summary>
        private bool CancelDraggingWaypointCanExecute(object parameter)
        {
            if (this.CanEditWaypoints && parameter is QueryContinueDragParameter queryContinueDragParameter)
            {
                return queryContinueDragParameter.CancelDrag;
            }
            else
            {
                return false;
            }
        }

        private void CancelDraggingWaypointExecute(object parameter)
        {
            this.CancelWaypointDrag();
        }

        private bool DeleteWaypointCanExecute(object sender)
        {
            return this.CanEditWaypoints && this.MapModel.Markers.Any(x => x.IsSelected);
        }

        /// <summary>
        /// Only the first selected marker is removed, even if several are selected.
        /// </summary>
        private void DeleteWaypointExecute(object sender)
        {
            var markerToRemove = this.MapModel.Markers.FirstOrDefault(x => x.IsSelected);

            if (markerToRemove != null)
            {
                this.MapService.RemoveMarker(markerToRemove);
            }
        }

        private bool InsertWaypointCanExecute(object sender)
        {
            return this.CanEditWaypoints && this.MapModel.Markers.Any(x => x.IsSelected);
        }

        private void InsertWaypointExecute(object sender)
        {
            // Inserts at the stored click position, before the first selected marker; the
            // CanExecute guard ensures one exists.
            this.MapService.InsertMarker(this.MapUIService.ConvertUIPositionToGeodetic(_selectedPosition.X, _selectedPosition.Y), this.MapModel.Markers.FirstOrDefault(x => x.IsSelected));
            this.MapModel.SearchString = null;
        }

        private bool MoveWaypointCanExecute(object parameter)
        {
            return this.CanEditWaypoints;
        }

        /// <summary>
        /// Ignored unless the parameter is a drag parameter and some marker is currently being
        /// dragged.
        /// </summary>
        private void MoveWaypointExecute(object parameter)
        {
            if (parameter is not WaypointDragParameter waypointDragParameter || !this.IsDraggingWaypoint())
            {
                return;
            }

            this.MoveMarker(waypointDragParameter.MarkerId, waypointDragParameter.Position);
        }

        /// <summary>
        /// Mouse press: focuses the map, records the press point for the release handler, and
        /// allows panning only when no waypoint is being dragged, so dragging a marker does not
        /// also move the map.
        /// </summary>
        protected override void StartDraggingMapExecute(object parameter)
        {
            if (parameter is not MouseClickParameter mouseClickParameter)
            {
                return;
            }

            this.SetFocusOnMap();
            _selectedPosition = mouseClickParameter.Position;

            if (!IsDraggingWaypoint())
            {
                this.CanDragMap = true;
            }
        }

        private bool StartSearchCanExecute(object parameter)
        {
            return this.IsVisible && this.ShowSearchBox && CanEditWaypoints;
        }

        private void StartSearchExecute(object parameter)
        {
            this.SearchBoxViewModel?.StartSearch(true);
        }

        /// <summary>
        /// Mouse release: decides whether the press and release were a click or a drag, then acts
        /// on that.
        /// </summary>
        protected override void StopDraggingMapExecute(object parameter)
        {
            if (parameter is not MouseClickParameter mouseClickParameter)
            {
                return;
            }

            // Any waypoint drag ends here, and panning is enabled again.
            this.CancelWaypointDrag();
            this.CanDragMap = true;

            // A drag is movement larger than the system hover rectangle on either axis; if the
            // hover width and height were 4, moving 3 pixels right and 2 down would still count as
            // a click.
            var isDraggingMap = Math.Abs(mouseClickParameter.Position.X - _selectedPosition.X) > SystemParameters.MouseHoverWidth ||
                Math.Abs(mouseClickParameter.Position.Y - _selectedPosition.Y) > SystemParameters.MouseHoverHeight;

            if (!isDraggingMap)
            {
                this.SetFocusOnMap();
            }

            // A drag made with a button not in DragButton, ending up and to the left of the press
            // point, zooms to fit the markers; drags in other directions do nothing here.
            if (isDraggingMap && !DragButton.Contains<MouseButton>(mouseClickParameter.MouseButton))
            {
                if (mouseClickParameter.Position.X < _selectedPosition.X)
                {
                    if (mouseClickParameter.Position.Y < _selectedPosition.Y)
                    {
                        this.ZoomAndCenterMarkersCommand.Execute(null);
                    }
                }
            }

            // From here on, the stored position is the release point, which the add and insert
            // commands read.
            _selectedPosition = mouseClickParameter.Position;

            // Only a plain left click, with no drag, no waypoint drag and no open context menu,
            // clears the selection and then adds a waypoint or reports a position.
            if (!IsDraggingWaypoint() && !isDraggingMap && mouseClickParameter.MouseButton == MouseButton.Left && !mouseClickParameter.IsContextMenuOpen)
            {
                this.CancelWaypointSelection();

                // When editing is allowed, the click adds a waypoint; otherwise the nearest route
                // points are reported through PositionSelected.
                if (this.AddWaypointAtPositionCommand.CanExecute(null))
                {
                    this.AddWaypointAtPositionCommand.Execute(null);
                }
                else
                {
                    Geodetic clickedLocation = this.MapUIService.ConvertUIPositionToGeodetic(_selectedPosition.X, _selectedPosition.Y);
                    var nodes = new System.Collections.Generic.Dictionary<Guid, (int, Geodetic, double)>();

                    // The default tag maps to the points of all model routes joined into one
                    // sequence; an overlay keyed by that same tag would replace it.
                    var routePoints = new System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.IEnumerable<Geodetic>>
                    {
                        [MapUIService.GetDefaultRouteTag()] = this.MapModel.Routes.SelectMany(x => x.Positions)
                    };

                    foreach (var routeOverlay in this.RouteOverlays)
                    {
                        routePoints[routeOverlay.Key] = routeOverlay.Value;
                    }

                    foreach (var route in routePoints)
                    {
                        // Routes with no points give null and are left out of the result, so the
                        // dictionary can be empty.
                        var node = GetClosestNodeToPoint(route.Value.ToList(), clickedLocation);
                        if (node.HasValue)
                        {
                            nodes[route.Key] = node.Value;
                        }
                    }

                    this.PositionSelected?.Invoke(this, (clickedLocation, nodes));
                }
            }
        }
        /// <summary>
        /// Linear scan for the nearest point. The strict less-than keeps the earliest index on
        /// ties: for distances 5, 3, 3 it returns index 1. Returns null for a null or empty list.
        /// </summary>
        internal static (int Index, Geodetic Node, double Distance)? GetClosestNodeToPoint(System.Collections.Generic.List<Geodetic> positions, Geodetic target)
        {
            if (positions == null || positions.Count == 0) return null;

            var closestIndex = 0;
            var closestNode = positions[0];
            var minDistance = GetDistanceFromTarget(closestNode, target);

            for (var i = 1; i < positions.Count; i++)
            {
                var node = positions[i];
                var distance = GetDistanceFromTarget(node, target);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestNode = node;
                    closestIndex = i;
                }
            }

            return (closestIndex, closestNode, minDistance);
        }

        /// <summary>
        /// The distance comes from the Geodetics library's SurfaceDistance with a null second
        /// argument; it is only compared with other such distances, not converted.
        /// </summary>
        internal static double GetDistanceFromTarget(Geodetic position, Geodetic target)
        {
            return position.SurfaceDistance(ref target, null);
        }

        /// <summary>
        /// Area selection is ignored while a waypoint is being dragged, so a marker drag does not
        /// also select a region.
        /// </summary>
        protected override void OnAreaSelected(object sender, MapAreaSelectedEventArgs e)
        {
            if (IsDraggingWaypoint())
            {
                return;
            }

            base.OnAreaSelected(sender, e);
        }

        /// <summary>
        /// A result with this specific Id forces a marker to be created for that one result. After
        /// a marker is added, the flag is restored to its earlier value. The map then takes focus
        /// with the search reset.
        /// </summary>
        private void OnSearchResultSelectedViaSearchBox(object sender, SearchResult e)
        {
            var previous = CreateWaypointOnSearch;

            if (e.Id == "8256980C-C115-43D8-9686-D9E1B40F5672")
            {
                CreateWaypointOnSearch = true;
            }

            if (CreateWaypointOnSearch && e.Location.HasValue)
            {
                MapService.AddMarker(e.Location.Value);
                CreateWaypointOnSearch = previous;
            }

            SetFocusOnMap(true);
        }

        /// <summary>
        /// Every marker change is forwarded with the marker as sender. For IsSelected,
        /// MarkerSelected gets null when nothing is selected, or the marker when it became
        /// selected. Deselecting one marker while another stays selected raises nothing.
        /// </summary>
        private void OnMarkerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not Marker marker)
            {
                return;
            }

            MarkerUpdated?.Invoke(marker, e);

            if (e.PropertyName == "IsSelected")
            {
                if (this.MapModel.Markers.All(x => !x.IsSelected))
                {
                    MarkerSelected?.Invoke(this, null);
                }
                else if (marker.IsSelected)
                {
                    MarkerSelected?.Invoke(this, marker);
                }
            }
        }

        /// <summary>
        /// Each route change is reported once for each marker at its ends. A RoutingMode change
        /// recomputes routes starting from FromMarker, or from ToMarker when FromMarker is null.
        /// </summary>
        private void OnRoutePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not Route route)
            {
                return;
            }

            if (route.FromMarker != null)
            {
                MarkerUpdated?.Invoke(route.FromMarker, e);
            }

            if (route.ToMarker != null)
            {
                MarkerUpdated?.Invoke(route.ToMarker, e);
            }

            if (e.PropertyName == "RoutingMode")
            {
                this.MapService.UpdateRoutes(route.FromMarker ?? route.ToMarker);
            }
        }

        /// <summary>
        /// Old items are detached before new ones are attached, so a replaced marker stops
        /// reporting before its replacement starts. The placeholder notification is raised after
        /// every change because its generated ID depends on the current markers.
        /// </summary>
        private void OnMarkersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems?.Count > 0)
            {
                foreach (var marker in e.OldItems.OfType<Marker>())
                {
                    marker.PropertyChanged -= this.OnMarkerPropertyChanged;
                    this.MarkerRemoved?.Invoke(this, marker);
                }
            }

            if (e.NewItems?.Count > 0)
            {
                foreach (var marker in e.NewItems.OfType<Marker>())
                {
                    marker.PropertyChanged += this.OnMarkerPropertyChanged;
                    this.MarkerAdded?.Invoke(this, marker);
                }
            }

            OnPropertyChangedUI(nameof(this.NextMarkerPlaceholder));
        }

        /// <summary>
        /// Keeps route PropertyChanged subscriptions matching the collection, in the same way as
        /// for markers but without raising events.
        /// </summary>
        private void OnRoutesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems?.Count > 0)
            {
                foreach (var route in e.OldItems.OfType<Route>())
                {
                    route.PropertyChanged -= OnRoutePropertyChanged;
                }
            }

            if (e.NewItems?.Count > 0)
            {
                foreach (var route in e.NewItems.OfType<Route>())
                {
                    route.PropertyChanged += OnRoutePropertyChanged;
                }
            }
        }

        /// <summary>
        /// The base handler runs first. When matching is on, a MapProvider change copies the
        /// provider's name into the route and search providers; if either enum has no member with
        /// that name, TryParse fails and that provider is left unchanged.
        /// </summary>
        protected override void OnMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnMapModelPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case "TrajectoryMode":
                    OnPropertyChangedUI(nameof(this.NextMarkerPlaceholder));
                    break;

                case "CanEditMap":
                    OnPropertyChangedUI(nameof(this.CanEditWaypoints));
                    break;

                case "MapProvider":
                    if (MatchRouteProviderToMap)
                    {
                        if (Enum.TryParse(MapModel.MapProvider.ToString(), out RouteProvider routeProvider))
                            MapModel.RouteProvider = routeProvider;
                    }
                    if (MatchSearchProviderToMap)
                    {
                        if (Enum.TryParse(MapModel.MapProvider.ToString(), out SearchProvider searchProvider))
                            MapModel.SearchProvider = searchProvider;
                    }
                    break;

                case "RouteProvider":
                    MapService.RefreshMap();
                    break;
            }
        }

        /// <summary>
        /// Detaches the collection and search handlers and disposes the search box before the base
        /// cleanup runs.
        /// </summary>
        protected override void DisposeVM()
        {
            MapModel.Markers.CollectionChanged -= this.OnMarkersCollectionChanged;
            MapModel.Routes.CollectionChanged -= this.OnRoutesCollectionChanged;

            if (this.SearchBoxViewModel != null)
            {
                this.SearchBoxViewModel.SearchResultSelected -= this.OnSearchResultSelectedViaSearchBox;
                this.SearchBoxViewModel.Dispose();
            }

            base.DisposeVM();
        }
    }
}
