/*
 * Looks up places through the OpenStreetMap Nominatim service, using an HttpClient from the
 * injected network service. GetSearchResults asks for XML search results and returns each place
 * with its id, display name and coordinates. GetSearchLocation fetches the JSON details for one
 * place id and builds a result from its name and geometry. Both methods add user-agent and Referer
 * headers to the client before sending the request. Both reject blank input with
 * ArgumentException.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using System.Threading.Tasks;

namespace Melmevo.MapsLibrary.Service
{
    
    public class OpenStreetSearchProviderService : ISearchProviderService
    {
        private readonly INetworkService _networkService;

        public OpenStreetSearchProviderService(INetworkService networkService)
        {
            _networkService = networkService;
        }

        public async Task<SearchResult> GetSearchLocation(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException($"Argument cannot be null or empty!", nameof(id));

            var httpClient = _networkService.GetHttpClient();
            // The headers go onto the client's DefaultRequestHeaders, so they apply to every
            // request that client sends.
            httpClient.DefaultRequestHeaders.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            httpClient.DefaultRequestHeaders.Add("Referer", "http://www.microsoft.com");

            // The place id is placed into the URL without escaping.
            string request = $"https://nominatim.openstreetmap.org/details?place_id={id}&format=json";
            var jsonResult = await httpClient.GetStringAsync(request);

            // parsing from the raw jsonResult allows the SearchResult to contain the original strings returned from
            // the OSM API, preserving the format for subsequent API queries.
            JObject result = (JObject)JsonConvert.DeserializeObject(jsonResult);
            // The geometry coordinates are in [longitude, latitude] order, so index 1 is read as
            // latitude and index 0 as longitude. For example, [13.4, 52.5] gives latitude 52.5 and
            // longitude 13.4.
            var locationJson = result["geometry"]["coordinates"];
            SearchResult searchResult = new SearchResult(id, result["names"]["name"].ToString(),
                Geodetic.FromDegrees(Convert.ToDouble(locationJson[1]), Convert.ToDouble(locationJson[0])));

            return await Task.FromResult(searchResult);
        }

        public async Task<System.Collections.Generic.IEnumerable<SearchResult>> GetSearchResults(string query,
            Geodetic locationBias)
        {
            if (string.IsNullOrWhiteSpace(query))
                throw new ArgumentException($"Argument cannot be null or empty!", nameof(query));

            var httpClient = _networkService.GetHttpClient();
            httpClient.DefaultRequestHeaders.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            httpClient.DefaultRequestHeaders.Add("Referer", "http://www.microsoft.com");

            var request = $"https://nominatim.openstreetmap.org/search?q={Uri.EscapeDataString(query)}&format=xml&addressdetails=1&namedetails=0&accept-language=en";
            // Despite its name, jsonResults holds an XML body, because the request asks for
            // format=xml.
            var jsonResults = await httpClient.GetStringAsync(request);

            // Process as xml results - easier to parse.
            XDocument xDoc = XDocument.Parse(jsonResults);
            // Places are matched by local name at any depth, so any XML namespace on the elements
            // is ignored.
            var places = xDoc.Descendants().Where(x => x.Name.LocalName == "place").ToList();

            var results = new System.Collections.Generic.List<SearchResult>();
            // Convert each result into a single address string.
            places.ForEach(place =>
            {
                // A missing lat or lon attribute gives null through the null-conditional operator.
                var lat = place.Attribute("lat")?.Value.ToDouble();
                var lon = place.Attribute("lon")?.Value.ToDouble();

                // A place is added only when both coordinates are present. Its place_id or
                // display_name can still be null if that attribute is missing.
                if (lat != null && lon != null)
                    results.Add(new SearchResult(place.Attribute("place_id")?.Value, place.Attribute("display_name")?.Value,
                        Geodetic.FromDegrees(lat.Value, lon.Value)));
            });

            // Unlike the Bing and Google providers, these results already carry coordinates.
            return results;
        }
    }
}
