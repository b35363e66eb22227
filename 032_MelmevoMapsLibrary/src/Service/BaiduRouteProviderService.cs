/*
 * Requests a route between two points from the Baidu map web API and converts its first route into
 * Directions, one DirectionStep per response step. Unlike the AMap service, coordinates go out
 * latitude first, and walking uses a separate lite API path. Network errors return null without
 * logging; parse errors are logged and return null.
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
    public class BaiduRouteProviderService : IRouteProviderService
    {
        private readonly INetworkService _networkService;

        public BaiduRouteProviderService(INetworkService networkService)
        {
            _networkService = networkService;
        }

        public async Task<Directions> GetDirectionsAsync(Geodetic origin, Geodetic destination, RoutingMode routingMode)
        {
            Directions result = default;

            // Latitude comes first here: latitude 39.9, longitude 116.4 becomes "39.9,116.4". The
            // invariant culture keeps the decimal separator a dot.
            string originAddress = $"{origin.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture)},{origin.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture)}";
            string destinationAddress = $"{destination.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture)},{destination.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture)}";
            string apiMethod = "direction/v2";
            string travelMode = "driving";
            // Rail keeps direction/v2 with transit, Walking moves to directionlite/v1, and every
            // other mode is driving on direction/v2.
            switch (routingMode)
            {
                case RoutingMode.Rail://multi mode public transport.
                    travelMode = "transit";
                    break;
                case RoutingMode.Walking:
                    apiMethod = "directionlite/v1";
                    travelMode = "walking";
                    break;
            }

            //https://lbsyun.baidu.com/index.php?title=webapi/directionlite-v1
            //https://lbsyun.baidu.com/index.php?title=webapi/direction-abroad
            string json = String.Empty;
            try
            {
                using HttpClient httpClient = _networkService.GetHttpClient();
                // No Timeout is set on this client, so HttpClient's default applies rather than
                // the 5 seconds used by the AMap service.
                string requestUri = $"https://api.map.baidu.com/{apiMethod}/{travelMode}?origin={originAddress}&destination={destinationAddress}&ak={APIKeyHelper.BaiduAPIKey}";
                json = await httpClient.GetStringAsync(requestUri).ConfigureAwait(false);
            }
            catch { }

            if (String.IsNullOrEmpty(json) == true)
            {
                return null;
            }

            try
            {
                JObject resultObject = (JObject)JsonConvert.DeserializeObject(json);
                // Baidu success is status "0"; any other status returns null without logging.
                if (String.Equals(resultObject["status"].ToString(), "0") == true)
                {
                    //Request ok
                    JToken firstRoute = resultObject["result"]["routes"].FirstOrDefault();
                    if (firstRoute != null)
                    {
                        int directionOrder = 1;
                        List<DirectionStep> steps = new List<DirectionStep>();
                        foreach (var stepDetails in firstRoute["steps"])
                        {
                            // Step endpoints are passed as "lat,lng" text built from the JSON
                            // values, while the path is decoded into points. Duration and distance
                            // go in as raw text.
                            steps.Add(new DirectionStep(directionOrder++,
                            $"{stepDetails["start_location"]["lat"]},{stepDetails["start_location"]["lng"]}",
                            $"{stepDetails["end_location"]["lat"]},{stepDetails["end_location"]["lng"]}",
                            DecodePath(stepDetails["path"].ToString()), String.Empty, stepDetails["duration"].ToString(), stepDetails["distance"].ToString(), String.Empty));
                        }
                        // Route origin and destination are likewise passed as "lat,lng" strings,
                        // with the route's own duration and distance text.
                        result = new Directions($"{firstRoute["origin"]["lat"]},{firstRoute["origin"]["lng"]}", $"{firstRoute["destination"]["lat"]},{firstRoute["destination"]["lng"]}",
                            String.Empty, String.Empty, steps, firstRoute["duration"].ToString(), firstRoute["distance"].ToString());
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
        /// Same decoding as the AMap service: each semicolon-separated "lng,lat" pair is swapped to
        /// "lat,lng" before parsing. A pair without a comma throws, which fails the whole route.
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
    }
}
