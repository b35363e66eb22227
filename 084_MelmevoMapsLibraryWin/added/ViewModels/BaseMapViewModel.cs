namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using Melmevo.Geodetics;
    using Melmevo.MapsLibrary.Model;
    using Melmevo.MapsLibrary.Service;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// Base of the map view models: holds the map's services, the commands shared by every map
    /// (zoom, pan, export) and the overlays drawn over it.
    /// </summary>
    public abstract class BaseMapViewModel : BaseViewModel
    {
        protected readonly IMapService MapService;
        protected readonly INetworkService NetworkService;
        protected readonly IExportService ExportService;
        protected readonly IMapUIService MapUIService;

        /// <summary>
        /// The map control position of the last mouse press or release.
        /// </summary>
        protected Point _selectedPosition;

        private bool _isVisible = true;
        private bool _isActive;
        private bool _canNavigateMap = true;
        private bool _enableCustomBoxZoom;
        private MouseButton[] _dragButton = { MouseButton.Left };

        protected BaseMapViewModel(IMapModel mapModel, IMapService mapService, INetworkService networkService, IExportService exportService, IMapUIService mapUIService, MapModeSelectionViewModel mapModeSelectionViewModel)
            : base(mapModel)
        {
            MapService = mapService;
            NetworkService = networkService;
            ExportService = exportService;
            MapUIService = mapUIService;
            MapModeSelectionViewModel = mapModeSelectionViewModel;

            ExportToKMLCommand = new RelayCommand(ExportToKMLExecute, ExportToKMLCanExecute);
            ZoomAndCenterMarkersCommand = new RelayCommand(_ => MapService.ZoomAndCenterMarkers(), _ => CanNavigateMap);
            ZoomInCommand = new RelayCommand(_ => MapService.ZoomIn(), _ => CanNavigateMap);
            ZoomOutCommand = new RelayCommand(_ => MapService.ZoomOut(), _ => CanNavigateMap);
            StartDraggingMapCommand = new RelayCommand(StartDraggingMapExecute);
            StopDraggingMapCommand = new RelayCommand(StopDraggingMapExecute);

            if (MapUIService != null)
            {
                MapUIService.AreaSelected += OnAreaSelected;
            }
        }

        /// <summary>
        /// Gets the map mode selection shown over the map.
        /// </summary>
        public MapModeSelectionViewModel MapModeSelectionViewModel { get; }

        /// <summary>
        /// Gets the route overlays drawn over the map by their tag.
        /// </summary>
        public Dictionary<Guid, IEnumerable<Geodetic>> RouteOverlays { get; } = new Dictionary<Guid, IEnumerable<Geodetic>>();

        /// <summary>
        /// Gets the context menu: the one set, else built on every read from <see cref="DefaultContextMenu"/>.
        /// </summary>
        public ObservableCollection<ContextMenuItemViewModel> ContextMenu
        {
            get => _contextMenu ?? DefaultContextMenu;
            set
            {
                // A menu set by the program replaces the default one until it is set back to null.
                _contextMenu = value;
                OnPropertyChangedUI(nameof(ContextMenu));
            }
        }

        private ObservableCollection<ContextMenuItemViewModel> _contextMenu;

        /// <summary>
        /// Raised once the view has handed its map control over (Initialise).
        /// </summary>
        public event EventHandler Loaded;

        /// <summary>
        /// Gets the items of the map's context menu (a null item is a separator).
        /// </summary>
        protected abstract ObservableCollection<ContextMenuItemViewModel> DefaultContextMenu { get; }

        public RelayCommand ExportToKMLCommand { get; }
        public RelayCommand ZoomAndCenterMarkersCommand { get; }
        public RelayCommand ZoomInCommand { get; }
        public RelayCommand ZoomOutCommand { get; }
        public RelayCommand StartDraggingMapCommand { get; }
        public RelayCommand StopDraggingMapCommand { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the map is shown.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChangedUI(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the window holding the map is the active one.
        /// </summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                _isActive = value;
                OnPropertyChangedUI(nameof(IsActive));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user may zoom and pan the map.
        /// </summary>
        public bool CanNavigateMap
        {
            get => _canNavigateMap;
            set
            {
                _canNavigateMap = value;
                OnPropertyChangedUI(nameof(CanNavigateMap));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a mouse drag pans the map (kept in the map model).
        /// </summary>
        public bool CanDragMap
        {
            get => MapModel.CanDragMap;
            set
            {
                MapModel.CanDragMap = value;
                OnPropertyChangedUI(nameof(CanDragMap));
            }
        }

        /// <summary>
        /// Gets or sets the mouse buttons that pan the map.
        /// </summary>
        public MouseButton[] DragButton
        {
            get => _dragButton;
            set
            {
                _dragButton = value;
                OnPropertyChangedUI(nameof(DragButton));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a box drawn with the left button zooms the map.
        /// </summary>
        public bool EnableCustomBoxZoom
        {
            get => _enableCustomBoxZoom;
            set
            {
                _enableCustomBoxZoom = value;
                OnPropertyChangedUI(nameof(EnableCustomBoxZoom));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the map mode selection is shown.
        /// </summary>
        public bool ShowMapModeSelection
        {
            get => MapModeSelectionViewModel?.IsVisible ?? false;
            set
            {
                if (MapModeSelectionViewModel != null)
                {
                    MapModeSelectionViewModel.IsVisible = value;
                }

                OnPropertyChangedUI(nameof(ShowMapModeSelection));
            }
        }

        /// <summary>
        /// Hands the map control to the map services.
        /// </summary>
        /// <param name="mapControl">The view's map control.</param>
        public virtual void Initialise(DependencyObject mapControl)
        {
            MapService.Initialise(mapControl);
            Loaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Clears the markers and routes of the map.
        /// </summary>
        public virtual void ResetMap()
        {
            MapService.ResetMap();
        }

        /// <summary>
        /// Moves the map (its services and panels) onto another map model.
        /// </summary>
        /// <param name="mapModel">The new map model.</param>
        public virtual void ResetMapModel(MapModel mapModel)
        {
            MapService.ResetMapModel(mapModel);
            base.ResetMapModel(mapModel);
        }

        /// <summary>
        /// Centres the map on a location.
        /// </summary>
        public void SetMapPosition(Geodetic location)
        {
            MapService.SetMapPosition(location);
        }

        /// <summary>
        /// Gives the map the keyboard focus.
        /// </summary>
        /// <param name="reset">Whether panels over the map are reset too.</param>
        public virtual void SetFocusOnMap(bool reset = false)
        {
            MapService.SetFocus();
        }

        /// <summary>
        /// Zooms to the box drawn on the map; a box drawn up and to the left zooms to fit all
        /// markers instead.
        /// </summary>
        public void HandleCustomBoxZoom(Geodetic topLeft, Geodetic bottomRight, bool isInverted)
        {
            if (isInverted)
            {
                MapService.ZoomAndCenterMarkers();
            }
            else
            {
                MapService.ZoomAndCenter(new[] { topLeft, bottomRight }, 0);
            }
        }

        /// <summary>
        /// Redraws the markers of an overlay.
        /// </summary>
        public void UpdateMarkersOverlay(Guid tag, IEnumerable<MarkerOverlayPosition> positions, string colorCode = null)
        {
            MapService.UpdateMarkersOverlay(tag, positions, colorCode);
        }

        /// <summary>
        /// Redraws the route of an overlay; the positions are kept for finding the closest point to
        /// a click.
        /// </summary>
        public void UpdateRouteOverlay(Guid tag, IEnumerable<Geodetic> positions, string colorCode = null)
        {
            RouteOverlays[tag] = positions;
            MapService.UpdateRouteOverlay(tag, positions, colorCode);
        }

        /// <summary>
        /// Invoked when the view is loaded: the map type is drawn and the connection checked.
        /// </summary>
        internal virtual void OnLoaded()
        {
            MapService.UpdateMapType();
            MapService.CheckInternetConnection();
        }

        protected virtual void StartDraggingMapExecute(object parameter)
        {
        }

        protected virtual void StopDraggingMapExecute(object parameter)
        {
        }

        /// <summary>
        /// An area selected on the map with zoom to fit zooms to it (drawn up and to the left, to
        /// all markers).
        /// </summary>
        protected virtual void OnAreaSelected(object sender, MapAreaSelectedEventArgs e)
        {
            if (e.ZoomToFit)
            {
                HandleCustomBoxZoom(e.TopLeft, e.BottomRight, e.Inverted);
            }
        }

        /// <inheritdoc/>
        protected override void OnMapModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnMapModelPropertyChanged(sender, e);

            if (e.PropertyName == nameof(MapModel.CanDragMap))
            {
                RaisePropertyChangedOnUI(nameof(CanDragMap));
            }
        }

        private bool ExportToKMLCanExecute(object parameter)
        {
            return MapModel.Markers.Count > 0;
        }

        /// <summary>
        /// Saves the route (or, without routes, the markers) as KML to a file the user picks.
        /// </summary>
        private void ExportToKMLExecute(object parameter)
        {
            var positions = MapModel.Routes.Count > 0
                ? MapModel.Routes.SelectMany(x => x.Positions).ToList()
                : MapModel.Markers.Select(x => x.Location).ToList();

            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "KML (*.kml)|*.kml",
                DefaultExt = ".kml",
            };

            if (dialog.ShowDialog() == true)
            {
                File.WriteAllText(dialog.FileName, ExportService.ToKML(positions, MapModel.ElevationProvider == ElevationProvider.None));
            }
        }

        /// <inheritdoc/>
        protected override void DisposeVM()
        {
            if (MapUIService != null)
            {
                MapUIService.AreaSelected -= OnAreaSelected;
            }

            base.DisposeVM();
        }
    }
}
