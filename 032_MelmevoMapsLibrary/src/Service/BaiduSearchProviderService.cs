using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melmevo.MapsLibrary.Service
{
    /// <summary>
    /// Baidu search provider service.
    /// </summary>
    /// <seealso cref="ISearchProviderService" />
    public class BaiduSearchProviderService : ISearchProviderService
    {
        /// <summary>
        /// The network service.
        /// </summary>
        private readonly INetworkService _networkService;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaiduSearchProviderService"/> class.
        /// </summary>
        /// <param name="networkService">The network service.</param>
        public BaiduSearchProviderService(INetworkService networkService)
        {
            _networkService = networkService;
        }

        /// <summary>
        /// Gets <see cref="SearchResult"/> details that corespond to unique identifier specified.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns><see cref="SearchResult"/>.</returns>
        /// <exception cref="System.ArgumentException">Argument cannot be null or empty!;id</exception>
        public async Task<SearchResult> GetSearchLocation(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("Argument cannot be null or empty!", nameof(id));
            }

            // Create query string
            string requestContent = string.Empty;
            using (var client = _networkService.GetHttpClient())
            {
                string requestUrl = $"https://api.map.baidu.com/place/v2/detail?uid={id}&output=json&ak={APIKeyHelper.BaiduAPIKey}";
                requestContent = await client.GetStringAsync(string.Format(requestUrl));
            }

            // Deserialize response
            SearchResult result = null;
            dynamic queryResult = JsonConvert.DeserializeObject(requestContent);
            // Here success is "0", unlike the "1" used in the A-Map code.
            if (string.Equals(queryResult["status"].ToString(), "0"))
            {
                JToken searchResult = queryResult["result"];
                // Lat and lng are joined in that order to match what Geodetic.Parse expects.
                result = new SearchResult(id, searchResult["name"].ToString(), Geodetic.Parse(string.Join(",", searchResult["location"]["lat"], searchResult["location"]["lng"])));
            }

            return await Task.FromResult(result);
        }

        /// <summary>
        /// Gets a collection of <see cref="SearchResult"/> that match the query specified.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>A collection of <see cref="SearchResult"/>.</returns>
        /// <exception cref="ArgumentException">Argument cannot be null or empty!;query</exception>
        public async Task<IEnumerable<SearchResult>> GetSearchResults(string query, Geodetic locationBias)
        {
            if (string.IsNullOrWhiteSpace(query))
            {
                throw new ArgumentException("Argument cannot be null or empty!", nameof(query));
            }

            // Initialize collection
            IEnumerable<SearchResult> results = new List<SearchResult>();

            // Create query string
            string requestContent = string.Empty;
            using (var client = _networkService.GetHttpClient())
            {
                // The radius is fixed at 10000 and the bias is converted from radians to degrees;
                // the query is URL-encoded.
                string requestUrl = FormattableString.Invariant($"https://api.map.baidu.com/place/v2/search?query={Uri.EscapeDataString(query)}&location={locationBias.Latitude.RadiansToDegrees()},{locationBias.Longitude.RadiansToDegrees()}&radius={10000}&output=json&ak={APIKeyHelper.BaiduAPIKey}");
                requestContent = await client.GetStringAsync(string.Format(requestUrl));
            }

            dynamic queryResult = JsonConvert.DeserializeObject(requestContent);
            if (string.Equals(queryResult["status"].ToString(), "0"))
            {
                JToken searchResult = queryResult["results"];
                // Select is lazy, so the SearchResults are built, and any parsing errors thrown,
                // only when the caller enumerates them.
                results = searchResult.Select(result => new SearchResult(result["uid"].ToString(), result["name"].ToString(), Geodetic.Parse(string.Join(",", result["location"]["lat"], result["location"]["lng"]))));
            }

            return await Task.FromResult(results);
        }
    }
}
