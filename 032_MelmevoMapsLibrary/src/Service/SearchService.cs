/*
 * Routes place searches to one of six provider services, each keyed by a SearchProvider value and
 * all sharing one network service. GetSearchResults first tries to read the query as coordinates
 * and, if that works, returns a single result without any network call. Otherwise it forwards the
 * query to the chosen provider. Both methods catch every exception, log it, and then return null
 * or an empty list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Service
{
    public class SearchService: ISearchService
    {
        /// <summary>
        /// This fixed id marks results built from typed coordinates rather than from a provider
        /// lookup.
        /// </summary>
        public const string ExactLocationPlaceID = "8256980C-C115-43D8-9686-D9E1B40F5672";

        private readonly INetworkService _networkService;

        private readonly Dictionary<SearchProvider, ISearchProviderService> _searchProviderServices;

        public SearchService(INetworkService networkService)
        {
            _networkService = networkService;

            // A SearchProvider missing from this map makes the indexer throw KeyNotFoundException.
            // The callers below catch and log that exception.
            _searchProviderServices = new Dictionary<SearchProvider, ISearchProviderService>
            {
                {SearchProvider.Google, new GoogleSearchProviderService(networkService)},
                {SearchProvider.Bing, new BingSearchProviderService(networkService)},
                {SearchProvider.OpenStreet, new OpenStreetSearchProviderService(networkService) },
                {SearchProvider.AMap, new AMapSearchProviderService(networkService) },
                {SearchProvider.Baidu, new BaiduSearchProviderService(networkService) },
                {SearchProvider.Azure, new AzureSearchProviderService(networkService) }
            };
        }

        public async Task<SearchResult> GetSearchLocation(SearchProvider searchProvider, string id)
        {           
            SearchResult result = null;
            try
            {
                result = await _searchProviderServices[searchProvider].GetSearchLocation(id);
            }
            catch (Exception exc)
            {
                // After logging, the method returns null, so callers cannot tell a failure apart
                // from "not found".
                RLLogger.GetLogger().LogException(exc, true);
            }     

            return await Task.FromResult(result);
        }

        public async Task<IEnumerable<SearchResult>> GetSearchResults(SearchProvider searchProvider, string query,
            Geodetic locationBias)
        {
            var results = new List<SearchResult>();
            try
            {
                // A null or empty query gives an empty list without contacting any provider. A
                // whitespace-only query reaches the provider, which throws ArgumentException; that
                // is caught below, and an empty list is returned.
                if (!string.IsNullOrEmpty(query))
                {
                    // First try to parse the input as coordinates, to see if user wants
                    // to go to the location by entering coords directly.
                    Geodetic? coords = Geodetic.Parse(query);
                    // When the query parses as coordinates, the method returns at once, so no
                    // provider is asked.
                    if (coords != null)
                    {
                        Geodetic coordsResult = coords.Value;

                        // The display text is the localized coordinates prefix, a space, and the
                        // coordinates formatted by ToCoordinateString(5).
                        var result = new SearchResult(ExactLocationPlaceID,
                            Properties.Resources.CoordinatesPrefix + " " + coordsResult.ToCoordinateString(5),
                            coordsResult);

                        results.Add(result);
                        return results;
                    }

                    var searchResults = await _searchProviderServices[searchProvider].GetSearchResults(query, locationBias);
                    // Count() enumerates the provider's sequence, and AddRange enumerates it
                    // again. For the Google provider's lazy projection, this is where the JSON is
                    // read, so its errors are also caught here.
                    if (searchResults != null && searchResults.Count() > 0)
                    {
                        results.AddRange(searchResults);
                    }
                }
            }
            catch (Exception exc)
            {
                RLLogger.GetLogger().LogException(exc, true);
            }
            
            return await Task.FromResult(results);
        }
    }
}
