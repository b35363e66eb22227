namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System.Collections.ObjectModel;
    using Melmevo.Geodetics;
    using Melmevo.MapsLibrary.Model;
    using Melmevo.MapsLibrary.Service;
    using Melmevo.Utilities;

    /// <summary>
    /// Represents a view model for a map that displays real-time tracking
    /// </summary>
    public class RealTimeMapViewModel : BaseMapViewModel
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="RealTimeMapViewModel"/> class.
        /// </summary>
        /// <param name="mapModel">The map model to associate with the view model.</param>
        /// <param name="mapService">The service for manipulating the map.</param>
        /// <param name="networkService">The service for managing network connectivity.</param>
        /// <param name="exportService">The service for exporting the map.</param>
        /// <param name="mapUIService">The service for managing the map UI.</param>
        /// <param name="mapModeSelectionViewModel">The view model for selecting the map mode.</param>
        public RealTimeMapViewModel(
            IMapModel mapModel,
            IMapService mapService,
            INetworkService networkService,
            IExportService exportService,
            IMapUIService mapUIService,
            MapModeSelectionViewModel mapModeSelectionViewModel)
            : base(
                  mapModel,
                  mapService,
                  networkService,
                  exportService,
                  mapUIService,
                  mapModeSelectionViewModel)
        {
            // This view always starts in segment trajectory, map-provider elevation and cycling
            // routing, with waypoint labels hidden, whatever the shared map model held before.
            MapModel.TrajectoryMode = TrajectoryMode.Segments;
            MapModel.ElevationProvider = ElevationProvider.MapProvider;
            MapModel.RoutingMode = RoutingMode.Cycling;
            MapModel.ShowWaypointLabels = false;

            // The trail holds timestamped points so UpdateTrail can keep only those within a
            // recent display period.
            this._trailPositions = new List<(DateTime PositionTime, Geodetic Location)>();

            // Both flags start on, so by default the map stays north-up and follows the arrow.
            this.KeepNorthUp = true;
            this.CentreOnArrow = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to keep the map pointing to north such that the arrow rotates on the map instead of the map rotating around the arrow.
        /// </summary>
        public bool KeepNorthUp
        {
            get => _keepNorthUp;
            set { _keepNorthUp = value; OnPropertyChangedUI(nameof(KeepNorthUp)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to keep the map centred on the arrow.
        /// </summary>
        public bool CentreOnArrow
        {
            get => _centreOnArrow;
            set { _centreOnArrow = value; OnPropertyChangedUI(nameof(CentreOnArrow)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the trail following the arrow.
        /// </summary>
        public bool ShowTrail
        {
            get => _showTrail;
            set { _showTrail = value; OnPropertyChangedUI(nameof(ShowTrail)); }
        }

        /// <summary>
        /// Gets the starting position marker on the map.
        /// </summary>
        public Marker StartPosition => MapModel.Markers.FirstOrDefault(x => x.MarkerID == _startMarkerId);

        /// <summary>
        /// Gets the arrow marker on the map.
        /// </summary>
        public Marker Arrow => MapModel.Markers.FirstOrDefault(x => x.MarkerID == _arrowMarkerId);

        /// <summary>
        /// Gets the default context menu gestures.
        /// </summary>
        protected override ObservableCollection<ContextMenuItemViewModel> DefaultContextMenu => new ObservableCollection<ContextMenuItemViewModel>();

        /// <summary>
        /// Displays the route on the map.
        /// </summary>
        public void DisplayRoute()
        {
            MapService.ZoomAndCenterMarkers();
        }

        /// <summary>
        /// Resets the map.
        /// </summary>
        public override void ResetMap()
        {
            // The trail belongs to the arrow, so it is discarded only when an arrow existed.
            if (this._arrowMarkerId != null)
            {
                this._arrowMarkerId = null;
                this._trailPositions = new List<(DateTime PositionTime, Geodetic Location)>();
            }

            if (this._startMarkerId != null)
            {
                this._startMarkerId = null;
            }

            // The marker IDs are cleared before the base reset so that no later step looks up
            // markers by IDs that are no longer valid.
            base.ResetMap();
        }

        /// <summary>
        /// Sets the starting position on the map.
        /// </summary>
        /// <param name="position">The position to set.</param>
        public void SetStartingPosition(Geodetic position)
        {
            // ResetMap has already cleared the arrow ID, so this filter excludes no marker that
            // has an ID and every existing marker is removed.
            ResetMap();

            foreach (var marker in MapModel.Markers.Where(x => x.MarkerID != this._arrowMarkerId))
            {
                MapService.RemoveMarker(marker);
            }

            MapModel.Routes.Clear();

            // The map jumps to the new start only when it follows the arrow; otherwise the current
            // view is kept.
            if (CentreOnArrow)
            {
                MapModel.SetCurrentPosition(position, false);
                SetMapPosition(position);
            }

            // The start marker must be added first, because CreateStartMarker takes the first
            // marker in the collection as its own.
            CreateStartMarker(position);

            // Creating the arrow also seeds the trail with this position, so the trail begins at
            // the start marker.
            CreateArrow(position);
        }

        /// <summary>
        /// Updates the position of the arrow on the map.
        /// </summary>
        /// <param name="position">The position to update to.</param>
        public void UpdatePosition(Geodetic position)
        {
            // The arrow's current location is the previous point, so the bearing runs from the old
            // position to the new one. On the first call there is no arrow, no bearing is computed
            // and the rotation is left unchanged.
            var previousPosition = MapModel.Markers.FirstOrDefault(x => x.MarkerID == this._arrowMarkerId)?.Location;
            double? mapRotation = null;
            if (previousPosition != null)
            {
                mapRotation = GetBearing(position, (Geodetic)previousPosition);
            }

            UpdatePosition(position, mapRotation);
        }

        /// <summary>
        /// Updates the position of the arrow on the map.
        /// </summary>
        /// <param name="position">The position to update to.</param>
        /// <param name="rotation">The rotation (in degrees).</param>
        public void UpdatePosition(Geodetic position, double? rotation)
        {
            if (rotation != null)
            {
                // When the map follows the arrow and north-up is off, the map itself turns by the
                // bearing. In every other case the map is held at 0 degrees and the arrow turns
                // instead.
                MapService.SetMapRotation(!this.KeepNorthUp && this.CentreOnArrow ? (double)rotation : 0);
            }

            // An arrow is created lazily if no starting position was set, or after a reset.
            if (this._arrowMarkerId == null)
            {
                CreateArrow(position);
            }

            // CreateArrow takes its ID from the last marker, so a null ID here means no marker was
            // added.
            if (this._arrowMarkerId == null)
            {
                throw new NullReferenceException("Could not retrieve an ID for the arrow marker object");
            }

            if (CentreOnArrow)
            {
                MapModel.SetCurrentPosition(position, false);
                SetMapPosition(position);
            }

            // This is the counterpart of the map rotation above: when the map turns, the arrow is
            // drawn at 0 so it keeps pointing up on screen.
            MapService.MoveMarker((int)this._arrowMarkerId, position, this.CentreOnArrow && !this.KeepNorthUp ? 0 : rotation);
        }

        /// <summary>
        /// Updates the trail on the map.
        /// </summary>
        /// <param name="position">The current position of the arrow.</param>
        /// <param name="displayPeriod">The time period to display in the trail.</param>
        public void UpdateTrail(Geodetic position, TimeSpan? displayPeriod = null)
        {
            // The newest trail point, or null when the trail is empty.
            var lastPosition = this._trailPositions.Any() ? this._trailPositions.Last() : ((DateTime PositionTime, Geodetic Location)?)null;

            if (lastPosition != null)
            {
                // When the new heading is almost the same as the one that led to the last point,
                // that point is dropped. For example, with bearings of 90.000 and then 90.005, the
                // middle point goes, so a straight run keeps only its two ends.
                var bearing = GetBearing(position, lastPosition.Value.Location);

                // A bearing change of less than 0.01 might be caused by minor tremors in holding the device steady which would cause the trail to appear jagged when zoomed in
                if (Math.Abs(bearing - this._previousTrailBearing) < 0.01)
                {
                    this._trailPositions.RemoveAt(this._trailPositions.Count - 1);
                }

                // The bearing is stored even when a point was dropped, so a slow, steady drift
                // builds up against the latest heading rather than the first one.
                this._previousTrailBearing = bearing;
            }

            // The point is always recorded, even while the trail is hidden, so switching ShowTrail
            // on later can show the history.
            this._trailPositions.Add((DateTime.Now, position));

            if (ShowTrail && StartPosition != null && Arrow != null)
            {
                // With a display period, only points newer than now minus that period are drawn.
                // For example, a period of 5 minutes keeps the points from the last 5 minutes,
                // while older points stay in the list.
                var displayedTrailPositions = displayPeriod == null ? (IEnumerable<(DateTime PositionTime, Geodetic Location)>)this._trailPositions : this._trailPositions.Where(x => x.PositionTime > (DateTime.Now - (TimeSpan)displayPeriod));

                // The route is rebuilt from scratch on each update, so only one trail route ever
                // exists.
                MapModel.Routes.Clear();
                MapModel.Routes.Add(new Route(StartPosition, Arrow, displayedTrailPositions.Select(x => x.Location).ToList()));
            }
            else
            {
                MapModel.Routes.Clear();
            }
        }

        /// <summary>
        /// Occurs when the view model is loaded.
        /// </summary>
        internal override void OnLoaded()
        {
            this.CanNavigateMap = true;
            this.ShowMapModeSelection = false;
            // CurrentLocation falls back to its default value when it has no value.
            SetMapPosition(MapModel.CurrentLocation.GetValueOrDefault());

            base.OnLoaded();
        }

        /// <summary>
        /// Creates the arrow marker.
        /// </summary>
        /// <param name="position">The position of the arrow.</param>
        private void CreateArrow(Geodetic position)
        {
            // The waypoint type must be set before AddMarker so that the new marker is created as
            // a rotatable arrow.
            MapModel.MapWaypointType = MapWaypointType.RotatableMarker;
            MapService.AddMarker(position);
            // This relies on AddMarker appending the new marker to the end of Markers.
            this._arrowMarkerId = MapModel.Markers.Last().MarkerID;
            UpdateTrail(position);

            // The arrow is selected again after the trail update so that it stays the selected
            // marker.
            MapService.SelectMarker(Arrow);
        }

        /// <summary>
        /// Creates the start marker.
        /// </summary>
        /// <param name="position">The position of the start marker.</param>
        private void CreateStartMarker(Geodetic position)
        {
            MapModel.MapWaypointType = MapWaypointType.StartFinish;
            MapService.AddMarker(position);
            // This relies on the start marker being first, which holds because SetStartingPosition
            // removes every marker before adding it.
            this._startMarkerId = MapModel.Markers.First().MarkerID;

            // Adding the start marker can move the selection, so the arrow is selected again if it
            // exists.
            if (this._arrowMarkerId != null)
            {
                MapService.SelectMarker(Arrow);
            }
        }

        /// <summary>
        /// Calculate bearing given two points
        /// </summary>
        /// <param name="position">Current position</param>
        /// <param name="previousPosition">Previous position</param>
        /// <returns>Bearing, degrees</returns>
        private double GetBearing(Geodetic position, Geodetic previousPosition)
        {
            var startLatitude = previousPosition.Latitude;
            var startLongitude = previousPosition.Longitude;
            var endLatitude = position.Latitude;
            var endLongitude = position.Longitude;

            var longitudeDifference = endLongitude - startLongitude;
            var x = Math.Sin(longitudeDifference) * Math.Cos(endLatitude);
            var y = Math.Cos(startLatitude) * Math.Sin(endLatitude) -
                Math.Sin(startLatitude) * Math.Cos(endLatitude) * Math.Cos(longitudeDifference);

            // Atan2 gives a result from -180 to 180 degrees, so adding 360 and taking the
            // remainder maps it into 0 up to 360. For example, -90 becomes 270.
            return (Math.Atan2(x, y).ToDegrees() + 360) % 360;
        }

        /// <summary>
        /// The marker ID of the arrow.
        /// </summary>
        private int? _arrowMarkerId;

        /// <summary>
        /// The marker ID of the start.
        /// </summary>
        private int? _startMarkerId;

        /// <summary>
        /// A collection of the trail positions.
        /// </summary>
        private List<(DateTime PositionTime, Geodetic Location)> _trailPositions;

        /// <summary>
        /// The previous arrow bearing.
        /// </summary>
        private double _previousTrailBearing;

        /// <summary>
        /// A value indicating whether to keep the map pointing to north.
        /// </summary>
        private bool _keepNorthUp;

        /// <summary>
        /// A value indicating whether to keep the map centred on the arrow.
        /// </summary>
        private bool _centreOnArrow;

        /// <summary>
        /// A value indicating whether to show the trail.
        /// </summary>
        private bool _showTrail;
    }
}
