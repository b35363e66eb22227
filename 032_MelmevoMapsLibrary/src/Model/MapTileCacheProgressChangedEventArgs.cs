using System;

namespace Melmevo.MapsLibrary.Model
{
	/// <inheritdoc />
	/// <summary>
	/// The arguments carried with a TileCacheProgressChanged event on the MapUIService.
	/// </summary>
	public class MapTileCacheProgressChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The current zoom level on the map.
		/// </summary>
		public readonly int Zoom;

		/// <summary>
		/// The <see cref="MapProvider"/> that provides the images for the map tiles.
		/// </summary>
		public readonly MapProvider MapProvider;

		/// <summary>
		/// The <see cref="MapMode"/> to determine what sort of map tiles to display
		/// particular to the <see cref="MapProvider"/>.
		/// </summary>
		public readonly MapMode MapMode;

		/// <summary>
		/// The index of the image tile currently being cached
		/// </summary>
		public readonly int CurrentTileIndex;

		/// <summary>
		/// The total number of image tiles to cache.
		/// </summary>
		public readonly int TotalTileCount;

		/// <summary>
		/// The caching completion percentage
		/// </summary>
		public readonly double ProgressPercentage;

		/// <summary>
		/// A flag indicating if the caching is completed or not.
		/// </summary>
		public readonly bool Completed;

		/// <summary>
		/// A flag indicating if the caching was cancelled by the user.
		/// </summary>
		public readonly bool Cancelled;


		/// <summary>
		/// Constructor used to provide details while the tile map cache is being generated.
		/// </summary>
		/// <param name="zoom">The zoom level currently being cached.</param>
		/// <param name="mapProvider">The map provider for the tile images.</param>
		/// <param name="mapMode">The map mode for the tile images.</param>
		/// <param name="currentTileIndex">The current tile being cached.</param>
		/// <param name="totalTileCount">The total number of tiles to cache.</param>
		/// <param name="progressPercentage">The progress of the caching up to the current tile.</param>
		public MapTileCacheProgressChangedEventArgs(int zoom, MapProvider mapProvider, MapMode mapMode, int currentTileIndex, int totalTileCount, double progressPercentage)
		{
			Zoom = zoom;
			MapProvider = mapProvider;
			MapMode = mapMode;
			CurrentTileIndex = currentTileIndex;
			TotalTileCount = totalTileCount;
			ProgressPercentage = progressPercentage;
		}

		/// <summary>
		/// Constructor used to signal when the tile map cache has been finished or cancelled.
		/// </summary>
		/// <param name="zoom">The zoom level currently being cached.</param>
		/// <param name="mapProvider">The map provider for the tile images.</param>
		/// <param name="mapMode">The map mode for the tile images.</param>
		/// <param name="cancelled">Is the caching request cancelled.</param>
		public MapTileCacheProgressChangedEventArgs(int zoom, MapProvider mapProvider, MapMode mapMode, bool cancelled)
		{
			Zoom = zoom;
			MapProvider = mapProvider;
			MapMode = mapMode;
			// Completed and Cancelled are always opposites in this form. The progress fields stay
			// at their defaults of 0.
			Completed = !cancelled;
			Cancelled = cancelled;
		}
	}
}
