using System.Collections.Generic;
using System.Threading.Tasks;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// Service used to find locations via a search provider such as OpenStreet.
	/// </summary>
	public interface ISearchService
	{
		/// <summary>
		/// Gets the position of a place selected from the search results.
		/// </summary>
		/// <param name="searchProvider">The place of interest to search for.</param>
		/// <param name="id">The ID of the location.</param>
		/// <returns></returns>
		Task<SearchResult> GetSearchLocation(SearchProvider searchProvider, string id);

		/// <summary>
		/// Searches for locations based on a query string and returns them ordered by proximity to an intital location.
		/// </summary>
		/// <param name="searchProvider">The place of interest to search for.</param>
		/// <param name="query">The query.</param>
		/// <param name="locationBias">The location used to bias the results</param>
		/// <returns></returns>
		Task<IEnumerable<SearchResult>> GetSearchResults(SearchProvider searchProvider, string query, Geodetic locationBias);
	}
}
