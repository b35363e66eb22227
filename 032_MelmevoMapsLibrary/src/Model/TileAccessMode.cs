namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// Enumerations used to determine if the tiles should come from the cache or the server
	/// </summary>
	public enum TileAccessMode
	{
		/// <summary>
		/// Only get the tiles from the server
		/// </summary>
		ServerOnly,

		/// <summary>
		/// First check if the tile has been previously cached, is not go to the server
		/// </summary>
		ServerAndCache,

		/// <summary>
		/// Only get the tiles from the cache
		/// </summary>
		CacheOnly
	}
}
