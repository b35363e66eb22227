using System;
using System.Collections.Generic;
using Melmevo.Geodetics;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Model
{
	/// <inheritdoc />
	/// <summary>
	/// Route information to connect different markers on the map
	/// together.
	/// </summary>
	public class Route : BasePropertyChanged
	{
		private Marker _fromMarker;
		private Marker _toMarker;
		private RoutingMode _routingMode;
		private double _totalDistance;
		private TimeSpan _travelTime;

		/// <summary>
		/// Route constructor which takes a from and to marker in order to 
		/// create the route.
		/// </summary>
		/// <param name="fromMarker">The starting marker for the route.</param>
		/// <param name="toMarker">The end marker for the route.</param>
		/// <param name="routingMode">The <see cref="RoutingMode" /> for the route.</param>
		public Route(Marker fromMarker, Marker toMarker, RoutingMode routingMode)
		{
			FromMarker = fromMarker;
			ToMarker = toMarker;
			// Starts as a straight two-point line using the marker locations at construction time.
			// It does not follow later marker moves.
			Positions = new List<Geodetic> { fromMarker.Location, toMarker.Location };
			RoutingMode = routingMode;
		}

		/// <summary>
		/// Route constructor which takes a from and to marker in order to 
		/// create the route.
		/// </summary>
		/// <param name="fromMarker">The starting marker for the route.</param>
		/// <param name="toMarker">The end marker for the route.</param>
		/// <param name="positions">List of geodetic points to draw the route</param>
		public Route(Marker fromMarker, Marker toMarker, IList<Geodetic> positions)
		{
			FromMarker = fromMarker;
			ToMarker = toMarker;
			// The list is stored by reference, so the caller's later changes to it show up in this
			// route.
			Positions = positions;
			// Explicit positions always mean a custom route.
			RoutingMode = RoutingMode.Custom;
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="Marker" /> to use as the
		/// starting point for this route.
		/// </summary>
		public Marker FromMarker
		{
			get => _fromMarker;
			set
			{
				_fromMarker = value;
				OnPropertyChanged(nameof(FromMarker));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="Marker" /> to use as the
		/// end point for this route.
		/// </summary>
		public Marker ToMarker
		{
			get => _toMarker;
			set
			{
				_toMarker = value;
				OnPropertyChanged(nameof(ToMarker));
			}
		}

		/// <summary>
		/// Gets the list of positions to draw to connect the markers.
		/// </summary>
		public IList<Geodetic> Positions { get; }

		/// <summary>
		/// Gets the <see cref="Model.Directions"/> for this route.
		/// </summary>
		public Directions Directions { get; internal set; }

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the <see cref="RoutingMode" /> to use when drawing the
		/// lines.
		/// </summary>
		public RoutingMode RoutingMode
		{
			get => _routingMode;
			set
			{
				_routingMode = value;
				OnPropertyChanged(nameof(RoutingMode));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the calculated distance of this <see cref="Route"/>.
		/// </summary>
		public double TotalDistance
		{
			get => _totalDistance;
			set
			{
				_totalDistance = value;
				OnPropertyChanged(nameof(TotalDistance));
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Gets or sets the calculated travel time for this <see cref="Route"/>.
		/// </summary>
		public TimeSpan TravelTime
		{
			get => _travelTime;
			set
			{
				_travelTime = value;
				OnPropertyChanged(nameof(TravelTime));
			}
		}
	}
}
