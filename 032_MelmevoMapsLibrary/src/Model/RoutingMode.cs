namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// Determines how the waypoints are connected on the map.
	/// </summary>
	public enum RoutingMode
	{
		/// <summary>
		/// The waypoints are joined with a direct straight line.
		/// </summary>
		StraightLine,

		/// <summary>
		/// The waypoints are joined with a line that follows a road network.
		/// </summary>
		Road,

		/// <summary>
		/// The waypoints are joined with a line that follows a railway network.
		/// </summary>
		Rail,

		/// <summary>
		/// The waypoints are joined with a line that follows a pedestrian network.
		/// </summary>
		Walking,

		/// <summary>
		/// Waypoints are connected with a custom line.
		/// </summary>
		Custom,

		/// <summary>
		/// No routing: the first point of an imported route.
		/// </summary>
		None,

		/// <summary>
		/// A straight line whose speed follows from the distance and a travel time.
		/// </summary>
		TravelTime,
		// Routing for bicycles and motorcycles, which the SatGen program offers beside walking.
		Cycling,
		MotorCycle
	}
}
