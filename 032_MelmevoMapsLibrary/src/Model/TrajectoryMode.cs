namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// Trajectory mode used on the map.
	/// </summary>
	public enum TrajectoryMode
	{
		/// <summary>
		/// Single location, current position.
		/// </summary>
		SingleLocation,

		/// <summary>
		/// Positioning and routing selected information.
		/// </summary>
		Routing
	}
}
