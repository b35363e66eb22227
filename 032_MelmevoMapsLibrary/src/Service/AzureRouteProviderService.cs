/*
 * Gets a route between two points from the Azure Maps route directions service. GetDirectionsAsync
 * fetches the JSON with GetJsonV1 and hands it to ParseJsonV1. The parser reduces the first leg of
 * the first route to a single DirectionStep holding every point plus the leg's total time and
 * length. Any exception from the request or the parse is logged and yields null, and an empty
 * response also yields null.
 */
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Service
{
    public class AzureRouteProviderService : IRouteProviderService
    {
        private readonly INetworkService _networkService;

        public AzureRouteProviderService(INetworkService networkService)
        {
            _networkService = networkService;
        }

        public async Task<Directions> GetDirectionsAsync(Geodetic origin, Geodetic destination, RoutingMode routingMode)
        {
            // Stays null when the request or parse throws, or when the response has no leg.
            Directions result = null;
            try
            {
                string json = await GetJsonV1(origin, destination, routingMode).ConfigureAwait(false);
                if (String.IsNullOrEmpty(json) == true)
                {
                    return null;
                }

                // Origin and destination are passed so the parser can fall back to them when the
                // leg has no points.
                result = ParseJsonV1(json, origin, destination);
            }
            catch (Exception exception)
            {
                // Unlike the empty-response case, request failures such as the exception
                // GetStringAsync throws on a non-success status land here and are logged.
                RLLogger.GetLogger().LogException(exception, true);
            }
            
            return await Task.FromResult(result).ConfigureAwait(false);
        }

        private async Task<string> GetJsonV1(Geodetic origin, Geodetic destination, RoutingMode routingMode)
        {
            // Only Walking changes the mode; Rail and every other mode are requested as "car" from
            // this endpoint.
            string travelMode = "car";
            if (routingMode == RoutingMode.Walking)
            {
                travelMode = "pedestrian";
            }

            string responseText = string.Empty;
            // The client comes from the network service with its proxy settings and is disposed
            // once the response body has been read.
            using (HttpClient httpClient = _networkService.GetHttpClient())
            {
                // This query is latitude-first and uses the invariant culture, so the coordinates
                // always use a dot decimal separator.
                string request = FormattableString.Invariant($"https://atlas.microsoft.com/route/directions/json?api-version=1.0&subscription-key={APIKeyHelper.AzureAPIKey}&query={origin.Latitude.ToDegrees()},{origin.Longitude.ToDegrees()}:{destination.Latitude.ToDegrees()},{destination.Longitude.ToDegrees()}&travelMode={travelMode}&RouteRepresentationForBestOrder=polyline&routeType=fastest&routedInstructionsType=tagged");
                responseText = await httpClient.GetStringAsync(request);
            }
            return responseText;
        }

        private Directions ParseJsonV1(string json, Geodetic origin, Geodetic destination)
        {
            Directions directions = null;

            JObject result = (JObject)JsonConvert.DeserializeObject(json);
            // A response without a "routes" member makes FirstOrDefault throw, which the caller
            // logs. An empty array gives null, and the null-conditional chain then makes firstLeg
            // null too, so directions stays null.
            JToken firstRoute = result["routes"].FirstOrDefault();
            JToken firstLeg = firstRoute?["legs"].FirstOrDefault();
            if (firstLeg != null)
            {
                //Get the fist point and last point (origin and destination)
                IReadOnlyList<Geodetic> points = firstLeg["points"].Select(x => Geodetic.Parse(String.Join(",", x.Values())))?.Cast<Geodetic>().ToList();
                // With no points, start and end fall back to the requested origin and destination.
                Geodetic start = points.Count > 0 ? points.First() : origin;
                Geodetic end = points.Count > 0 ? points.Last() : destination;
                // If a summary value is missing a number, TryParse leaves 0 instead of failing the
                // route.
                double.TryParse(firstLeg["summary"]["travelTimeInSeconds"].ToString(), out double elapsedSeconds);
                double.TryParse(firstLeg["summary"]["lengthInMeters"].ToString(), out double totalDistance);

                // The whole leg becomes one step numbered 0 with an empty instruction. The same
                // time and distance are given to both the step and the Directions.
                DirectionStep directionStep = new DirectionStep(0, start, end, points, string.Empty, elapsedSeconds, totalDistance);
                directions = new Directions(start, end, string.Empty, string.Empty, new List<DirectionStep>(1) { directionStep }, elapsedSeconds, totalDistance);
            }

            return directions;
        }

        private async Task<string> GetJsonV2(Geodetic origin, Geodetic destination, RoutingMode routingMode)
        {
            string travelMode = "driving";
            switch (routingMode)
            {
                case RoutingMode.Rail://multi mode public transport.
                    travelMode = "transit";
                    break;
                case RoutingMode.Walking:
                    travelMode = "walking";
                    break;
            }

            string responseText = string.Empty;
            using (HttpClient httpClient = _networkService.GetHttpClient())
            {
                string request = $"https://atlas.microsoft.com/route/directions?api-version=2025-01-01&subscription-key={APIKeyHelper.AzureAPIKey}";
                JObject requestBody = new JObject()
                {
                    ["type"] = "FeatureCollection",
                    ["features"] = new JArray()
                    {
                        new JObject
                        {
                            ["type"] = "Feature",
                            ["geometry"] = new JObject()
                            {
                                ["coordinates"] = new JArray() { origin.Longitude.ToDegrees(), origin.Latitude.ToDegrees() },
                                ["type"] = "Point"
                            },
                            ["properties"] = new JObject()
                            {
                                ["pointIndex"] = 0,
                                ["pointType"] = "waypoint"
                            }
                        },
                        new JObject
                        {
                            ["type"] = "Feature",
                            ["geometry"] = new JObject()
                            {
                                ["coordinates"] = new JArray() { destination.Longitude.ToDegrees(), destination.Latitude.ToDegrees() },
                                ["type"] = "Point"
                            },
                            ["properties"] = new JObject()
                            {
                                ["pointIndex"] = 1,
                                ["pointType"] = "waypoint"
                            }
                        }
                    },
                    ["optimizeRoute"] = "fastestWithoutTraffic",
                    ["routeOutputPath"] = new JArray() { "routePath" },
                    ["travelMode"] = travelMode
                };

                StringContent content = new StringContent(requestBody.ToString(), Encoding.UTF8, "application/json");
                HttpResponseMessage response = await httpClient.PostAsync(request, content);
                response.EnsureSuccessStatusCode();
                responseText = await response.Content.ReadAsStringAsync();
            }
            return responseText;
        }
    }
}
