using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// Interacts with an IMapControl and IMapModel to control the map.
	/// </summary>
	public interface IMapService
	{
		/// <summary>
		/// Event raised from when a new route is being requested.
		/// </summary>
		event EventHandler<RouteUpdatedEventArgs> RouteUpdated;

		#region Public methods

		/// <summary>
		/// Adds a marker to the map model.
		/// </summary>
		/// <param name="location">The location to add the marker.</param>
		/// <param name="id">The id of the marker to add.</param>
		void AddMarker(Geodetic? location = null, int id = 0);

		/// <summary>
		/// Adds multiple markers to the map model.
		/// </summary>
		/// <param name="markers">The list of markers to add.</param>
		void AddMarkers(List<MarkerInfo> markers);

		/// <summary>
		/// Cancels a marker's dragging state.
		/// </summary>
		void CancelWaypointDrag();

		/// <summary>
		/// Checks the connection to the server to determine 
		/// if it is offline or not.
		/// </summary>
		void CheckInternetConnection();

		/// <summary>
		/// Generates the map image and saves it to the file location
		/// specified in <paramref name="filename"/>.
		/// </summary>
		/// <param name="filename">The output location of the map image file.</param>
		void GenerateImage(string filename);

		/// <summary>
		/// Gets the elevation at a geodetic position.
		/// </summary>
		/// <param name="location">The geodetic position to get the elevation from.</param>
		/// <param name="gravitationalModel">The map datum used to get the elevation.</param>
		/// <returns>The elevation of the map point or null if no elevation could be determined.</returns>
		Task<double?> GetElevationAsync(Geodetic location, GravitationalModel? gravitationalModel = null);

		/// <summary>
		/// Gets the rotation of the map view.
		/// </summary>
		/// <returns>The rotation of the map.</returns>
		double GetMapRotation();

		/// <summary>
		/// Gets the rotation of the selected marker.
		/// </summary>
		/// <param name="marker">The marker to get the rotation from.</param>
		/// <returns>The rotation of <paramref name="marker">Marker</paramref>.</returns>
		double GetMarkerRotation(Marker marker);

		/// <summary>
		/// Initialise object for use on the map user interface.
		/// Calling this function instantiates the user interface on the Component.
		/// </summary>
		/// <param name="mapControl">The map user interface object.</param>
		void Initialise(object mapControl);

		/// <summary>
		/// Inserts a marker at a specific location in the current map model and update the route.
		/// </summary>
		/// <param name="position">The position to place the marker.</param>
		/// <param name="referenceMarker">The optional reference marker to navigate from.</param>
		void InsertMarker(Geodetic position, Marker referenceMarker = null);

		/// <summary>
		/// Moves the map to a different location on the map.
		/// </summary>
		/// <param name="markerId">The <see cref="Marker.MarkerID"/> of the marker to move.</param>
		/// <param name="location">The <see cref="Geodetic"/> position to move the marker to.</param>
		/// <param name="rotation">The new rotation of the marker.</param>
		void MoveMarker(int markerId, Geodetic location, double? rotation);

		/// <summary>
		/// Moves the map to a different location on the map.
		/// </summary>
		/// <param name="markerId">The <see cref="Marker.MarkerID"/> of the marker to move.</param>
		/// <param name="location">The <see cref="Geodetic"/> position to move the marker to.</param>
		void MoveMarker(int markerId, Geodetic location);

		/// <summary>
		/// Redraws the map routes.
		/// </summary>
		void RedrawMap();

		/// <summary>
		/// Refreshes the map model.
		/// </summary>
		void RefreshMap();

		/// <summary>
		/// Registers a <see cref="MarkerOverlay"/>.
		/// </summary>
		/// <param name="tag">The unique identifier for the <see cref="MarkerOverlay"/> instance.</param>
		/// <param name="createShape">Factory method creating the marker overlay shapes.</param>
		/// <param name="layerIndex">Needed to specify the layer the marker overlay(and the route overlay)
		/// should be drawn on, if it should not be drawn at the back.</param>
		void RegisterMarkerOverlay(Guid tag, Func<object> createShape, int? layerIndex = null);

		/// <summary>
		/// Registers a route overlay style used to draw the route lines.
		/// </summary>
		/// <param name="styleResourceKey">The name of the resource to use to draw the route line.</param>
		/// <param name="layerIndex">The optional index of the layer to draw the route on.</param>
		void RegisterRouteStyle(string styleResourceKey, int? layerIndex = null);

        /// <summary>
        /// Registers a route overlay style used to draw the route lines.
        /// </summary>
        /// <param name="tag">The GUID to use to group source routes.</param>
		/// <param name="styleResourceKey">The name of the resource to use to draw the route line.</param>
		/// <param name="layerIndex">The optional index of the layer to draw the route on.</param>
		void RegisterRouteStyle(Guid tag, string styleResourceKey, int? layerIndex = null);

		/// <summary>
		/// Removes the selected waypoint from the map.
		/// </summary>
		/// <param name="marker">The waypoint marker to remove.</param>
		void RemoveMarker(Marker marker);

		/// <summary>
		/// Resets the map compnent.
		/// </summary>
		void ResetMap();
		
		/// <summary>
		/// Resets the map model.
		/// </summary>
		/// <param name="mapModel">The new map model.</param>
		void ResetMapModel(IMapModel mapModel);

		/// <summary>
		/// Selects or deselects a marker on the map and updates
		/// the user interface to reflect the change.
		/// </summary>
		/// <param name="marker">The marker to select.</param>
		void SelectMarker(Marker marker);

		/// <summary>
		/// Sets the keyboard focus on to the map
		/// </summary>
		void SetFocus();

		/// <summary>
		/// Sets the map centre, zoom level and marker position based on the selected value.
		/// </summary>
		/// <param name="location">The geodetic location to move too and set the position market to.</param>
		void SetMapPosition(Geodetic location);

		/// <summary>
		/// Rotates the map to the specified angle (in degrees).
		/// </summary>
		/// <param name="rotation">The rotation angle (in degrees).</param>
		void SetMapRotation(double rotation);

		/// <summary>
		/// Sets the map centre, zoom level and marker position based on the selected value.
		/// </summary>
		/// <param name="selectedLocation">The search result to move the map too and set the position market.</param>
		Task<bool> SetMapPosition(SearchResult selectedLocation);
		
		/// <summary>
		/// Update the map type using the map source defined in the user settings.
		/// </summary>
		void UpdateMapType();

		/// <summary>
		/// Update marker overlay position.
		/// And the implementation should call the UpdateRouteOverlay with the
		/// tag provided for the route overlays.
		/// </summary>
		/// <param name="tag">The unique identifier for the <see cref="MarkerOverlay"/> instance.</param>
		/// <param name="position">The position of the overlay</param>
		/// <param name="colorCode">The overlay's route color.</param>
		void UpdateMarkerOverlay(Guid tag, MarkerOverlayPosition position, string colorCode);

		/// <summary>
		/// Update multiple marker overlay positions.
		/// And the implementation should call the UpdateRouteOverlay with the
		/// tag provided for the route overlays.
		/// </summary>
		/// <param name="tag">The unique identifier for the <see cref="MarkerOverlay"/> instance.</param>
		/// <param name="positions">The position of the overlays</param>
		/// <param name="colorCode">The overlay's route color.</param>
		void UpdateMarkersOverlay(Guid tag, IEnumerable<MarkerOverlayPosition> positions, string colorCode);

		/// <summary>
		/// Updates the  <see cref="MarkerOverlay"/> with the specified tag to set the positions
		/// of the markers and route lines.
		/// </summary>
		/// <param name="tag">The unique identifier for the <see cref="MarkerOverlay"/> instance.</param>
		/// <param name="positions">The positions to draw the route through.</param>
		/// <param name="colorCode">The overlay's route color.</param>
		void UpdateRouteOverlay(Guid tag, IEnumerable<Geodetic> positions, string colorCode);

		/// <summary>
		/// Gets new routes for a <see cref="Marker"/> and updates the map routes on the MapService.
		/// </summary>
		/// <param name="marker">The marker to calculate routes for.</param>
		void UpdateRoutes(Marker marker);

		/// <summary>
		/// Sets the zoom to show all the points and to center on the average.
		/// </summary>
		/// <param name="points">Collection of points used to calculate zoom, location.</param>
		/// <param name="padding">Optional padding for the map zoom</param>
		void ZoomAndCenter(IEnumerable<Geodetic> points, double padding);

		/// <summary>
		/// Zooms the map so that all markers and the current location are visible.
		/// </summary>
		void ZoomAndCenterMarkers();

		/// <summary>
		/// Increments the map zoom.
		/// </summary>
		void ZoomIn();

		/// <summary>
		/// Decrements the map zoom.
		/// </summary>
		void ZoomOut();

		#endregion
	}
}
