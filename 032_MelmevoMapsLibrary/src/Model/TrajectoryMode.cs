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
		Routing,

		/// <summary>
		/// Markers only, each with the marker ID 0.
		/// </summary>
		Marker,

		/// <summary>
		/// A defined lap: a single marker.
		/// </summary>
		DefinedLap,

		/// <summary>
		/// Real time trail drawn as steps.
		/// </summary>
		Stepped
	}
}
