namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// Used to determine if the map should zoom in/out on the 
	/// position of the mouse or the centre of the current map view.
	/// </summary>
	public enum MapZoomType
	{
		/// <summary>
		/// Zoom and centre on mouse position and set it as the center of the map.
		/// </summary>
		MousePositionAndCentre,

		/// <summary>
		/// Zoom but keep the current map centre.
		/// </summary>
		MousePositionWithoutCentre,

		/// <summary>
		/// Zoom in and out of the centre of the current map position.
		/// </summary>
		ViewCentre
	}
}
