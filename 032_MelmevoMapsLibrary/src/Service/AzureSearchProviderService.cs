using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace Melmevo.MapsLibrary.Service
{
    /// <summary>
    /// Azure search provider service.
    /// </summary>
    /// <seealso cref="ISearchProviderService" />
    public class AzureSearchProviderService : ISearchProviderService
    {
        /// <summary>
        /// The network service.
        /// </summary>
        private readonly INetworkService _networkService;

        /// <summary>
        /// Initializes a new instance of the <see cref="AzureSearchProviderService"/> class.
        /// </summary>
        /// <param name="networkService">The network service.</param>
        public AzureSearchProviderService(INetworkService networkService)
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
                // Here the id is address text, URL-encoded, and limited to one match rather than
                // looked up as a place id.
                string requestUrl = $"https://atlas.microsoft.com/search/address/json?api-version=1.0&subscription-key={APIKeyHelper.AzureAPIKey}&query={HttpUtility.UrlEncode(id)}&limit=1";
                requestContent = await client.GetStringAsync(string.Format(requestUrl));
            }

            // Deserialize response
            JToken result = ((JObject)JsonConvert.DeserializeObject(requestContent))["results"]?.FirstOrDefault();
            // The position object's values are joined in JSON order (lat, then lon); with no
            // results, no location is returned.
            if (result == null)
            {
                return null;
            }
            return await Task.FromResult(new SearchResult(id, id, Geodetic.Parse(string.Join(",", result["position"].Values()))));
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
                // Only this call turns the bias coordinates into degrees with ToDegrees; the query
                // is URL-encoded and at most 10 results come back.
                string requestUrl = FormattableString.Invariant($"https://atlas.microsoft.com/search/fuzzy/json?api-version=1.0&subscription-key={APIKeyHelper.AzureAPIKey}&query={HttpUtility.UrlEncode(query)}&lat={locationBias.Latitude.ToDegrees()}&lon={locationBias.Longitude.ToDegrees()}&limit=10");
                requestContent = await client.GetStringAsync(string.Format(requestUrl));
            }

            // Deserialize response
            dynamic queryResult = JsonConvert.DeserializeObject(requestContent);
            foreach (dynamic searchResult in queryResult["results"])
            {
                string name = searchResult["poi"]?["name"]?.ToString();
                // Prefixes the POI name when there is one, e.g. "Cafe, 1 Main St"; otherwise only
                // the freeform address.
                string address = (!string.IsNullOrEmpty(name) ? name + ", " : string.Empty) + searchResult["address"]["freeformAddress"]?.ToString();
                // The address is used as both id and name, so GetSearchLocation can later geocode
                // it; no location is set here.
                results.Add(new SearchResult(address, address));
            }
            return await Task.FromResult(results);
        }
    }
}
