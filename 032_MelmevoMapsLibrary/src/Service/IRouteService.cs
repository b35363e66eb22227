using System.Collections.Generic;
using System.Threading.Tasks;
using Melmevo.MapsLibrary.Model;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// Service used to calculate the routes between the markers of a map model.
	/// </summary>
	public interface IRouteService
	{
		/// <summary>
		/// Gets the route that connects the neighbours of a marker that is being removed.
		/// </summary>
		/// <param name="mapModel">The map model holding the markers.</param>
		/// <param name="marker">The marker being removed.</param>
		/// <returns>The connecting route.</returns>
		Task<Route> GetConnectingRouteOnRemovingMarker(IMapModel mapModel, Marker marker);

		/// <summary>
		/// Gets all the routes between the markers of the map model.
		/// </summary>
		/// <param name="mapModel">The map model holding the markers.</param>
		/// <returns>The routes between the markers.</returns>
		Task<Route[]> GetAllRoutes(IMapModel mapModel);

		/// <summary>
		/// Gets the inbound route of a marker.
		/// </summary>
		/// <param name="mapModel">The map model holding the markers.</param>
		/// <param name="markerInfo">The information of the marker to route to.</param>
		/// <returns>The inbound route.</returns>
		Task<Route> GetInboundRoute(IMapModel mapModel, MarkerInfo markerInfo);

		/// <summary>
		/// Gets the routes for a collection of markers.
		/// </summary>
		/// <param name="mapModel">The map model holding the markers.</param>
		/// <param name="markers">The information of the markers to route.</param>
		/// <returns>The routes for the markers.</returns>
		Task<Route[]> GetRoutes(IMapModel mapModel, IEnumerable<MarkerInfo> markers);

		/// <summary>
		/// Gets the routes connected to a marker.
		/// </summary>
		/// <param name="mapModel">The map model holding the markers.</param>
		/// <param name="marker">The marker to get the routes for.</param>
		/// <returns>The routes connected to the marker.</returns>
		Task<Route[]> GetRoutesConnectedToMarker(IMapModel mapModel, Marker marker);
	}
}
