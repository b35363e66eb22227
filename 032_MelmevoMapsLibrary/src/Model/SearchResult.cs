using Melmevo.Geodetics;

namespace Melmevo.MapsLibrary.Model
{
	/// <summary>
	/// Contains the information returned from the search.
	/// </summary>
	public class SearchResult
	{
		/// <summary>
		/// The id for the search result
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// The description for the search result item.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The location of the search results
		/// </summary>
		public Geodetic? Location { get; set; }

		/// <summary>
		/// Class constructor.
		/// </summary>
		/// <param name="id">The ID for the search result.</param>
		/// <param name="name">The name of the search result.</param>
		/// <param name="location">The location of the search results.</param>
		internal SearchResult(string id, string name, Geodetic? location = null)
		{
			Id = id;
			Name = name;
			// The location may be null at first; it can be filled in later through the internal
			// setter.
			Location = location;
		}
	}
}
