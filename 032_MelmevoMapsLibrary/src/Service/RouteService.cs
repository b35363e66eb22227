using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melmevo.MapsLibrary.Service
{
    /// <summary>
    /// Maps route calculation service.
    /// </summary>
    /// <seealso cref="IRouteService" />
    public class RouteService : IRouteService
    {
        /// <summary>
        /// The map UI service.
        /// </summary>
        private readonly IMapUIService _mapUIService;

        /// <summary>
        /// The route provider services.
        /// </summary>
        private readonly Dictionary<RouteProvider, IRouteProviderService> _routeProviderServices;

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteService"/> class.
        /// </summary>
        /// <param name="mapUIService">The map UI service.</param>
        /// <param name="networkService">The network service.</param>
        public RouteService(IMapUIService mapUIService, INetworkService networkService)
        {
            // Stored unchanged; every routing mode except StraightLine and Custom with
            // RouteProvider.None calls it, so it must not be null then.
            _mapUIService = mapUIService;

            // Keyed by RouteProvider; RouteProvider.None has no entry because GetRoute sends that
            // case to the map UI service, and any other provider missing here makes the lookup
            // throw KeyNotFoundException.
            _routeProviderServices = new Dictionary<RouteProvider, IRouteProviderService>
            {
                { RouteProvider.Google, new GoogleRouteProviderService(networkService) },
                { RouteProvider.Bing, new BingRouteProviderService(networkService) },
                { RouteProvider.AMap, new AMapRouteProviderService(networkService) },
                { RouteProvider.Baidu, new BaiduRouteProviderService(networkService) },
                { RouteProvider.Azure, new AzureRouteProviderService(networkService) }
            };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteService"/> class.
        /// </summary>
        /// <param name="mapUIService">The map UI service.</param>
        /// <param name="routeProviderServices">The route provider services.</param>
        internal RouteService(IMapUIService mapUIService, Dictionary<RouteProvider, IRouteProviderService> routeProviderServices)
        {
            _mapUIService = mapUIService;
            // Takes the dictionary as given, so providers can be supplied from outside; it is the
            // same lookup table the public constructor builds.
            _routeProviderServices = routeProviderServices;
        }

        /// <summary>
        /// Calculates and returns the route obtained by connecting adjacent markers of a specified marker. Use this method before removing a marker.
        /// </summary>
        /// <param name="mapModel">The map model.</param>
        /// <param name="marker">The marker.</param>
        /// <returns>
        /// Route. If either previous or next marker doesn't exist returns null.
        /// </returns>
        public async Task<Route> GetConnectingRouteOnRemovingMarker(IMapModel mapModel, Marker marker)
        {
            // Get adjacent markers
            Marker fromMarker = mapModel.Markers.FirstOrDefault(m => m.MarkerID == marker.MarkerID - 1);
            // Neighbours are found by MarkerID plus or minus one, so this relies on consecutive
            // IDs; a gap in the numbering yields null and GetRoute then returns null.
            Marker toMarker = mapModel.Markers.FirstOrDefault(m => m.MarkerID == marker.MarkerID + 1);

            // Get route
            return await GetRoute(mapModel, fromMarker, toMarker);
        }
        /// <summary>
        /// Calculates and returns all routes in a map zipping a marker with the next.
        /// </summary>
        /// <param name="mapModel">The map model.</param>
        /// <returns>Routes.</returns>
        public async Task<Route[]> GetAllRoutes(IMapModel mapModel)
        {
            List<Route> routes = new List<Route>();

            // Zip a marker with the next
            List<Marker> markers = mapModel.Markers.ToList();
            // Zip stops at the shorter sequence, so n markers give n - 1 routes, and zero or one
            // marker gives an empty array.
            foreach (var tuple in markers.Zip(markers.Skip(1).ToList(), (current, next) => new { FromMarker = current, ToMarker = next }))
            {
                // Get route
                routes.Add(await GetRoute(mapModel, tuple.FromMarker, tuple.ToMarker));
            }

            // Routes are requested one after another, so the array order matches the marker order;
            // an element can be null if the same GetRoute returns no route.
            return routes.ToArray();
        }

        /// <summary>
        /// Calculates and returns the route for the specified marker relative to it's previous one.
        /// </summary>
        /// <param name="mapModel">The map model.</param>
        /// <param name="markerInfo">The marker information.</param>
        /// <returns>Route.</returns>
        public async Task<Route> GetInboundRoute(IMapModel mapModel, MarkerInfo markerInfo)
        {
            // Get from marker
            Marker fromMarker = mapModel.Markers.FirstOrDefault(m => m.MarkerID == markerInfo.Marker.MarkerID - 1);

            // Populate from custom route
            if (markerInfo.CustomRoute != null && markerInfo.CustomRoute.Length > 0)
            {
                // A custom route skips the provider entirely; its distance is measured from its
                // own points, travel time is left unset, and fromMarker may be null for the first
                // marker.
                return new Route(fromMarker, markerInfo.Marker, markerInfo.CustomRoute)
                {
                    TotalDistance = GeodeticHelper.MeasureDistanceKm(markerInfo.CustomRoute.ToList()),
                    RoutingMode = markerInfo.InboundRoutingMode
                };
            }

            // Get route
            return await GetRoute(mapModel, fromMarker, markerInfo.Marker, markerInfo.InboundRoutingMode);
        }

        /// <summary>
        /// Calculates and returns the routes for the specified markers  -- zipping the marker with the next.
        ///  Markers parameter should contain routing mode, and user altitude values, if any. Use this method to recalculate map.
        /// </summary>
        /// <param name="mapModel">The map model.</param>
        /// <param name="markers">The markers.</param>
        /// <returns>Routes.</returns>
        public async Task<Route[]> GetRoutes(IMapModel mapModel, IEnumerable<MarkerInfo> markers)
        {
            // One inbound route per MarkerInfo, so the first marker usually adds null because it
            // has no predecessor.
            List<Route> routes = new List<Route>();

            // Loop through markers
            foreach (var marker in markers)
            {
                // Get inbound route
                routes.Add(await GetInboundRoute(mapModel, marker));
            }

            return routes.ToArray();
        }

        /// <summary>
        /// Calculates and returns the routes that are connected to a specified marker: previous, specified and next.
        ///  Use this method before removing a marker.
        /// </summary>
        /// <param name="mapModel">The map model.</param>
        /// <param name="marker">The marker.</param>
        /// <returns>Routes.</returns>
        public async Task<Route[]> GetRoutesConnectedToMarker(IMapModel mapModel, Marker marker)
        {
            List<Route> routes = new List<Route>();

            // Either neighbour may be missing, and then the matching route below comes back as
            // null.
            Marker previous = mapModel.Markers.FirstOrDefault(m => m.MarkerID == marker.MarkerID - 1);
            Marker nextMarker = mapModel.Markers.FirstOrDefault(m => m.MarkerID == marker.MarkerID + 1);

            // Zip a marker with the next
            List<Marker> markers = new List<Marker>() { previous, marker, nextMarker };
            // Always two pairs (previous to marker, marker to next), so the result always has
            // exactly two entries, either of which may be null.
            foreach (var tuple in markers.Zip(markers.Skip(1).ToList(), (current, next) => new { FromMarker = current, ToMarker = next }))
            {
                // Get route
                routes.Add(await GetRoute(mapModel, tuple.FromMarker, tuple.ToMarker));
            }

            return routes.ToArray();
        }

        /// <summary>
        /// Gets the route.
        /// </summary>
        /// <param name="mapModel">The map model.</param>
        /// <param name="fromMarker">From marker.</param>
        /// <param name="toMarker">To marker.</param>
        /// <param name="routingMode">The route mode.</param>
        /// <returns>Route.</returns>
        private async Task<Route> GetRoute(IMapModel mapModel, Marker fromMarker, Marker toMarker, RoutingMode? routingMode = null)
        {
            // A missing end marker means there is no segment, which is what lets the callers ask
            // for edge neighbours without checking first.
            if (fromMarker == null || toMarker == null)
            {
                return null;
            }

            // Get ambiguous routing mode if it isn't specified
            if (routingMode == null)
            {
                // Lookup uses MarkerNum rather than MarkerID, so an existing route keeps its mode
                // while markers are matched by their displayed number.
                Route route = mapModel.Routes.FirstOrDefault(x => x.FromMarker.MarkerNum == fromMarker.MarkerNum && x.ToMarker.MarkerNum == toMarker.MarkerNum);
                // A mode stored on an existing route takes precedence over the map-wide default.
                routingMode = route != null ? route.RoutingMode : mapModel.RoutingMode;
            }

            RouteInfo routeInfo = null;
            switch (routingMode)
            {
                // Straight line between markers
                case RoutingMode.StraightLine:
                    // Leaves routeInfo null so the two-point fallback below builds the straight
                    // segment.
                    break;
                // Custom route as it already exists in the map model
                case RoutingMode.Custom:
                    // Returns the stored route as it is, without the altitude profile, and can
                    // return null when no such route exists.
                    return mapModel.Routes.FirstOrDefault(x => x.FromMarker.MarkerNum == fromMarker.MarkerNum && x.ToMarker.MarkerNum == toMarker.MarkerNum);
                default:
                    switch (mapModel.RouteProvider)
                    {
                        // No route provider
                        case RouteProvider.None:
                            // Get directions from map
                            Route directions = _mapUIService.GetRoute(fromMarker, toMarker, mapModel.MapProvider, routingMode.Value);
                            if (directions != null)
                            {
                                // The map UI distance goes through unchanged; travel time is cut
                                // to whole seconds.
                                routeInfo = new RouteInfo(fromMarker, toMarker, directions.Positions?.ToList(), routingMode.Value, directions.TotalDistance, (int)directions.TravelTime.TotalSeconds);
                            }
                            break;
                        // Route provider
                        default:
                            // Get directions from route provider
                            Directions request = await _routeProviderServices[mapModel.RouteProvider].GetDirectionsAsync(fromMarker.Location, toMarker.Location, routingMode.Value);
                            if (request != null)
                            {
                                // Provider distance is divided by 1000 (metres to km, e.g. 12500
                                // becomes 12.5) so it matches MeasureDistanceKm; provider duration
                                // is taken as seconds.
                                routeInfo = new RouteInfo(fromMarker, toMarker, request.Path.ToList(), routingMode.Value, request.TotalDistance / 1000, (int)request.TotalDuration) { Directions = request };
                            }
                            break;
                    }
                    break;
            }

            // Straight line between markers
            if (routeInfo == null)
            {
                // Also the fallback when a provider or the map returns nothing, so a failed lookup
                // still gives a straight line with measured distance and zero travel time.
                routeInfo = new RouteInfo(fromMarker, toMarker, new List<Geodetic>() { fromMarker.Location, toMarker.Location }, routingMode.Value);
            }

            return GetRoute(routeInfo);
        }

        /// <summary>
        /// Turns RouteInfo into a Route, filling in a linear altitude profile and a measured
        /// distance where none is known.
        /// </summary>
        private Route GetRoute(RouteInfo routeInfo)
        {
            // Check input
            if (routeInfo == null || routeInfo.FromMarker == null || routeInfo.ToMarker == null || !routeInfo.Positions.Any())
            {
                // Empty positions would make the altitude step and distance meaningless, so no
                // route is produced.
                return null;
            }

            // Set altitude to approximate profile on up/down direction
            if (routeInfo.Positions.Count > 1)
            {
                // Spreads the height difference evenly across the points, e.g. 100 m to 160 m over
                // 4 points gives a 20 m step: 100, 120, 140, 160. UserAltitude overrides the
                // location altitude at each end.
                double deltaAltitude = ((routeInfo.ToMarker.UserAltitude ?? routeInfo.ToMarker.Location.Altitude) - (routeInfo.FromMarker.UserAltitude ?? routeInfo.FromMarker.Location.Altitude)) / (routeInfo.Positions.Count - 1);
                for (int index = 0; index < routeInfo.Positions.Count; index++)
                {
                    // Replaces each element in place, so the Positions list supplied by the caller
                    // is changed too.
                    routeInfo.Positions[index] = routeInfo.Positions[index].SetAltitude((routeInfo.FromMarker.UserAltitude ?? routeInfo.FromMarker.Location.Altitude) + (deltaAltitude * index));
                }
            }

            return new Route(routeInfo.FromMarker, routeInfo.ToMarker, routeInfo.Positions)
            {
                TotalDistance = routeInfo.Distance ?? GeodeticHelper.MeasureDistanceKm(routeInfo.Positions),
                TravelTime = TimeSpan.FromSeconds(routeInfo.TravelTime ?? 0),
                RoutingMode = routeInfo.RoutingMode,
                Directions = routeInfo.Directions,
            };
        }

        /// <summary>
        /// Route information.
        /// </summary>
        private class RouteInfo
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="RouteInfo" /> class.
            /// </summary>
            /// <param name="fromMarker">From marker.</param>
            /// <param name="toMarker">To marker.</param>
            /// <param name="positions">The positions.</param>
            /// <param name="routingMode">The routing mode.</param>
            /// <param name="distance">The distance.</param>
            /// <param name="travelTime">The travel time (in seconds).</param>
            public RouteInfo(Marker fromMarker, Marker toMarker, List<Geodetic> positions, RoutingMode routingMode, double? distance = null, int? travelTime = null)
            {
                FromMarker = fromMarker;
                ToMarker = toMarker;
                // Null becomes an empty list, which GetRoute(RouteInfo) then rejects.
                Positions = positions ?? new List<Geodetic>();
                RoutingMode = routingMode;
                // Zero or negative values count as unknown, so distance falls back to measuring
                // the path and time falls back to zero.
                Distance = distance > 0d ? distance : null;
                TravelTime = travelTime > 0 ? travelTime : null;
                Directions = null;
            }

            /// <summary>
            /// Gets the marker i.e. from which the route is going to be calculated.
            /// </summary>
            /// <value>From marker.</value>
            public Marker FromMarker { get; }

            /// <summary>
            /// Gets the marker i.e. to which the route is going to be calculated.
            /// </summary>
            /// <value>To marker.</value>
            public Marker ToMarker { get; }

            /// <summary>
            /// Gets the positions.
            /// </summary>
            /// <value>The positions.</value>
            public List<Geodetic> Positions { get; }

            /// <summary>
            /// Gets or sets the directions.
            /// </summary>
            /// <value>The directions.</value>
            public Directions Directions { get; set; }

            /// <summary>
            /// Gets the routing mode.
            /// </summary>
            /// <value>The routing mode.</value>
            public RoutingMode RoutingMode { get; }

            /// <summary>
            /// Gets the distance.
            /// </summary>
            /// <value>The distance.</value>
            public double? Distance { get; }

            /// <summary>
            /// Gets the travel time.
            /// </summary>
            /// <value>The travel time.</value>
            public int? TravelTime { get; }
        }
    }
}
