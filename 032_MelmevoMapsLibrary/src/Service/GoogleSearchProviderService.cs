/*
 * Looks up places through the Google Places web service, using an HttpClient from the injected
 * network service. GetSearchResults calls Place Autocomplete, biased to the caller's location
 * within a 2000 radius, and returns place ids with descriptions but no coordinates.
 * GetSearchLocation takes such a place id and calls Place Details, asking only for the name and
 * geometry, to get the place's name and coordinates. Both methods reject blank input with
 * ArgumentException. Which results they return depends on substring tests of the response status.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using System.Threading.Tasks;

namespace Melmevo.MapsLibrary.Service
{
    public class GoogleSearchProviderService : ISearchProviderService
    {
        private readonly INetworkService _networkService;

        public GoogleSearchProviderService(INetworkService networkService)
        {
            _networkService = networkService;
        }

        public async Task<SearchResult> GetSearchLocation(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException($"Argument cannot be null or empty!", nameof(id));

            string results = String.Empty;
            using (var client = _networkService.GetHttpClient())
            {
                // Specify the fields that we're interested in.
                string request = "https://maps.googleapis.com/maps/api/place/details/json?place_id={0}&language=en&fields=name,geometry&key={1}";
                // Unlike the query in GetSearchResults, the place id is inserted into the URL
                // without escaping.
                results = await client.GetStringAsync($"{string.Format(request, id, APIKeyHelper.GoogleAPIKey)}");
            }

            SearchResult searchResult = null;

            JObject result = (JObject)JsonConvert.DeserializeObject(results);
            // The status text decides whether the response is read as a result.
            var status = result["status"].ToString();

            // process result
            if (!status.Contains("ZERO") && !status.Contains("INVALID_REQUEST"))
            {
                // get name and location
                var location_json = result["result"]["geometry"]["location"];
                // Only statuses containing "ZERO" or "INVALID_REQUEST" leave the result null; any
                // other status goes on to read result.geometry.location. Latitude and longitude
                // arrive in degrees and are converted by Geodetic.FromDegrees.
                searchResult = new SearchResult(id, result["result"]["name"].ToString(),
                    Geodetic.FromDegrees(Convert.ToDouble(location_json["lat"]), Convert.ToDouble(location_json["lng"])));
            }

            return await Task.FromResult(searchResult);
        }

        public async Task<System.Collections.Generic.IEnumerable<SearchResult>> GetSearchResults(string query,
            Geodetic locationBias)
        {
            if (string.IsNullOrWhiteSpace(query))
                throw new ArgumentException($"Argument cannot be null or empty!", nameof(query));

            // The empty list is returned when the status contains "ZERO".
            System.Collections.Generic.IEnumerable<SearchResult> results =
                new System.Collections.Generic.List<SearchResult>();
            string request = string.Empty;
            string jsonResults = string.Empty;
            using (var client = _networkService.GetHttpClient())
            {
                request = "https://maps.googleapis.com/maps/api/place/autocomplete/json?input={0}&language=en&location={1}%2C{2}&radius=2000&key={3}";
                // Invariant culture keeps '.' as the decimal separator. The bias coordinates are
                // converted from radians to degrees before formatting.
                jsonResults = await client.GetStringAsync($"{string.Format(CultureInfo.InvariantCulture, request, Uri.EscapeDataString(query), locationBias.Latitude.RadiansToDegrees(), locationBias.Longitude.RadiansToDegrees(), APIKeyHelper.GoogleAPIKey)}");
            }

            JObject result = (JObject)JsonConvert.DeserializeObject(jsonResults);
            var status = result["status"].ToString();

            // process result
            if (!status.Contains("ZERO"))
            {
                // Iterate through each possible location add result and add to results collection
                var predictions = result["predictions"];

                // Select is lazy, so the predictions are read only when the caller enumerates the
                // returned sequence, after this method has returned. Errors from missing fields
                // surface at that point.
                results = predictions.Select(prediction => new SearchResult(
                    prediction["place_id"].ToString(), prediction["description"].ToString()));
            }

            return await Task.FromResult(results);

        }
    }
}
