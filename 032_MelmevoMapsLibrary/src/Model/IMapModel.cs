using System.Linq;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// Represents a model that contains information about the map
	/// and its behaviour.
	/// </summary>
	public interface IMapModel
	{
		/// <summary>
		/// Determines if Markers should be
		/// selected when they are clicked on or not.
		/// </summary>
		bool AutomaticallySelectMarker { get; set; }

		/// <summary>
		/// Determines if the user is able to drag the map or not.
		/// </summary>
		bool CanDragMap { get; set; }

		/// <summary>
		/// Determines if the user is able to edit the map or not.
		/// </summary>
		bool CanEditMap { get; set; }

		/// <summary>
		/// Gets or sets the current location of interest to show on the map.
		/// </summary>
		Geodetic? CurrentLocation { get; set; }

		/// <summary>
		/// Gets or sets the default name given to waypoint markers.
		/// </summary>
		string DefaultWPName { get; set; }

		/// <summary>
		/// Gets or sets the elevation provider
		/// </summary>
		ElevationProvider ElevationProvider { get; set; }

		/// <summary>
		/// Gets or sets a flag which determines if the map should be updated from 
		/// the internet or not.
		/// </summary>
		bool InternetEnabled { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="MapMode"/> to determine
		/// what sort of map to display.
		/// </summary>
		MapMode MapMode { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="MapWaypointType"/> to determine
		/// what the displayed on the map waypoints will look like.
		/// </summary>
		MapWaypointType MapWaypointType { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="MapProvider" /> that provides the images for the map tiles.
		/// </summary>
		MapProvider MapProvider { get; set; }

		/// <summary>
		/// Gets the <see cref="ObservableRangeCollection{Marker}" />
		/// of waypoints which are shown as markers on the map.
		/// </summary>
		ObservableRangeCollection<Marker> Markers { get; }

		/// <summary>
		/// Gets or sets the maximum zoom level of the map.
		/// </summary>
		int MaxZoom { get; set; }

		/// <summary>
		/// Gets or sets the minimum zoom level of the map.
		/// </summary>
		int MinZoom { get; set; }
		
		/// <summary>
		/// Gets a collection of <see cref="Route"/>'s that gets displayed on the map.
		/// </summary>
		ObservableRangeCollection<Route> Routes { get; }

		/// <summary>
		/// Gets or sets the speed to apply to the route duration estimations.
		/// </summary>
		double RouteSpeed { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="RoutingMode" /> to determine how
		/// the waypoints are connected on the map.
		/// </summary>
		RoutingMode RoutingMode { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="RouteProvider" /> that provides the route calculations.
		/// </summary>
		RouteProvider RouteProvider { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="SearchProvider"/> that provides the search query.
		/// </summary>
		SearchProvider SearchProvider { get; set; }


		/// <summary>
		/// Gets or sets the string used to search a location on the map.
		/// </summary>
		string SearchString { get; set; }

		/// <summary>
		/// Gets or sets a flag which determines of waypoint labels should
		/// be shown on the map or not.
		/// </summary>
		bool ShowWaypointLabels { get; set; }

		/// <summary>
		/// Gets or sets the location the map tile images are saved to.
		/// </summary>
		string TileAccessCacheLocation { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="TileAccessMode" />.
		/// </summary>
		TileAccessMode TileAccessMode { get; set; }

		/// <summary>
		/// Gets or sets the <see cref="TrajectoryMode" />.
		/// </summary>
		TrajectoryMode TrajectoryMode { get; set; }
		
		/// <summary>
		/// Gets or sets the zoom level of the map.
		/// </summary>
		int Zoom { get; set; }

		/// <summary>
		/// Sets the current <see cref="Geodetic"/> position for the map model.
		/// </summary>
		/// <param name="position">The position to set.</param>
		/// <param name="clearSearch">Determines to clear the search string or not.</param>
		void SetCurrentPosition(Geodetic? position, bool clearSearch);

		/// <summary>
		/// Raises a property changed event for all the properties.
		/// </summary>
		void Refresh();
	}
}
