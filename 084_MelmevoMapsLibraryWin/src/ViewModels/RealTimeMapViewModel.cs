namespace Melmevo.MapsLibrary.Win.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Melmevo.Geodetics;
    using Melmevo.MapsLibrary.Model;
    using Melmevo.MapsLibrary.Service;
    using Melmevo.Utilities;

    /// <summary>
    /// Provides real-time mapping functionality to show a moving arrow along a trail.
    /// </summary>
    public class RealTimeMapViewModel : BaseMapViewModel
    {
        /// <summary>
        /// The arrow and start marker are tracked by MarkerID, not by reference. Arrow and
        /// StartPosition look the ID up in MapModel.Markers on every read, so they return null once
        /// that marker has gone from the collection.
        /// </summary>
        private int? _arrowMarkerId;
        private int? _startMarkerId;
        /// <summary>
        /// Entries are only ever appended with DateTime.Now, so timestamps run oldest to newest.
        /// The pruning in UpdateTrail depends on that order.
        /// </summary>
        private List<(DateTime Timestamp, Geodetic Position)> _trailPositions;

        /// <summary>
        /// Bearing of the most recent trail segment. UpdateTrail compares the next segment against
        /// it to drop points that lie on a straight run.
        /// </summary>
        private double _previousTrailBearing;
        /// <summary>
        /// Null means stored trail positions are never pruned by age.
        /// </summary>
        private TimeSpan? _maxTrailStoragePeriod;

        private bool _keepNorthUp;
        private bool _centreOnArrow;
        private bool _showTrail;

        /// <summary>
        /// Initializes a new instance of the <see cref="RealTimeMapViewModel" /> class.
        /// </summary>
        /// <param name="mapModel">An instance of <see cref="IMapModel" /> that represents the map mapModel.</param>
        /// <param name="mapService">An instance of <see cref="IMapService"/> that provides map services.</param>
        /// <param name="networkService">An instance of <see cref="INetworkService"/> that provides network services.</param>
        /// <param name="exportService">An instance of <see cref="IExportService"/> that provides data export services.</param>
        /// <param name="mapUIService">An instance of <see cref="IMapUIService"/> that provide UI specific map services.</param>
        /// <param name="mapModeSelectionViewModel">An instance of <see cref="MapModeSelectionViewModel"/> that represents the map mode selection VM.</param>
        public RealTimeMapViewModel(IMapModel mapModel, IMapService mapService, INetworkService networkService, IExportService exportService, IMapUIService mapUIService, MapModeSelectionViewModel mapModeSelectionViewModel)
            : base(mapModel, mapService, networkService, exportService, mapUIService, mapModeSelectionViewModel)
        {
            // Fixed model settings for live display: stepped trajectory, no elevation lookup,
            // fastest routing and no waypoint labels.
            MapModel.TrajectoryMode = TrajectoryMode.Stepped;
            MapModel.ElevationProvider = ElevationProvider.None;
            MapModel.RoutingMode = RoutingMode.Road;
            MapModel.ShowWaypointLabels = false;

            _trailPositions = new List<(DateTime Timestamp, Geodetic Position)>();

            // The map follows the arrow without rotating by default. ShowTrail stays false, so no
            // trail route is drawn until it is enabled.
            KeepNorthUp = true;
            CentreOnArrow = true;
        }

        /// <summary>
        /// Gets a value indicating whether to keep the map looking North up.
        /// </summary>
        public bool KeepNorthUp
        {
            get => _keepNorthUp;
            set
            {
                _keepNorthUp = value;
                OnPropertyChangedUI(nameof(KeepNorthUp));
            }
        }

        /// <summary>
        /// Gets a value indicating whether to keep the arrow centred.
        /// </summary>
        public bool CentreOnArrow
        {
            get => _centreOnArrow;
            set
            {
                _centreOnArrow = value;
                OnPropertyChangedUI(nameof(CentreOnArrow));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the trail should be shown.
        /// </summary>
        public bool ShowTrail
        {
            get => _showTrail;
            set
            {
                _showTrail = value;
                OnPropertyChangedUI(nameof(ShowTrail));
            }
        }

        /// <summary>
        /// Gets or sets the maximum storage for Trail positions.
        /// </summary>
        /// <remarks>This is different to how far back along the trail should be displayed
        /// which is set by the UpdateTrail method parameter</remarks>
        public TimeSpan? MaxTrailStoragePeriod
        {
            get => _maxTrailStoragePeriod;
            // Setting this prunes nothing by itself; the limit is applied on the next UpdateTrail
            // call.
            set => _maxTrailStoragePeriod = value;
        }

        /// <summary>
        /// Gets the start position of the trail.
        /// </summary>
        public Marker StartPosition => MapModel.Markers.FirstOrDefault(x => x.MarkerID == _startMarkerId);

        /// <summary>
        /// Gets the current position.
        /// </summary>
        public Marker Arrow => MapModel.Markers.FirstOrDefault(x => x.MarkerID == _arrowMarkerId);

        /// <summary>
        /// Gets the default context menu.
        /// </summary>
        protected override ObservableCollection<ContextMenuItemViewModel> DefaultContextMenu => [];

        /// <summary>
        /// Displays the route in the map.
        /// </summary>
        public void DisplayRoute()
        {
            MapService.ZoomAndCenterMarkers();
        }

        /// <summary>
        /// Clears all markers, routes from the map.
        /// </summary>
        public override void ResetMap()
        {
            // The trail is discarded only when an arrow existed, so it shares the arrow's
            // lifetime.
            if (_arrowMarkerId != null)
            {
                _arrowMarkerId = null;
                _trailPositions = new List<(DateTime Timestamp, Geodetic Position)>();
            }

            if (_startMarkerId != null)
            {
                _startMarkerId = null;
            }

            // Runs after both IDs are cleared, so Arrow and StartPosition already return null
            // during the base reset.
            base.ResetMap();
        }

        /// <summary>
        /// Resets the map and adds a start marker.
        /// </summary>
        /// <param name="position">The position to use for the start marker.</param>
        public void SetStartingPosition(Geodetic position)
        {
            // Remove all markers before we continue
            ResetMap();
            foreach (var marker in MapModel.Markers.Where(x => x.MarkerID != _arrowMarkerId))
            {
                MapService.RemoveMarker(marker);
            }

            // Removes any earlier trail route. A new one is drawn only by a later UpdateTrail with
            // ShowTrail on.
            MapModel.Routes.Clear();

            // If we are centering on arrow then do that now, even if there is not arrow it doesn't matter
            // because the center position will be overridden when UpdatePosition is called (this is intentional when initialising the display).
            if (CentreOnArrow)
            {
                MapModel.SetCurrentPosition(position, false);
                SetMapPosition(position);
            }

            // Create the start position marker, but do not select it
            CreateStartMarker(position);

            // Create an arrow
            CreateArrow(position);
        }

        /// <summary>
        /// Updates the map position marker for the map.
        /// </summary>
        /// <param name="position">The position to use for the start marker.</param>
        public void UpdatePosition(Geodetic position)
        {
            // The bearing comes from the arrow's last location to the new one. On the first call
            // there is no arrow, so rotation stays null and the map and arrow rotation are left
            // unchanged.
            var previousPosition = MapModel.Markers.FirstOrDefault(x => x.MarkerID == _arrowMarkerId)?.Location;
            double? bearing = null;
            if (previousPosition.HasValue)
            {
                bearing = GetBearing(position, previousPosition.Value);
            }

            UpdatePosition(position, bearing);
        }

        /// <summary>
        /// Updates the map position marker for the map.
        /// </summary>
        /// <param name="position">The position to use for the start marker.</param>
        /// <param name="rotation">The bearing of the arrow.</param>
        /// <remarks>
        /// If <paramref name="rotation"/> is null arrow is left unchanged.
        /// </remarks>
        public void UpdatePosition(Geodetic position, double? rotation)
        {
            if (rotation.HasValue)
            {
                // The map turns with the heading only when it follows the arrow and north-up is
                // off; otherwise 0 keeps north up. For example, with KeepNorthUp false,
                // CentreOnArrow true and rotation 90, the map is turned 90 and the arrow below
                // gets 0, so it still points up on screen.
                MapService.SetMapRotation(!KeepNorthUp && CentreOnArrow ? rotation.Value : 0);
            }

            // Create an arrow if it doesn't already exist
            if (_arrowMarkerId == null)
            {
                // CreateArrow also seeds the trail with this position and selects the arrow.
                CreateArrow(position);
            }

            if (_arrowMarkerId == null)
            {
                throw new NullReferenceException("Could not retrieve an ID for the arrow marker object");
            }

            // Centring happens before the marker is moved, using the same position.
            if (CentreOnArrow)
            {
                MapModel.SetCurrentPosition(position, false);
                SetMapPosition(position);
            }

            // The arrow gets 0 when the map itself carries the heading, and the raw bearing
            // otherwise. That bearing may be null.
            MapService.MoveMarker(_arrowMarkerId.Value, position, CentreOnArrow && !KeepNorthUp ? 0 : rotation);
        }

        /// <summary>
        /// Updates the displayed trail in the map.
        /// </summary>
        /// <param name="position">The position to update the trail to.</param>
        /// <param name="displayPeriod">The amount of trail that should be displayed. If not specified then all trail between the start
        /// position and received position will be displayed. This can be up to <see cref="MaxTrailStoragePeriod"/></param>
        public void UpdateTrail(Geodetic position, TimeSpan? displayPeriod = null)
        {
            // If the new segment's bearing is within 0.01 degrees of the previous one, the last
            // point is on the same straight line and is replaced. For example, three points
            // heading due east give bearings 90 and 90, so the middle point is dropped.
            if (_trailPositions.Count > 0)
            {
                var lastTrailPosition = _trailPositions[^1];
                var trailBearing = GetBearing(position, lastTrailPosition.Position);
                if (Math.Abs(trailBearing - _previousTrailBearing) < 0.01)
                {
                    _trailPositions.RemoveAt(_trailPositions.Count - 1); // Remove the previous trail position, no need to log within 0.01 degrees i.e. 17cm - note heading will fluctuate by +- 0.25 - so for a stationary position it is ignored.
                }

                // Recorded whether or not the point was dropped; the next call compares against
                // it.
                _previousTrailBearing = trailBearing;
            }

            // A single timestamp is used for the new entry, the storage cutoff and the display
            // cutoff, so all three agree.
            var now = DateTime.Now;
            _trailPositions.Add((now, position));

            if (_maxTrailStoragePeriod.HasValue && _trailPositions.Count > 0)
            {
                DateTime minTime = now - _maxTrailStoragePeriod.Value;
                int removeCount = 0;
                // Because timestamps are ascending, only a leading run is removed and the loop
                // stops at the first entry inside the window. With a 10 minute limit, every entry
                // older than 10 minutes before now goes. The entry just added always stays for a
                // non-negative limit.
                for (int i = 0; i < _trailPositions.Count; i++)
                {
                    if (_trailPositions[i].Timestamp >= minTime)
                    {
                        break;
                    }

                    removeCount++;
                }

                if (removeCount > 0)
                {
                    _trailPositions.RemoveRange(0, removeCount);
                }
            }

            // A route is drawn only when the trail is enabled and both markers exist. Otherwise
            // any route on the map is removed.
            if (ShowTrail && StartPosition != null && Arrow != null)
            {
                // With no display period the cutoff is DateTime.MinValue and all stored points are
                // shown. The comparison is strict, so a point exactly at the cutoff is excluded.
                // The display can never reach further back than what storage kept.
                DateTime timeFilter = displayPeriod.HasValue ? now - displayPeriod.Value : DateTime.MinValue;
                var points = new List<Geodetic>(_trailPositions.Count);
                for (int i = 0; i < _trailPositions.Count; i++)
                {
                    if (_trailPositions[i].Timestamp > timeFilter)
                    {
                        points.Add(_trailPositions[i].Position);
                    }
                }

                // Routes are cleared and rebuilt on every update, so afterwards the collection
                // holds only this trail route.
                MapModel.Routes.Clear();
                MapModel.Routes.Add(new Route(StartPosition, Arrow, points));
            }
            else
            {
                MapModel.Routes.Clear();
            }
        }

        /// <summary>
        /// Invoked when the view is loaded.
        /// </summary>
        internal override void OnLoaded()
        {
            CanNavigateMap = true;

            // Hide the map mode selection option
            ShowMapModeSelection = false;

            // With no current location, the default Geodetic value is used as the map position.
            SetMapPosition(MapModel.CurrentLocation.GetValueOrDefault());

            base.OnLoaded();
        }

        /// <summary>
        /// Creates a new arrow for this map.
        /// </summary>
        /// <param name="position">The position to use to create the new arrow.</param>
        private void CreateArrow(Geodetic position)
        {
            // Create an arrow for the current position
            MapModel.MapWaypointType = MapWaypointType.Arrow;
            // The waypoint type is set before AddMarker because a WaypointViewModel copies
            // MapModel.MapWaypointType when it is created.
            MapService.AddMarker(position);
            // This assumes AddMarker appends the new marker to the end of the collection.
            _arrowMarkerId = MapModel.Markers.Last().MarkerID;
            UpdateTrail(position);
            MapService.SelectMarker(Arrow);
        }

        /// <summary>
        /// Creates a new start marker for this map.
        /// </summary>
        /// <param name="position">The position at which to create the start marker at.</param>
        private void CreateStartMarker(Geodetic position)
        {
            MapModel.MapWaypointType = MapWaypointType.Marker;
            MapService.AddMarker(position);
            // Taking the first marker relies on SetStartingPosition having removed every marker
            // beforehand. If any marker were already present, its ID would be used instead.
            _startMarkerId = MapModel.Markers.First().MarkerID;
            if (_arrowMarkerId != null)
            {
                // Keeps an existing arrow as the selected marker rather than the new start marker.
                MapService.SelectMarker(Arrow);
            }
        }

        /// <summary>
        /// Gets the bearing of travel between the two locations.
        /// </summary>
        /// <param name="position">The current location.</param>
        /// <param name="previousPosition">The previous location</param>
        /// <returns>The absolute bearing travelled.</returns>
        private double GetBearing(Geodetic position, Geodetic previousPosition)
        {
            // Forward-azimuth form. The Atan2 result in degrees is shifted into [0, 360); for
            // example, -90 becomes (-90 + 360) % 360 = 270.
            var previousLat = previousPosition.Latitude;
            var previousLon = previousPosition.Longitude;

            var currentLat = position.Latitude;
            var currentLon = position.Longitude;

            var dLon = currentLon - previousLon;

            var y = Math.Sin(dLon) * Math.Cos(currentLat);
            var x = Math.Cos(previousLat) * Math.Sin(currentLat) - Math.Sin(previousLat) * Math.Cos(currentLat) * Math.Cos(dLon);

            return (Math.Atan2(y, x).ToDegrees() + 360) % 360;
        }
    }
}
