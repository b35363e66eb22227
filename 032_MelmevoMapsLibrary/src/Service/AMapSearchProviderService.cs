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
    /// A-Map search provider service.
    /// </summary>
    /// <seealso cref="ISearchProviderService" />
    public class AMapSearchProviderService : ISearchProviderService
    {
        /// <summary>
        /// The network service.
        /// </summary>
        private readonly INetworkService _networkService;

        /// <summary>
        /// Initializes a new instance of the <see cref="AMapSearchProviderService"/> class.
        /// </summary>
        /// <param name="networkService">The network service.</param>
        public AMapSearchProviderService(INetworkService networkService)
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
                string requestUrl = $"https://restapi.amap.com/v5/place/detail?id={id}&key={APIKeyHelper.AMapAPIKey}";
                // string.Format on an already built URL would throw if the id or key contained
                // braces.
                requestContent = await client.GetStringAsync(string.Format(requestUrl));
            }

            // Deserialize response
            SearchResult result = null;
            JObject queryResult = (JObject)JsonConvert.DeserializeObject(requestContent);
            // A status of "1" means success; on any other value the method returns null instead of
            // throwing.
            if (string.Equals(queryResult["status"].ToString(), "1"))
            {
                // Takes only the first POI; an empty list leaves the result null.
                JToken searchResult = queryResult["pois"].FirstOrDefault();
                if (searchResult != null)
                {
                    result = new SearchResult(id, searchResult["name"].ToString(), ParseLocation(searchResult["location"].ToString()));
                }
            }

            // Task.FromResult just wraps a value that is already computed, so awaiting it adds
            // nothing.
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
            List<SearchResult> results = new List<SearchResult>();

            // Create query string
            string requestContent = string.Empty;
            using (var client = _networkService.GetHttpClient())
            {
                // The query is URL encoded, and locationBias is not used here.
                string requestUrl = $"https://restapi.amap.com/v5/place/text?keywords={Uri.EscapeDataString(query)}&key={APIKeyHelper.AMapAPIKey}";
                requestContent = await client.GetStringAsync(string.Format(requestUrl));
            }

            JObject queryResult = (JObject)JsonConvert.DeserializeObject(requestContent);
            // With any status other than "1" the result is an empty list.
            if (string.Equals(queryResult["status"].ToString(), "1"))
            {
                foreach (JToken searchResult in queryResult["pois"])
                {
                    results.Add(new SearchResult(searchResult["id"].ToString(), searchResult["name"].ToString(), ParseLocation(searchResult["location"].ToString())));
                }
            }

            return await Task.FromResult(results);
        }

        /// <summary>
        /// Parses the specified location.
        /// </summary>
        /// <param name="location">The location e.g 116.4480,39.94456.</param>
        /// <returns>Melmevo.Geodetics.Geodetic.</returns>
        private Geodetic? ParseLocation(string location)
        {
            string[] latLong = location.Split(',');
            // The response gives "longitude,latitude"; the two parts are swapped because
            // Geodetic.Parse is fed "latitude,longitude", e.g. "116.4480,39.94456" becomes
            // "39.94456,116.4480".
            return Geodetic.Parse(latLong[1] + "," + latLong[0]);
        }
    }
}
