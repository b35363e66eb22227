/*
 * Wraps a Marker as a bindable waypoint on the map. MarkerID, CanActivate, IsDragging and
 * IsSelected read and write through to the marker, while activation, map-surface placement and
 * rotation are held only here. Each setter raises a UI property-change notification, and change
 * notifications raised by the marker itself are relayed under the same property name. Commands
 * toggle activation, selection and dragging; selecting also stops map dragging and, unless the
 * right button was clicked, starts a waypoint drag. The constructor's marker subscription is
 * removed in DisposeVM.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Melmevo.MapsLibrary.Model;
using Melmevo.MapsLibrary.Win.Helper;
using Melmevo.WPF.Utilities;

namespace Melmevo.MapsLibrary.Win.ViewModels
{
    public class WaypointViewModel : BaseViewModel
    {
        #region Fields

        private readonly Marker _marker;
        private bool _isActivated;
        private bool _isOnMapSurface;
        private double _rotation;

        #endregion

        #region Constructor

        public WaypointViewModel(Marker marker, IMapModel mapModel) : base(mapModel)
        {
            _marker = marker;

            // Both values are copied once from the map model; they are get-only, so later changes
            // on the map model do not reach this view model.
            MapWaypointType = MapModel.MapWaypointType;
            ShowLabel = mapModel.ShowWaypointLabels;

            // These assignments go through the setters, so CanActivate is written onto the shared
            // marker and notifications are raised during construction.
            IsOnMapSurface = false;
            CanActivate = true;

            ActivateCommand = new RelayCommand(ActivateExecute, ActivateCanExecute);
            DeactivateCommand = new RelayCommand(DeactivateExecute, DeactivateCanExecute);
            SelectCommand = new RelayCommand(SelectExecute, SelectCanExecute);
            StartDragCommand = new RelayCommand(StartDragExecute, StartDragCanExecute);

            // This subscription lets marker-side changes reach bindings; it keeps this view model
            // reachable from the marker until DisposeVM removes it.
            _marker.PropertyChanged += OnMarkerPropertyChanged;
        }

        #endregion

        #region Properties

        public int MarkerID
        {
            get => _marker.MarkerID;

            set
            {
                _marker.MarkerID = value;
                OnPropertyChangedUI(nameof(MarkerID));
            }
        }

        public bool CanActivate
        {
            get => _marker.CanActivate;

            set
            {
                _marker.CanActivate = value;
                OnPropertyChangedUI(nameof(CanActivate));
            }
        }

        public bool IsActivated
        {
            get => _isActivated;

            set
            {
                _isActivated = value;
                OnPropertyChangedUI(nameof(IsActivated));
            }
        }

        public bool IsOnMapSurface
        {
            get => _isOnMapSurface;

            set
            {
                _isOnMapSurface = value;
                OnPropertyChangedUI(nameof(IsOnMapSurface));
            }
        }

        public bool IsDragging
        {
            get => _marker.IsDragging;

            set
            {
                _marker.IsDragging = value;
                OnPropertyChangedUI(nameof(IsDragging));
            }
        }

        public bool IsSelected
        {
            get => _marker.IsSelected;

            set
            {
                _marker.IsSelected = value;
                OnPropertyChangedUI(nameof(IsSelected));
            }
        }

        public double Rotation
        {
            get => _rotation;

            set
            {
                _rotation = value;
                OnPropertyChangedUI(nameof(Rotation));
            }
        }

        public bool ShowLabel { get; }

        public MapWaypointType MapWaypointType { get; }

        #endregion

        #region Commands

        public RelayCommand ActivateCommand { get; }
        public RelayCommand DeactivateCommand { get; }
        public RelayCommand SelectCommand { get; }
        public RelayCommand StartDragCommand { get; }

        #endregion

        #region Methods

        public void UpdateCanDragMap(bool value)
        {
            MapModel.CanDragMap = value;
        }

        private bool ActivateCanExecute(object sender)
        {
            return true;
        }

        private void ActivateExecute(object sender)
        {
            IsActivated = true;
        }

        private bool DeactivateCanExecute(object sender)
        {
            return true;
        }

        private void DeactivateExecute(object sender)
        {
            IsActivated = false;
        }

        /// <summary>
        /// Selection is only allowed after activation, so ActivateCommand must run before
        /// SelectCommand can execute.
        /// </summary>
        private bool SelectCanExecute(object parameter)
        {
            return IsActivated;
        }

        private void SelectExecute(object parameter)
        {
            // Selection and disabling map dragging happen before the button check, so they apply
            // to right clicks too.
            IsSelected = true;
            MapModel.CanDragMap = false;

            // On a right-button click the event is left unhandled so it keeps routing to other
            // handlers, and no waypoint drag begins.
            if (parameter is MouseButtonEventArgs e and { ChangedButton: MouseButton.Right })
            {
                e.Handled = false;
                return;
            }

            // MarkerID is passed into the drag so the waypoint being moved travels with the drag
            // operation.
            DragDropHelper.BeginDragWaypoint(parameter, MarkerID);
        }

        private bool StartDragCanExecute(object sender)
        {
            return true;
        }

        private void StartDragExecute(object sender)
        {
            IsDragging = true;
        }

        private void OnMarkerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The marker's property name is forwarded unchanged, so it only refreshes bindings on
            // view-model properties with the same name, such as IsSelected or IsDragging.
            RaisePropertyChanged(e.PropertyName);
        }

        protected override void DisposeVM()
        {
            // Unsubscribe before base disposal so the marker stops calling into a disposed view
            // model.
            _marker.PropertyChanged -= OnMarkerPropertyChanged;
            base.DisposeVM();
        }

        #endregion
    }
}
