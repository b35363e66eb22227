using System.Collections.Generic;
using System.Threading.Tasks;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;

namespace Melmevo.MapsLibrary.Service
{
	/// <summary>
	/// Service to search the database at different providers for positions of interest.
	/// </summary>
	public interface ISearchProviderService
	{
        /// <summary>
        /// Gets the position of a place selected from the search results.
        /// </summary>
        /// <param name="id">The ID of the location.</param>
        /// <returns></returns>
        Task<SearchResult> GetSearchLocation(string id);

        /// <summary>
        /// Searches for locations based on a query string and returns them ordered by proximity to an intital location.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="locationBias">The location used to bias the results</param>
        /// <returns></returns>
        Task<IEnumerable<SearchResult>> GetSearchResults(string query, Geodetic locationBias);
	}
}
