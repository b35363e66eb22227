using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Model
{
	/// <inheritdoc cref="IMapModel" />
	/// <summary>
	/// Represents a model that contains information about the map
	/// and its behaviour.
	/// </summary>
	public partial class MapModel : BasePropertyChanged, IMapModel
    {
		/// <summary>
		/// Upper bound passed to the position lock, so a SetCurrentPosition call that cannot get
		/// the lock gives up after that long instead of waiting forever.
		/// </summary>
		private const int LockTimeout = 10000;
		
		private bool _automaticallySelectMarker;
		private bool _canDragMap;
		private bool _canEditMap;
		private Geodetic? _currentLocation;
		private ElevationProvider _elevationProvider;
		private bool _internetEnabled;
		private MapMode _mapMode;
		private MapWaypointType _mapWaypointType;
		private MapProvider _mapProvider;
		private RoutingMode _routingMode;
		private RouteProvider _routeProvider;
		private SearchProvider _searchProvider;
		private string _searchString;
		private bool _showWaypointLabels;
		private TrajectoryMode _trajectoryMode;
		private int _zoom;
		private TileAccessMode tileAccessMode;

		/// <summary>
		/// Serialises writes to the current location so the stored value, its change notification
		/// and the optional search clear happen as one step per caller.
		/// </summary>
		private readonly SyncLock _positionChangeLock = new SyncLock("PositionChangeLock", LockTimeout);

		/// <inheritdoc />
		/// <summary>
		/// MapModel constructor that sets up defaults for the
		/// <see cref="MapWaypointType"/> and the <see cref="MapMode"/>.
		/// </summary>
		public MapModel()
        {
			// Each default goes through its property setter, so every assignment here raises a
			// change notification while the object is still being built.
			AutomaticallySelectMarker = true;
			CanDragMap = true;
			CanEditMap = true;
			CurrentLocation = Geodetic.FromDegrees(0, 0, 0);
			DefaultWPName = "Waypoint";
			ElevationProvider = ElevationProvider.None;
			InternetEnabled = true;
			MapMode = MapMode.Map;
			MapWaypointType = MapWaypointType.Marker;
			MapProvider = MapProvider.Google;
			Markers = new ObservableRangeCollection<Marker>();
			// MaxZoom and MinZoom must be set before Zoom, because the Zoom setter clamps against
			// them; while both are still 0 any zoom would clamp to 0.
			MaxZoom = 21;
			MinZoom = 2;
			Routes = new ObservableRangeCollection<Route>();
			RoutingMode = RoutingMode.StraightLine;
			RouteProvider = RouteProvider.Google;
			SearchProvider = SearchProvider.OpenStreet;
			SearchString = string.Empty;
			ShowWaypointLabels = true;
			// Places the tile cache next to the entry assembly. GetEntryAssembly can return null
			// when there is no managed entry point, and then this line throws.
			TileAccessCacheLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			TileAccessMode = TileAccessMode.ServerAndCache;
			TrajectoryMode = TrajectoryMode.SingleLocation;
			// Default zoom of 5 lies inside the 2..21 range set above, so the clamp leaves it
			// unchanged.
			Zoom = 5;
		}

		/// <summary>
		/// MapModel constructor that copies the values from another defined by <paramref name="mapModel"/>.
		/// </summary>
		/// <param name="mapModel">The MapModel to copy the values from.</param>
		public MapModel(IMapModel mapModel)
		{
			// The copy runs through the setters, so it raises the same notifications as the
			// default constructor.
			AutomaticallySelectMarker = mapModel.AutomaticallySelectMarker;
			CanDragMap = mapModel.CanDragMap;
			CanEditMap = mapModel.CanEditMap;
			// This goes through SetCurrentPosition with clearSearch true, which resets
			// SearchString to null; the SearchString copy further down has to stay after this line
			// or the copied value would be wiped.
			CurrentLocation = mapModel.CurrentLocation;
			DefaultWPName = mapModel.DefaultWPName;
			ElevationProvider = mapModel.ElevationProvider;
			InternetEnabled = mapModel.InternetEnabled;
			MapMode = mapModel.MapMode;
			MapWaypointType = mapModel.MapWaypointType;
			MapProvider = mapModel.MapProvider;
			// New collection objects, so adding or removing items in the copy does not touch the
			// source model's lists. The Marker and Route items themselves are shared.
			Markers = new ObservableRangeCollection<Marker>(mapModel.Markers);
			// MaxZoom and MinZoom are copied before Zoom so the source zoom is clamped to the
			// source bounds rather than to zeros.
			MaxZoom = mapModel.MaxZoom;
			MinZoom = mapModel.MinZoom;
			Routes = new ObservableRangeCollection<Route>(mapModel.Routes);
			RouteSpeed = mapModel.RouteSpeed;
			RoutingMode = mapModel.RoutingMode;
			RouteProvider = mapModel.RouteProvider;
			SearchProvider = mapModel.SearchProvider;
			SearchString = mapModel.SearchString;
			ShowWaypointLabels = mapModel.ShowWaypointLabels;
			TileAccessCacheLocation = mapModel.TileAccessCacheLocation;
			TileAccessMode = mapModel.TileAccessMode;
			TrajectoryMode = mapModel.TrajectoryMode;
			Zoom = mapModel.Zoom;
		}

		#region Properties

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets a flag which determines if Markers should be
		/// selected when they are clicked on or not.
		/// </summary>
		public bool AutomaticallySelectMarker
		{
			get => _automaticallySelectMarker;
			set
			{
				_automaticallySelectMarker = value;
				RaisePropertyChanged(nameof(AutomaticallySelectMarker));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets a flag which determines if the user is able to drag the map or not.
		/// </summary>
		public bool CanDragMap
		{
			get => _canDragMap;
			set
			{
				_canDragMap = value;
				RaisePropertyChanged(nameof(CanDragMap));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets a flag which determines if the user is able to edit the map or not.
		/// </summary>
		public bool CanEditMap
		{
			get => _canEditMap;
			set
			{
				_canEditMap = value;
				RaisePropertyChanged(nameof(CanEditMap));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the current location of the vehicle.
		/// </summary>
		public Geodetic? CurrentLocation
        {
			get => _currentLocation;
            // Every set clears the search string. Call SetCurrentPosition with clearSearch false
            // to keep it.
            set => SetCurrentPosition(value, true);
        }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the default name given to waypoint markers.
		/// </summary>
		public string DefaultWPName { get; set; }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the elevation provider
		/// </summary>
		public ElevationProvider ElevationProvider
		{
			get => _elevationProvider;
			set
			{
				_elevationProvider = value;
				RaisePropertyChanged(nameof(ElevationProvider));
			}
		}
		
		/// <inheritdoc />
		/// <summary>
		/// Gets or sets a flag which determines if the map should be updated from 
		/// the internet or not.
		/// </summary>
		public bool InternetEnabled
		{
			get => _internetEnabled;
			set
			{
				_internetEnabled = value;
				RaisePropertyChanged(nameof(InternetEnabled));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="MapMode"/> to determine
		/// what sort of map to display.
		/// </summary>
		public MapMode MapMode
		{
			get => _mapMode;
			set
			{
				_mapMode = value;
				RaisePropertyChanged(nameof(MapMode));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="MapWaypointType"/> to determine
		/// what the displayed on the map waypoints will look like.
		/// </summary>
		public MapWaypointType MapWaypointType
		{
			get => _mapWaypointType;
			set
			{
				_mapWaypointType = value;
				RaisePropertyChanged(nameof(MapWaypointType));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="MapProvider" /> that provides the images for the map tiles.
		/// </summary>
		public MapProvider MapProvider
		{
			get => _mapProvider;
			set
			{
				_mapProvider = value;
				RaisePropertyChanged(nameof(MapProvider));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets the <see cref="ObservableRangeCollection{Marker}" />
		/// of waypoints which are shown as markers on the map.
		/// </summary>
		public ObservableRangeCollection<Marker> Markers { get; }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the maximum zoom level of the map.
		/// </summary>
		public int MaxZoom { get; set; }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the minimum zoom level of the map.
		/// </summary>
		public int MinZoom { get; set; }
		
		/// <inheritdoc />
		/// <summary>
		/// Gets or sets a collection of <see cref="Route"/>'s that gets displayed on the map.
		/// </summary>
		public ObservableRangeCollection<Route> Routes { get;  }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the speed to apply to the route duration estimations.
		/// </summary>
		public double RouteSpeed { get; set; }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="RoutingMode" /> to determine how
		/// the waypoints are connected on the map.
		/// </summary>
		public RoutingMode RoutingMode
		{
			get => _routingMode;
			set
			{
				_routingMode = value;
				RaisePropertyChanged(nameof(RoutingMode));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="RouteProvider" /> that provides the route calculations.
		/// </summary>
		public RouteProvider RouteProvider
		{
			get => _routeProvider;
			set
			{
				_routeProvider = value;
				RaisePropertyChanged(nameof(RouteProvider));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="SearchProvider"/> that provides the search query.
		/// </summary>
		public SearchProvider SearchProvider
		{
			get => _searchProvider;
			set
			{
				_searchProvider = value;
				RaisePropertyChanged(nameof(SearchProvider));
			}
		}


		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the string used to search a location on the map.
		/// </summary>
		public string SearchString
		{
			get => _searchString;
			set
			{
				_searchString = value;
				RaisePropertyChanged(nameof(SearchString));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets a flag which determines of waypoint labels should
		/// be shown on the map or not.
		/// </summary>
		public bool ShowWaypointLabels
		{
			get => _showWaypointLabels;
			set
			{
				_showWaypointLabels = value;
				RaisePropertyChanged(nameof(ShowWaypointLabels));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the location the map tile images are saved to.
		/// </summary>
		public string TileAccessCacheLocation { get; set; }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="TileAccessMode" />.
		/// </summary>
		public TileAccessMode TileAccessMode
		{
			get => tileAccessMode;
			set
			{
				tileAccessMode = value;
				RaisePropertyChanged(nameof(TileAccessMode));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="TrajectoryMode" />.
		/// </summary>
		public TrajectoryMode TrajectoryMode
		{
			get => _trajectoryMode;
			set
			{
				_trajectoryMode = value;
				RaisePropertyChanged(nameof(TrajectoryMode));
			}
		}
		
		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the zoom level of the map.
		/// </summary>
		public int Zoom
		{
			get => _zoom;
			set
			{
				// Clamps into [MinZoom, MaxZoom]; with 2..21 a value of 25 is stored as 21 and 0
				// as 2. If MinZoom is above MaxZoom, MinZoom wins.
				_zoom = Math.Max(MinZoom, Math.Min(MaxZoom, value));
				RaisePropertyChanged(nameof(Zoom));
			}
		}

		#endregion

		#region Public methods

		/// <inheritdoc />
		/// <summary>
		/// Raises a property changed event for all the properties.
		/// </summary>
		public void Refresh()
		{
			// AutomaticallySelectMarker, MapWaypointType, RouteSpeed, SearchString and
			// ShowWaypointLabels are not included in this list and get no notification here.
			RaisePropertyChanged(nameof(CanDragMap));
			RaisePropertyChanged(nameof(CurrentLocation));
			RaisePropertyChanged(nameof(DefaultWPName));
			RaisePropertyChanged(nameof(ElevationProvider));
			RaisePropertyChanged(nameof(InternetEnabled));
			RaisePropertyChanged(nameof(MapMode));
			RaisePropertyChanged(nameof(MapProvider));
			RaisePropertyChanged(nameof(Markers));
			RaisePropertyChanged(nameof(MaxZoom));
			RaisePropertyChanged(nameof(MinZoom));
			RaisePropertyChanged(nameof(TileAccessMode));
			RaisePropertyChanged(nameof(Routes));
			RaisePropertyChanged(nameof(RoutingMode));
			RaisePropertyChanged(nameof(RouteProvider));
			RaisePropertyChanged(nameof(SearchProvider));
			RaisePropertyChanged(nameof(TrajectoryMode));
			RaisePropertyChanged(nameof(Zoom));
		}

        
        /// <summary>
        /// Sets the current <see cref="Geodetic"/> position for the map model.
        /// </summary>
        /// <param name="position">The position to set.</param>
        /// <param name="clearSearch">Determines to clear the search string or not.</param>
        public void SetCurrentPosition(Geodetic? position, bool clearSearch)
		{
			// The lock is held while the notification runs, so handlers run inside it; a handler
			// that waits on this lock from another thread can hit the timeout.
			using (_positionChangeLock.Lock())
			{
				_currentLocation = position;
				RaisePropertyChanged(nameof(CurrentLocation));
                if (clearSearch)
				{
					// Sets null rather than string.Empty, unlike the constructor default, so
					// readers must handle both.
					SearchString = null;
				}
			}
		}

		#endregion
    }
}
