/*
 * Looks up places through the Bing Maps REST service, using an HttpClient obtained from the
 * injected network service. GetSearchResults calls Autosuggest with the caller's location and
 * returns display strings without coordinates. Each string serves as both id and name.
 * GetSearchLocation later geocodes such a string through the Locations endpoint, asking for one
 * result. Both methods reject blank input with ArgumentException. When statusCode is not "200",
 * GetSearchLocation returns null and GetSearchResults returns an empty list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Melmevo.MapsLibrary.Service
{
    public class BingSearchProviderService : ISearchProviderService
    {
        private readonly INetworkService _networkService;

        public BingSearchProviderService(INetworkService networkService)
        {
            _networkService = networkService;
        }

        public async Task<SearchResult> GetSearchLocation(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("Argument cannot be null or empty!", nameof(id));

            string results = String.Empty;
            // The client is disposed as soon as the request completes, so each call creates and
            // releases its own client.
            using (var client = _networkService.GetHttpClient())
            {
                string request = "http://dev.virtualearth.net/REST/v1/Locations?query={0}&maxResults=1&key={1}";
                // The id is URI-escaped because it is free text, often an address string produced
                // by GetSearchResults.
                results = await client.GetStringAsync($"{string.Format(request, Uri.EscapeDataString(id), APIKeyHelper.BingAPIKey)}");
            }

            SearchResult searchResult = null;

            JObject result = (JObject)JsonConvert.DeserializeObject(results);

            // process result
            if (String.Equals(result["statusCode"].ToString(), "200"))
            {
                // jobject.resourceSets.first.resources.first.point.coordinates
                var coordinates = string.Join(",", result["resourceSets"].FirstOrDefault()?["resources"].FirstOrDefault()?["point"]["coordinates"].Values());
                // The first resource's point coordinates are joined with commas, so values [47.6,
                // -122.3] become "47.6,-122.3". Geodetic.Parse then reads that text. The query
                // text is used as both the result's id and its name.
                searchResult = new SearchResult(id, id, Geodetic.Parse(coordinates));
            }

            // Awaiting Task.FromResult just returns searchResult; no further work is done.
            return await Task.FromResult(searchResult);
        }

        public async Task<System.Collections.Generic.IEnumerable<SearchResult>> GetSearchResults(string query,
            Geodetic locationBias)
        {
            if (string.IsNullOrWhiteSpace(query))
                throw new ArgumentException($"Argument cannot be null or empty!", nameof(query));

            var results = new System.Collections.Generic.List<SearchResult>();
            var jsonResult = String.Empty;
            using (var client = _networkService.GetHttpClient())
            {
                string request =
                    "http://dev.virtualearth.net/REST/v1/Autosuggest?query={0}&userLocation={1},{2},{3}&key={4}";
                // Invariant culture keeps '.' as the decimal point in the query string. The bias
                // location's latitude and longitude are converted from radians to degrees, and
                // 10000 fills the third userLocation slot.
                jsonResult = await client.GetStringAsync($"{string.Format(CultureInfo.InvariantCulture, request, Uri.EscapeDataString(query), locationBias.Latitude.RadiansToDegrees(), locationBias.Longitude.RadiansToDegrees(), 10000, APIKeyHelper.BingAPIKey)}");
            }

            JObject result = (JObject)JsonConvert.DeserializeObject(jsonResult);

            // process result
            if (String.Equals(result["statusCode"].ToString(), "200"))
            {
                // Iterate through each possible location add result and add to results collection       
                var resources = result["resourceSets"].FirstOrDefault()?["resources"].FirstOrDefault()?["value"];

                foreach (JToken jToken in resources)
                {
                    // A suggestion without a name gives an empty string, so only the address is
                    // used.
                    var name = jToken.Value<string>("name") ?? string.Empty;
                    var formattedAddress = jToken["address"]["formattedAddress"].Value<string>();
                    // A name is put in front of the address; for example, name "Cafe" and address
                    // "1 Main St" give "Cafe, 1 Main St".
                    if (!String.IsNullOrEmpty(name))
                        formattedAddress = name + ", " + formattedAddress;

                    // No coordinates are attached. The text is both id and name, so
                    // GetSearchLocation can geocode it later.
                    results.Add(new SearchResult(formattedAddress, formattedAddress));
                }
            }

            return await Task.FromResult(results);
        }
    }
}
