namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// The elevation providers available to retrieve the elevation of a position.
	/// </summary>
	public enum ElevationProvider
	{
		/// <summary>
		/// No elevation.
		/// </summary>
		None = 0,

		/// <summary>
		/// Uses the Google elevation API.
		/// </summary>
		Google = 1
	}
}
