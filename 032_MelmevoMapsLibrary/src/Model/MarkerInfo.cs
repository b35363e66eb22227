using System.Linq;
using Melmevo.Geodetics;

namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// Marker information used to put markers on the map.
	/// </summary>
	public sealed class MarkerInfo
	{
		/// <summary>
		/// The position of the marker.
		/// </summary>
		public Geodetic Position { get; }

		/// <summary>
		/// The routing mode used to route to this marker from its inbound marker.
		/// </summary>
		public RoutingMode InboundRoutingMode { get; }

		/// <summary>
		/// A grouped list of positions used to draw a custom route for this marker.
		/// </summary>
		public Geodetic[] CustomRoute { get; }

		/// <summary>
		/// The <see cref="Marker.MarkerID"/> for the <see cref="Marker"/>.
		/// </summary>
		public int? MarkerId => Marker?.MarkerID;

		/// <summary>
		/// Set internally once the marker is created; MarkerId stays null until then.
		/// </summary>
		internal Marker Marker { get; set; }

		/// <summary>
		/// Constructor used to set marker and route information.
		/// </summary>
		/// <param name="position">The position of the marker.</param>
		/// <param name="inboundRoutingMode">The routing mode used to route to this marker from its inbound marker.</param>
		/// <param name="routePositions">A collection of positions to draw an outbound route from this marker.</param>
		public MarkerInfo(Geodetic position, RoutingMode inboundRoutingMode, Geodetic[] routePositions)
		{
			Position = position;
			InboundRoutingMode = inboundRoutingMode;
			// Null in the non-custom constructors, so readers must handle a missing custom route.
			CustomRoute = routePositions;
		}

		/// <summary>
		/// Constructor used to set marker position and inbound <see cref="RoutingMode"/>.
		/// </summary>
		/// <param name="position">The position of the marker.</param>
		/// <param name="inboundRoutingMode">The routing mode used to route to this marker from its inbound marker.</param>
		public MarkerInfo(Geodetic position, RoutingMode inboundRoutingMode) : this(position, inboundRoutingMode, null) { }

		/// <summary>
		/// Constructor used to set the marker position and custom inbound route.
		/// </summary>
		/// <param name="position">The position of the marker.</param>
		/// <param name="customRoute">The positions that make up the custom route.</param>
		public MarkerInfo(Geodetic position, Geodetic[] customRoute) : this(position, RoutingMode.Custom, customRoute) { }
	}
}
