namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System.ComponentModel;
    using Melmevo.MapsLibrary.Model;
    using Melmevo.MapsLibrary.Win.Helper;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// The view model for individual map waypoints.
    /// </summary>
    public class WaypointViewModel : BaseViewModel
    {
        /// <summary>
        /// The marker is supplied from outside. This view model subscribes to its PropertyChanged
        /// and unsubscribes in DisposeVM.
        /// </summary>
        private readonly Marker _marker;
        private bool _isActivated;
        private bool _isOnMapSurface;
        private double _rotation;

        /// <summary>
        /// Initializes a new instance of the <see cref="WaypointViewModel"/> class.
        /// </summary>
        /// <param name="marker">Gmap.</param>
        /// <param name="mapModel">map model interface.</param>
        public WaypointViewModel(Marker marker, IMapModel mapModel)
            : base(mapModel)
        {
            _marker = marker;
            // Type and label flag are copied once from the model's current values. Later model
            // changes do not affect this waypoint.
            MapWaypointType = MapModel.MapWaypointType;
            ShowLabel = mapModel.ShowWaypointLabels;
            IsOnMapSurface = false;
            // Writes through to the marker, overwriting whatever CanActivate it already had.
            CanActivate = true;

            // Commands
            ActivateCommand = new RelayCommand(ActivateExecute, ActivateCanExecute);
            DeactivateCommand = new RelayCommand(DeactivateExecute, DeactivateCanExecute);
            SelectCommand = new RelayCommand(SelectExecute, SelectCanExecute);
            StartDragCommand = new RelayCommand(StartDragExecute, StartDragCanExecute);

            // Marker changes are re-raised under the same property name, so bindings to MarkerID,
            // IsSelected, IsDragging and CanActivate update when the marker is changed elsewhere.
            _marker.PropertyChanged += OnMarkerPropertyChanged;
        }

        /// <summary>
        /// Gets waypoint ID.
        /// </summary>
        public int MarkerID
        {
            get => _marker.MarkerID;
            set
            {
                _marker.MarkerID = value;
                OnPropertyChangedUI(nameof(MarkerID));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the waypoint can be changed when the user clicks it.
        /// </summary>
        /// <remarks>This is used to prevent waypoints on a route from being manipulated, since it is expected
        /// that these waypoints will regularly change through automatic routing.</remarks>
        public bool CanActivate
        {
            get => _marker.CanActivate;
            set
            {
                _marker.CanActivate = value;
                OnPropertyChangedUI(nameof(CanActivate));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the waypoint has been activated.
        /// </summary>
        /// <remarks>When in unselectable mode, this determines whether to display the marker
        /// underneath the cursor to indicate that the marker is currently being dragged.
        /// </remarks>
        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                _isActivated = value;

                OnPropertyChangedUI(nameof(IsActivated));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the waypoint is locked to the map surface.
        /// </summary>
        public bool IsOnMapSurface
        {
            get => _isOnMapSurface;
            set
            {
                _isOnMapSurface = value;
                OnPropertyChangedUI(nameof(IsOnMapSurface));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the marker is being dragged.
        /// </summary>
        public bool IsDragging
        {
            get => _marker.IsDragging;
            set
            {
                _marker.IsDragging = value;
                OnPropertyChangedUI(nameof(IsDragging));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the waypoint has been selected.
        /// </summary>
        public bool IsSelected
        {
            get => _marker.IsSelected;
            set
            {
                _marker.IsSelected = value;
                OnPropertyChangedUI(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Gets or sets the rotation amount.
        /// </summary>
        public double Rotation
        {
            get => _rotation;
            set
            {
                _rotation = value;
                OnPropertyChangedUI(nameof(Rotation));
            }
        }

        /// <summary>
        /// Gets a value indicating whether to display the marker label.
        /// </summary>
        public bool ShowLabel { get; }

        /// <summary>
        /// Gets the waypoint type for the map.
        /// </summary>
        public MapWaypointType MapWaypointType { get; }

        /// <summary>
        /// Gets the relay command for activating the waypoint.
        /// </summary>
        public RelayCommand ActivateCommand { get; }

        /// <summary>
        /// Gets the relay command for deactivating the waypoint.
        /// </summary>
        public RelayCommand DeactivateCommand { get; }

        /// <summary>
        /// Gets the relay command for selecting the waypoint.
        /// </summary>
        public RelayCommand SelectCommand { get; }

        /// <summary>
        /// Gets the relay command for starting to drag the waypoint.
        /// </summary>
        public RelayCommand StartDragCommand { get; }

        /// <summary>
        /// Update <see cref="IMapModel.CanDragMap"/> base on the <paramref name="value"/> parameter.
        /// </summary>
        /// <param name="value"><see cref="IMapModel.CanDragMap"/> value.</param>
        public void UpdateCanDragMap(bool value)
        {
            // Writes the shared model flag, which affects panning of the whole map and not just
            // this waypoint.
            MapModel.CanDragMap = value;
        }

        /// <summary>
        /// Determines whether <see cref="ActivateCommand"/> can be executed.
        /// </summary>
        /// <param name="sender">The command source.</param>
        /// <returns>True if the command can be executed; otherwise false.</returns>
        private bool ActivateCanExecute(object sender)
        {
            return true;
        }

        /// <summary>
        /// Executes the <see cref="ActivateCommand" />.
        /// </summary>
        /// <param name="sender">The command source.</param>
        private void ActivateExecute(object sender)
        {
            IsActivated = true;
        }

        /// <summary>
        /// Determines whether <see cref="DeactivateCommand"/> can be executed.
        /// </summary>
        /// <param name="sender">The command source.</param>
        /// <returns>True if the command can be executed; otherwise false.</returns>
        private bool DeactivateCanExecute(object sender)
        {
            return true;
        }

        /// <summary>
        /// Executes the <see cref="DeactivateCommand" />.
        /// </summary>
        /// <param name="sender">The command source.</param>
        private void DeactivateExecute(object sender)
        {
            IsActivated = false;
        }

        /// <summary>
        /// Determines whether <see cref="SelectCommand"/> can be executed.
        /// </summary>
        /// <param name="parameter">The command parameter</param>
        /// <returns>True if the command can be executed; otherwise false.</returns>
        private bool SelectCanExecute(object parameter)
        {
            // Selection is possible only after the waypoint has been activated.
            return IsActivated;
        }

        /// <summary>
        /// Executes the <see cref="SelectCommand" />.
        /// </summary>
        /// <param name="parameter">Mouse button event args.</param>
        private void SelectExecute(object parameter)
        {
            IsSelected = true;
            // Panning is turned off while a waypoint is selected, so mouse movement goes to the
            // waypoint rather than the map.
            MapModel.CanDragMap = false;

            // right-click select, this is needed to display the right click context menu
            if (parameter is System.Windows.Input.MouseButtonEventArgs { ChangedButton: System.Windows.Input.MouseButton.Right } e)
            {
                // Leaving the right-click unhandled lets it continue routing so the context menu
                // can open. No drag is started.
                e.Handled = false;
                return;
            }

            // Any other button starts a drag that identifies the waypoint by MarkerID.
            DragDropHelper.BeginDragWaypoint(parameter, MarkerID);
        }

        /// <summary>
        /// Determines whether <see cref="StartDragCommand"/> can be executed.
        /// </summary>
        /// <param name="sender">The command source.</param>
        /// <returns>True if the command can be executed; otherwise false.</returns>
        private bool StartDragCanExecute(object sender)
        {
            return true;
        }

        /// <summary>
        /// Executes the <see cref="StartDragCommand" />.
        /// </summary>
        /// <param name="sender">The command source.</param>
        private void StartDragExecute(object sender)
        {
            IsDragging = true;
        }

        private void OnMarkerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Raised without the UI variant, so notifications arrive on whichever thread changed
            // the marker.
            RaisePropertyChanged(e.PropertyName);
        }

        /// <inheritdoc />
        protected override void DisposeVM()
        {
            // Unsubscribing stops the marker's event from keeping a reference to this view model.
            this._marker.PropertyChanged -= this.OnMarkerPropertyChanged;
            base.DisposeVM();
        }
    }
}
