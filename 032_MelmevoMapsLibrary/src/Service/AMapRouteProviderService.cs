/*
 * Fetches a route between two points from the AMap web API and turns its first path into
 * Directions. GetDirectionsAsync formats both points longitude first and picks the travel mode.
 * For rail it first resolves a city code for each endpoint through GetCityCode, then sends the
 * route request. Each step of the first path becomes a DirectionStep whose points come from
 * DecodePath. Network failures and a non-success status return null silently, while parse failures
 * are logged and also return null.
 */
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Globalization;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Service
{
    public class AMapRouteProviderService : IRouteProviderService
    {
        /// <summary>
        /// Set on each client this class creates, so the route request and each city-code lookup
        /// can each wait up to 5 seconds.
        /// </summary>
        private const int HttpTimeoutInSeconds = 5;
        private readonly INetworkService _networkService;

        public AMapRouteProviderService(INetworkService networkService)
        {
            _networkService = networkService;
        }

        public async Task<Directions> GetDirectionsAsync(Geodetic origin, Geodetic destination, RoutingMode routingMode)
        {
            Directions result = default;

            // AMap takes longitude first: latitude 39.9, longitude 116.4 becomes "116.4,39.9". The
            // invariant culture keeps a dot decimal separator, so the comma between the two values
            // stays unambiguous.
            string originAddress = $"{origin.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture)},{origin.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture)}";
            string destinationAddress = $"{destination.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture)},{destination.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture)}";
            string travelMode = "driving";
            switch (routingMode)
            {
                case RoutingMode.Rail:
                    travelMode = "transit/integrated"; //multi mode public transport
                    break;
                case RoutingMode.Walking:
                    travelMode = "walking";
                    break;
            }

            string json = String.Empty;
            try
            {
                using HttpClient httpClient = _networkService.GetHttpClient();
                string cityParams = string.Empty;
                if (routingMode == RoutingMode.Rail)
                {
                    // The two lookups run one after the other; a failed one yields an empty
                    // string, so the query then carries that city parameter with no value.
                    string cityCode1 = await GetCityCode(origin).ConfigureAwait(false);
                    string cityCode2 = await GetCityCode(destination).ConfigureAwait(false);
                    cityParams = $"&city1={cityCode1}&city2={cityCode2}&strategy=6";
                }

                string requestUri = $"https://restapi.amap.com/v5/direction/{travelMode}?&origin={originAddress}&destination={destinationAddress}{cityParams}&show_fields=polyline&key={APIKeyHelper.AMapAPIKey}";
                httpClient.Timeout = TimeSpan.FromSeconds(HttpTimeoutInSeconds);
                json = await httpClient.GetStringAsync(requestUri).ConfigureAwait(false);
            }
            catch { }

            // Any HTTP or timeout error leaves json empty, so the method ends here without logging
            // anything.
            if (String.IsNullOrEmpty(json) == true)
            {
                return null;
            }

            try
            {
                JObject resultObject = (JObject)JsonConvert.DeserializeObject(json);
                // Only status "1" is treated as success; any other status returns null without
                // logging.
                if (String.Equals(resultObject["status"].ToString(), "1") == true)
                {
                    //Request ok
                    JToken firstRoute = resultObject["route"]["paths"].FirstOrDefault();
                    if (firstRoute != null)
                    {
                        int directionOrder = 1;
                        List<DirectionStep> steps = new List<DirectionStep>();
                        foreach (var stepDetails in firstRoute["steps"])
                        {
                            // An empty or malformed polyline makes DecodePath throw, which the
                            // catch below logs, leaving the whole result null rather than skipping
                            // just that step.
                            List<Geodetic> path = DecodePath(stepDetails["polyline"].ToString());
                            // Steps are numbered from 1 in response order, with start and end
                            // taken from the first and last decoded points.
                            steps.Add(new DirectionStep(directionOrder++, path.FirstOrDefault(), path.LastOrDefault(), path, stepDetails["instruction"].ToString(), String.Empty, String.Empty, String.Empty));
                        }
                        result = new Directions(resultObject["route"]["origin"].ToString(), resultObject["route"]["destination"].ToString(), String.Empty, String.Empty,
                            steps, string.Empty, firstRoute["distance"].ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                RLLogger.GetLogger().LogException(exception, true);
            }

            return await Task.FromResult(result).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns "116.1,39.2;116.3,39.4" into points parsed from "39.2,116.1" and "39.4,116.3".
        /// OfType drops any null that Geodetic.Parse yields, and a segment without a comma throws.
        /// </summary>
        private List<Geodetic> DecodePath(string path)
        {
            // Split on semicolons first.
            return path.Split(';').Select(x =>
            {
                // For each semicolon-delimited, split on the comma.
                string[] xyString = x.Split(',');

                //Coordinates are given as longitude,latitude so swap them around to latitude,longitude.
                return Geodetic.Parse($"{xyString[1]},{xyString[0]}");
            }).OfType<Geodetic>().ToList();
        }

        /// <summary>
        /// Returns the citycode text from a reverse-geocode request, or an empty string if the
        /// request, the parse or the status check fails; it does not throw.
        /// </summary>
        private async Task<string> GetCityCode(Geodetic location)
        {
            string result = String.Empty;

            try
            {
                string json = string.Empty;
                using (HttpClient httpClient = _networkService.GetHttpClient())
                {
                    string requestUri = $"https://restapi.amap.com/v3/geocode/regeo?location={location.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture)},{location.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture)}&key={APIKeyHelper.AMapAPIKey}";
                    httpClient.Timeout = TimeSpan.FromSeconds(HttpTimeoutInSeconds);
                    json = await httpClient.GetStringAsync(requestUri).ConfigureAwait(false);
                }
                JObject resultObject = (JObject)JsonConvert.DeserializeObject(json);
                if (String.Equals(resultObject["status"].ToString(), "1") == true)
                {
                    result = resultObject["regeocode"]["addressComponent"]["citycode"].ToString();
                }
            }
            catch { }

            return await Task.FromResult(result);
        }
    }
}
