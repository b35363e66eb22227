/*
 * Fetches a route between two coordinates from the Bing Maps REST routes service and turns its
 * JSON reply into a Directions object. Both points are formatted as invariant-culture degree
 * pairs, and the routing mode is mapped to a path segment. The reply is downloaded through an
 * HttpClient supplied by the injected network service. The method then walks the first resource's
 * route path and the first leg's itinerary items to build numbered steps. A failed download, a
 * non-200 status or a missing resource yields null.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;

using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Melmevo.Utilities;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Melmevo.MapsLibrary.Service
{
    public class BingRouteProviderService : IRouteProviderService
    {
        #region Members

        /// <summary>
        /// Supplies a fresh HttpClient for each request; the client is disposed when the request
        /// finishes.
        /// </summary>
        private readonly INetworkService _networkService;

        #endregion

        #region Constructors

        public BingRouteProviderService(INetworkService networkService)
        {
            _networkService = networkService;
        }

        #endregion

        #region Public Methods

        public async Task<Directions> GetDirectionsAsync(Geodetic origin, Geodetic destination, RoutingMode routingMode)
        {
            Directions directions = null;

            // Invariant culture fixes the decimal point, so 51.5 degrees is written as 51.5 rather
            // than 51,5, which would break the comma-separated pair.
            string strOrigin = origin.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture) + "," + origin.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture);
            string strDestination = destination.Latitude.ToDegrees().ToString(CultureInfo.InvariantCulture) + "," + destination.Longitude.ToDegrees().ToString(CultureInfo.InvariantCulture);

            // Driving is the fallback for every mode other than Rail and Walking.
            string strMode = "driving";
            switch (routingMode)
            {
                case RoutingMode.Rail:
                    strMode = "transit";
                    break;
                case RoutingMode.Walking:
                    strMode = "walking";
                    break;
            }

            string json = string.Empty;
            // A failed request is swallowed, leaving json empty so the check below returns null.
            try
            {
                using (HttpClient client = _networkService.GetHttpClient())
                {
                    string url = string.Format("https://dev.virtualearth.net/REST/v1/Routes/{0}/?wp.0={1}&wp.1={2}&optimize=distance&routePathOutput=Points&key={3}", strMode, strOrigin, strDestination, APIKeyHelper.BingAPIKey);
                    json = await client.GetStringAsync(url);
                }
            }
            catch
            { }

            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                var result = (JObject)JsonConvert.DeserializeObject(json);

                // Only a status code of 200 leads to a result; any other status leaves directions
                // null.
                if (string.Equals(result["statusCode"].ToString(), "200"))
                {
                    var resources = result["resourceSets"]?.FirstOrDefault()?["resources"]?.FirstOrDefault();
                    if (resources != null)
                    {
                        // Each coordinate is a JSON array of numbers, joined into a "lat,lon"
                        // string and parsed. The itinerary details below index into this list by
                        // position.
                        var points = resources["routePath"]["line"]["coordinates"].Select(x => Geodetic.Parse(string.Join(",", x.Values()))).Cast<Geodetic>().ToList();

                        // Step numbers start at 1 and keep counting across every detail of every
                        // item in the first leg.
                        int count = 1;

                        var routeLeg = resources["routeLegs"]?.FirstOrDefault();

                        var steps = new List<DirectionStep>();
                        foreach (JToken step in routeLeg?["itineraryItems"])
                        {
                            foreach (JToken item in step["details"])
                            {
                                // Only the first start index and the first end index of each
                                // detail are used. For start 3 and end 7, the step's path holds
                                // points 3 to 6, because GetRange takes end minus start items.
                                int start = (int)item["startPathIndices"].FirstOrDefault();
                                int end = (int)item["endPathIndices"].FirstOrDefault();
                                steps.Add(new DirectionStep(count++, points[start], points[end], points.GetRange(start, end - start).ToList(), step["instruction"]["text"].ToString(), step["travelDuration"].ToString(), step["travelDistance"].ToString(), step["instruction"]["maneuverType"]?.ToString())); ;
                            }
                        }

                        var route = resources["routeLegs"]?.FirstOrDefault();
                        // Only the first route leg supplies the start, end, duration and distance.
                        // The two address arguments are empty because this response is not read
                        // for addresses.
                        directions = new Directions(string.Join(",", route["actualStart"]["coordinates"].Values().Select(x => x.ToString())), string.Join(",", route["actualEnd"]["coordinates"].Values().Select(x => x.ToString())), string.Empty, string.Empty, steps, route["travelDuration"].ToString(), route["travelDistance"].ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing field or malformed value ends parsing here; the exception is logged
                // and null is returned, since directions is only assigned as the last step.
                RLLogger.GetLogger().LogException(ex, true);
            }
            return await Task.FromResult(directions);
        }

        #endregion
    }
}
