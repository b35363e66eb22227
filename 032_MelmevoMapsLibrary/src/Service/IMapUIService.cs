using System;
using System.Collections.Generic;
using System.Threading;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// Interacts with a MapControl and MapModel to control the map user interface.
	/// </summary>
	public interface IMapUIService
	{
		/// <summary>
		/// Raised when the map tile cache progress changes.
		/// </summary>
		event EventHandler<MapTileCacheProgressChangedEventArgs> TileCacheProgressChanged;

		/// <summary>
		/// Raised when an area is selected on the map to be cached
		/// </summary>
		event EventHandler<MapAreaSelectedEventArgs> AreaSelected;


		/// <summary>
		/// Adds a marker to the map model.
		/// </summary>
		/// <param name="mapModel">The Map model</param>
		/// <param name="marker">The marker to add.</param>
		void AddMarker(IMapModel mapModel, Marker marker);

		/// <summary>
		/// Removes all the map data(markers, routes and markers overlays).
		/// </summary>
		void ClearAll();

		/// <summary>
		/// Removes all the map routes.
		/// </summary>
		void ClearAllRoutes();

		/// <summary>
		/// Clears the image tile map cache.
		/// </summary>
		void ClearCache();

		/// <summary>
		/// Clears the user selected area.
		/// </summary>
		void ClearSelectedArea();

		/// <summary>
		/// Converts a <see cref="Geodetic"/> position to a X and Y coordinate.
		/// </summary>
		/// <param name="geodetic">The position to convert.</param>
		/// <returns>The X and Y coordinate of a <see cref="Geodetic"/> position.</returns>
		(double X, double Y) ConvertGeodeticToUIPosition(Geodetic geodetic);

		/// <summary>
		/// Converts an X and Y coordinate to a <see cref="Geodetic"/> position.
		/// </summary>
		/// <param name="x">The X coordinate.</param>
		/// <param name="y">The Y coordinate.</param>
		/// <returns>The <see cref="Geodetic"/> position of an X and Y coordinate.</returns>
		Geodetic ConvertUIPositionToGeodetic(double x, double y);

		/// <summary>
		/// Draws a <see cref="MarkerOverlay"/>.
		/// </summary>
		/// <param name="tag">The unique identifier for the <see cref="MarkerOverlay"/> instance.</param>
		/// <param name="position">The position of the overlay</param>
		/// <param name="colorCode">The overlay's route color.</param>
		void DrawMarkerOverlay(Guid tag, MarkerOverlayPosition position, string colorCode);

		/// <summary>
		/// Draws multiple <see cref="MarkerOverlay"/> instances.
		/// </summary>
		/// <param name="tag">The unique identifier for the <see cref="MarkerOverlay"/> instance.</param>
		/// <param name="positions">The position of the overlay</param>
		/// <param name="colorCode">The overlay's route color.</param>
		void DrawMarkersOverlay(Guid tag, IEnumerable<MarkerOverlayPosition> positions, string colorCode);

		/// <summary>
		/// Draws a collection of map routes.
		/// </summary>
		/// <param name="points">A collection of points to draw a route with.</param>
		void DrawRoute(IEnumerable<Geodetic> points);

		/// <summary>
		/// Draws a route for the map overlay.
		/// </summary>
		/// <param name="tag">The unique identifier for the <see cref="MarkerOverlay"/> instance.</param>
		/// <param name="points">The collection of positions to draw the route overlay.</param>
		/// <param name="colorCode">The overlay's route color.</param>
		void DrawRouteOverlay(Guid tag, IEnumerable<Geodetic> points, string colorCode);

		/// <summary>
		/// Generates an image of the map and saves it to the location specified
		/// by <paramref name="filename"/>.
		/// </summary>
		/// <param name="filename">The location the image should be saved.</param>
		void GenerateImage(string filename);

		/// <summary>
		/// Gets the location in the center of the map.
		/// </summary>
		/// <returns>The location in the center of the map.</returns>
		Geodetic GetCenterLocation();

        /// <summary>
        /// Gets a GUID that can be used as a tag to group source routes.
        /// This is used to set the same style for all the routes
        /// created for a given tag.
        /// </summary>
        /// <returns></returns>
        Guid GetDefaultRouteTag();

		/// <summary>
		/// Gets the rotation of the map.
		/// </summary>
		/// <returns>The rotation of the map.</returns>
		double GetMapRotation();

		/// <summary>
		/// Gets the rotation of the marker.
		/// </summary>
		/// <param name="markerNumber">The tag used to uniquely identify a marker.</param>
		/// <returns>The rotation of the marker.</returns>
		double GetMarkerRotation(string markerNumber);

		/// <summary>
		/// Finds the route between two markers based on the settings
		/// in the map model.
		/// </summary>
		/// <param name="fromMarker">The marker to form the first part of the route from.</param>
		/// <param name="toMarker">The marker to form the second part of the route from.</param>
		/// <param name="mapProvider">The map provider used to calculate the route.</param>
		/// <param name="routingMode">The map mode used to calculate the route.</param>
		/// <returns>A <see cref="Route"/> WPF directive.</returns>
		Route GetRoute(Marker fromMarker, Marker toMarker, MapProvider mapProvider, RoutingMode routingMode);

		/// <summary>
		/// Initialise object for use on the map user interface.
		/// Calling this function instantiates the user interface on the Component.
		/// </summary>
		/// <param name="mapControl">A platform specific instance of the map control.</param>
		void Initialise(object mapControl);

		/// <summary>
		/// Refreshes the user interface markers.
		/// </summary>
		/// <param name="mapModel">The map model to redraw.</param>
		void RefreshMarkers(IMapModel mapModel);

		/// <summary>
		/// Registers method to create a <see cref="MarkerOverlay"/>.
		/// </summary>
		/// <param name="tag">The unique identifier for the <see cref="MarkerOverlay"/> instance.</param>
		/// <param name="createShape">Factory method creating the marker overlay shapes.</param>
		/// <param name="layerIndex">Needed to specify the layer the marker overlay(and the route overlay)
		/// should be drawn on, if it should not be drawn at the back.</param>
		void RegisterMarkerOverlay(Guid tag, Func<object> createShape, int? layerIndex = null);

		/// <summary>
		/// Registers a route overlay style used to draw the route lines.
		/// </summary>
        /// <param name="tag">The GUID to use to group source routes.</param>
		/// <param name="styleResourceKey">The name of the resource to use to draw the route line.</param>
		/// <param name="layerIndex">The optional index of the layer to draw the route on.</param>
		void RegisterRouteStyle(Guid? tag, string styleResourceKey, int? layerIndex = null);

		/// <summary>
		/// Removes a waypoint from the map.
		/// </summary>
		/// <param name="markerNumber">The waypoint map to delete.</param>
		void RemoveMarker(string markerNumber);

        /// <summary>
        /// Cache the map area.
        /// </summary>
        /// <param name="area"></param>
        /// <param name="mapProvider"></param>
        /// <param name="mapMode"></param>
        /// <param name="minZoom"></param>
        /// <param name="maxZoom"></param>
		/// <param name="cancellationToken">Token to cancel the operation.</param>
        void SaveToCache(MapArea area, MapProvider mapProvider, MapMode mapMode, int minZoom, int maxZoom, CancellationToken cancellationToken);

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
		/// Synchronizes the <see cref="Marker"/> with the map UI layer
		/// Or if the Marker is null, remove the position marker from the map.
		/// </summary>
		/// <param name="marker">The Marker to sync with.</param>
		/// <param name="positionUpdated">When true, even if the position is same
		/// the drawn marker shape is updated</param>
		void SyncMarker(Marker marker, bool positionUpdated = false);

		/// <summary>
		/// Update the map type using the map source defined in
		/// the <see cref="IMapModel.MapProvider"/>.
		/// </summary>
		/// <param name="mapProvider">The map provider.</param>
        /// <param name="mapMode">The map mode.</param>
        void UpdateMapType(MapProvider mapProvider, MapMode mapMode);

		/// <summary>
		/// Updates the map marker position and rotation.
		/// </summary>
		/// <param name="markerNumber">The unqiue identifier for the marker.</param>
		/// <param name="location">The location to position the marker.</param>
		/// <param name="rotation">The rotation of the marker.</param>
		void UpdateMarkerPosition(string markerNumber, Geodetic location, double? rotation);
		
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
	}
}
