namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// Enumerations used to determines what the displayed
	/// on the map waypoints will look like
	/// </summary>
	public enum MapWaypointType
	{
		/// <summary>
		/// Draw marker images for the waypoints
		/// </summary>
		Marker,

		/// <summary>
		/// Draw arrow icons for the waypoints
		/// </summary>
		Arrow
	}
}
