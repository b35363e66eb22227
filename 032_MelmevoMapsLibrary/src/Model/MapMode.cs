namespace Melmevo.MapsLibrary.Model
{
    /// <summary>
    /// Enumerations used to determine what sort of map tiles to display
    /// with certain <see cref="MapProvider"/>.
    /// </summary>
    public enum MapMode
	{
		/// <summary>
		/// Show road map.
		/// </summary>
		Map = 17,

		/// <summary>
		/// Show satellite images of the area.
		/// </summary>
		Satellite = 18,

		/// <summary>
		/// Show road the map augmented on the satellite images.
		/// </summary>
		Hybrid = 19
	}
}
