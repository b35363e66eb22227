using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melmevo.Geodetics;
using Melmevo.MapsLibrary.Model;
using Melmevo.Utilities;

namespace Melmevo.MapsLibrary.Service
{
    public class MapService : IMapService
    {
        internal const int DefaultLocationChangeZoom = 15;

        /// <summary>
        /// Allows to manipulate UI controls.
        /// </summary>
        private readonly IMapUIService _mapUIService;

        /// <summary>
        /// Calculates routes between markers.
        /// </summary>
        private readonly IRouteService _routeService;

        /// <summary>
        /// Gets the elevation of a point.
        /// </summary>
        private readonly IElevationService _elevationService;

        /// <summary>
        /// Provides search functionality to the map.
        /// </summary>
        private readonly ISearchService _searchService;

        /// <summary>
        /// Provides network information.
        /// </summary>
        private readonly INetworkService _networkService;

        /// <summary>
        /// Provides ability to invoke on UI thread.
        /// </summary>
        private readonly IApplicationService _applicationService;

        private IMapModel _mapModel;

        public MapService(IMapModel mapModel, IRouteService routeService, IMapUIService mapUIService, IElevationService elevationService, ISearchService searchService, INetworkService networkService, IApplicationService applicationService)
        {
            _mapModel = mapModel;
            _routeService = routeService;
            _mapUIService = mapUIService;
            _elevationService = elevationService;
            _searchService = searchService;
            _networkService = networkService;
            _applicationService = applicationService;

            CheckInternetConnection();
        }

        public event EventHandler<RouteUpdatedEventArgs> RouteUpdated;

        #region Public methods
        /// <summary>
        /// Adds a marker to the specified location.
        /// </summary>
        /// <param name="location">Where the marker should be placed, if null, will be set to current position.</param>
        /// <param name="id">The marker id to use, if not supplied the next available value will be used.</param>
        public void AddMarker(Geodetic? location = null, int id = 0)
        {
            // The caller's edit permission is saved, and the map is locked while the marker and
            // its routes are built.
            var currentCanEditMap = _mapModel.CanEditMap;
            _mapModel.CanEditMap = false;

            var position = location ?? _mapUIService.GetCenterLocation();
            var marker = CreateMarker(position, id);

            // A defined lap holds at most one marker. A second add moves the existing one instead
            // of creating another marker.
            if (_mapModel.TrajectoryMode == TrajectoryMode.DefinedLap && _mapModel.Markers.Count == 1)
            {
                // In defined lap mode we can only have a single marker so just move the current one
                marker = _mapModel.Markers.First();
                SelectMarker(marker);
                // Edit permission is restored before MoveMarker runs, because MoveMarker saves and
                // restores the flag itself. Without this, the false set above would become the
                // value MoveMarker restores to.
                _mapModel.CanEditMap = currentCanEditMap;
                MoveMarker(marker.MarkerID, position);
            }
            else
            {
                if (_mapModel.TrajectoryMode == TrajectoryMode.DefinedLap)
                {
                    _mapModel.Markers.Clear();
                }

                // Marker IDs are 1-based, so ID n sits at list index n-1. An ID of 0 (defined lap)
                // or below is clamped to index 0.
                var markerIndex = Math.Max(0, marker.MarkerID - 1);
                _mapModel.Markers.Insert(markerIndex, marker);

                _mapUIService.AddMarker(_mapModel, marker);

                // Inserting mid-course shifts every later marker by one. Their IDs and names are
                // renumbered from the new marker's ID onwards so that ID keeps matching list
                // position.
                SyncSubsequentMarkers(marker);

                // Elevation and routing need network calls, so they run off the UI thread. Model
                // and UI changes are marshalled back through Invoke. CanEditMap stays false until
                // that completes, which blocks overlapping edits.
                Task.Run(async () =>
                {
                    var markerToUpdate = marker;

                    markerToUpdate.Location = await ApplyElevation(marker.Location);

                    var newRoutes = await _routeService.GetRoutesConnectedToMarker(_mapModel, marker);

                    _applicationService.Invoke(() =>
                    {
                        // The route at index i joins marker i to marker i+1. The new marker's
                        // inbound route therefore goes at markerIndex-1 and its outbound route at
                        // markerIndex.
                        InsertRoutesForMarker(markerIndex, newRoutes);

                        DrawRoutes(_mapModel);
                        RouteUpdated?.Invoke(this, new RouteUpdatedEventArgs(routesAdded: newRoutes.Where(x => x != null)));

                        _mapModel.CanEditMap = currentCanEditMap;

                        if (_mapModel.AutomaticallySelectMarker)
                        {
                            SelectMarker(marker);
                        }

                        // The handler is attached only after the marker gets its elevation. The
                        // altitude change made above therefore does not trigger MarkerUpdated.
                        marker.PropertyChanged += MarkerUpdated;
                    });
                });
            }
        }

        /// <summary>
        /// Used to add a list of markers of pre-existing waypoints e.g. when importing a course, etc.
        /// </summary>
        /// <param name="markers"> List of markers to be added</param>
        public void AddMarkers(List<MarkerInfo> markers)
        {
            // Bulk import is ignored in defined lap mode, which allows only one marker.
            if (_mapModel.TrajectoryMode == TrajectoryMode.DefinedLap)
            {
                return;
            }

            var currentCanEditMap = _mapModel.CanEditMap;
            _mapModel.CanEditMap = false;

            foreach (var markerInfo in markers) // Insert the given waypoints into ui and model
            {
                var marker = CreateMarker(markerInfo.Position);

                var markerIndex = Math.Max(0, marker.MarkerID - 1);
                _mapModel.Markers.Insert(markerIndex, marker);

                _mapUIService.AddMarker(_mapModel, marker);

                marker.PropertyChanged += MarkerUpdated;

                markerInfo.Marker = marker;
            }

            SelectMarker(null);

            Task.Run(async () =>
            {
                foreach (var mapModelMarker in _mapModel.Markers) // Sync the elevation of the inserted markers
                {
                    // Only markers with an altitude of exactly 0 are looked up. Imported waypoints
                    // that already carry an altitude keep it.
                    if (mapModelMarker.Location.Altitude == 0)
                    {
                        var markerToUpdate = mapModelMarker;
                        markerToUpdate.Location = await ApplyElevation(mapModelMarker.Location);
                    }
                }

                var newRoutes = new List<Route>();

                foreach (var markerInfo in markers)
                {
                    var route = await _routeService.GetInboundRoute(_mapModel, markerInfo);
                    if (route != null)
                    {
                        newRoutes.Add(route);

                        _applicationService.Invoke(() =>
                        {
                            // Routes are added on the UI thread, because enumerating the
                            // collection there while this background loop changed it would throw.
                            _mapModel.Routes.Add(route); // Update routes on main thread (Collection was modified; enumeration operation may not execute.)
                            DrawRoutes(_mapModel);
                        });
                    }
                }

                // RoutingMode, RouteUpdated and CanEditMap are set on the UI thread, after
                // all route lookups are queued.
                _applicationService.Invoke(() =>
                {
                    _mapModel.RoutingMode = RoutingMode.StraightLine;

                    RouteUpdated?.Invoke(this, new RouteUpdatedEventArgs(routesAdded: newRoutes));

                    _mapModel.CanEditMap = currentCanEditMap;
                });
            });
        }

        /// <inheritdoc />
        public void CancelWaypointDrag()
        {
            _mapModel.Markers.ForEach(x =>
            {
                x.IsDragging = false;
            });

            _mapModel.CanDragMap = false;
        }

        /// <summary>
        /// Checks whether an Internet connection is featured.
        /// </summary>
        public void CheckInternetConnection()
        {
            Task.Run(() =>
            {
                var internetEnabled = _networkService.InternetAvailable();

                _applicationService.Invoke(() =>
                {
                    _mapModel.InternetEnabled = internetEnabled;
                });
            });
        }

        /// <inheritdoc />
        public void GenerateImage(string filename)
        {
            _mapUIService.GenerateImage(filename);
        }

        /// <summary>
        /// Retrieves elevation info for a location based on the current providers.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="gravitationalModel">The GravitationalModel to use for calculation.</param>
        /// <returns>Elevation value.</returns>
        public async Task<double?> GetElevationAsync(Geodetic location, GravitationalModel? gravitationalModel = null)
        {
            // The gravitationalModel argument is accepted but not passed on. Elevation depends
            // only on the model's ElevationProvider.
            return await _elevationService.GetElevation(_mapModel.ElevationProvider, location).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public double GetMapRotation()
        {
            return _mapUIService.GetMapRotation();
        }

        /// <inheritdoc />
        public double GetMarkerRotation(Marker marker)
        {
            if (marker == null)
            {
                // A null marker reports a rotation of 0.
                return default(double);
            }

            return _mapUIService.GetMarkerRotation(marker.MarkerNum.ToString());
        }

        /// <inheritdoc />
        public void Initialise(object mapControl)
        {
            // In the CN region, Google providers are replaced with AMap equivalents. Google
            // elevation has no AMap substitute, so it is turned off. Providers the user already
            // chose otherwise are left as they are.
            var regionLang = _applicationService.GetRegion();
            if (regionLang == "CN" || regionLang == "zh-CN")
            {
                if (_mapModel.MapProvider == MapProvider.Google)
                {
                    _mapModel.MapProvider = MapProvider.AMap;
                }

                if (_mapModel.SearchProvider == SearchProvider.None)
                {
                    _mapModel.SearchProvider = SearchProvider.AMap;
                }

                if (_mapModel.RouteProvider == RouteProvider.Google)
                {
                    _mapModel.RouteProvider = RouteProvider.AMap;
                }

                if (_mapModel.ElevationProvider == ElevationProvider.Google)
                {
                    _mapModel.ElevationProvider = ElevationProvider.None;
                }
            }

            _mapUIService.Initialise(mapControl);
        }

        /// <summary>
        /// Inserts a marker into the middle of the course between the supplied marker.
        /// </summary>
        /// <param name="position">The position of the waypoint.</param>
        /// <param name="referenceMarker">The waypoint marker to insert against</param>
        public void InsertMarker(Geodetic position, Marker referenceMarker = null)
        {
            // Add a new marker
            var id = MarkersHelper.GenerateMarkerID(_mapModel.TrajectoryMode, _mapModel.Markers);

            if (_mapModel.TrajectoryMode != TrajectoryMode.DefinedLap)
            {
                // Outside defined lap mode, the new marker takes the reference marker's ID and
                // therefore its list position. The reference marker and those after it are pushed
                // back by one. For example, inserting against marker 3 makes the new marker 3 and
                // the old one 4.
                var refID = referenceMarker?.MarkerID ?? 0;
                if (refID > 0)
                {
                    id = refID;
                }
            }

            // remove previous route
            if (referenceMarker != null)
            {
                // The route into the reference marker (index ID-2) is dropped here, because
                // AddMarker will insert two routes that go through the new marker instead. For
                // reference ID 3, route 1 (marker 2→3) is removed.
                var routeIndex = referenceMarker.MarkerID - 1;

                if (routeIndex - 1 >= 0 && routeIndex - 1 < _mapModel.Routes.Count)
                {
                    _mapModel.Routes.RemoveAt(routeIndex - 1);
                }
            }

            AddMarker(position, id);
        }

        /// <inheritdoc />
        public void MoveMarker(int markerId, Geodetic location, double? rotation)
        {
            // ToList takes a snapshot, so the search does not enumerate the live collection while
            // other threads change it.
            var marker = _mapModel.Markers.ToList().Find(m => m.MarkerID == markerId);

            if (marker == null)
            {
                return;
            }

            // Moving to the same location does nothing, so it raises no route requests or events.
            if (marker.Location == location)
            {
                return;
            }

            marker.IsDragging = false;

            var currentCanEditMap = _mapModel.CanEditMap;
            _mapModel.CanEditMap = false;

            _mapUIService.UpdateMarkerPosition(marker.MarkerNum.ToString(), location, rotation);

            var markerIndex = Math.Max(0, marker.MarkerID - 1);
            // Arrow waypoints skip elevation and route lookup. The existing route positions are
            // simply redrawn. CanEditMap is restored once the location is set.
            if (_mapModel.MapWaypointType == MapWaypointType.Arrow)
            {
                marker.Location = location;
                _mapModel.CanEditMap = currentCanEditMap;
                _applicationService.Invoke(() =>
                {
                    DrawRoutes(_mapModel);
                });
            }
            else
            {
                Task.Run(async () =>
                {
                    var markerToUpdate = marker;
                    markerToUpdate.Location = await ApplyElevation(location);
                    var newRoutes = await _routeService.GetRoutesConnectedToMarker(_mapModel, marker);

                    _applicationService.Invoke(() =>
                    {
                        // Both routes attached to the marker are removed before the recalculated
                        // ones are inserted at the same indices, which keeps route i aligned with
                        // marker i.
                        RemoveRoutesFromMarker(markerIndex, out var removedRoutes);
                        InsertRoutesForMarker(markerIndex, newRoutes);

                        DrawRoutes(_mapModel);
                        RouteUpdated?.Invoke(this, new RouteUpdatedEventArgs(removedRoutes, newRoutes.Where(x => x != null)));

                        _mapModel.CanEditMap = currentCanEditMap;
                    });
                });
            }
        }

        /// <inheritdoc />
        public void MoveMarker(int markerId, Geodetic location)
        {
            MoveMarker(markerId, location, null);
        }

        /// <inheritdoc />
        public void RedrawMap()
        {
            _mapUIService.RefreshMarkers(_mapModel);
            DrawRoutes(_mapModel);
        }

        /// <inheritdoc />
        public void RegisterMarkerOverlay(Guid tag, Func<object> createShape, int? layerIndex = null)
        {
            _mapUIService.RegisterMarkerOverlay(tag, createShape, layerIndex);
        }

        /// <inheritdoc />
        public void RegisterRouteStyle(string styleResourceKey, int? layerIndex = null)
        {
            _mapUIService.RegisterRouteStyle(null, styleResourceKey, layerIndex);
        }

        /// <inheritdoc />
        public void RegisterRouteStyle(Guid tag, string styleResourceKey, int? layerIndex = null)
        {
            _mapUIService.RegisterRouteStyle(tag, styleResourceKey, layerIndex);
        }

        /// <summary>
        /// Sync the markers and the routes.
        /// </summary>
        public void RefreshMap()
        {
            _mapUIService.RefreshMarkers(_mapModel);

            Task.Run(async () =>
            {
                var newRoutes = await _routeService.GetAllRoutes(_mapModel);

                _applicationService.Invoke(() =>
                {
                    // All routes are replaced in one UI-thread step, so the drawn course never
                    // mixes old and new routes.
                    _mapModel.Routes.Clear();

                    _mapModel.Routes.AddRange(newRoutes);

                    DrawRoutes(_mapModel);

                    RouteUpdated?.Invoke(this, new RouteUpdatedEventArgs(routesAdded: newRoutes));
                });
            });
        }

        /// <summary>
        /// Removes the selected marker, and redraw subsequent markers.
        /// </summary>
        /// <param name="marker">The marker object.</param>
        public void RemoveMarker(Marker marker)
        {
            if (marker == null)
            {
                return;
            }

            // The handler is detached first, so changes made during removal do not re-enter
            // MarkerUpdated.
            marker.PropertyChanged -= MarkerUpdated;

            var currentCanEditMap = _mapModel.CanEditMap;
            _mapModel.CanEditMap = false;
            _mapModel.CanDragMap = true;
            _mapModel.SearchString = null;

            // The index is captured now because the marker list changes after the background
            // lookup.
            var markerIndex = _mapModel.Markers.IndexOf(marker);

            Task.Run(async () =>
            {
                var connectingRoute = await _routeService.GetConnectingRouteOnRemovingMarker(_mapModel, marker);

                _applicationService.Invoke(() =>
                {
                    // This removes the marker's outbound and inbound routes. When the service
                    // returns a route bridging the marker's neighbours, it fills the gap.
                    RemoveRoutesFromMarker(markerIndex, out var removedRoutes, connectingRoute);

                    _mapModel.Markers.RemoveAt(markerIndex);
                    _mapUIService.RemoveMarker(marker.MarkerNum.ToString());

                    SyncSubsequentMarkers(marker);

                    DrawRoutes(_mapModel);
                    RouteUpdated?.Invoke(this, new RouteUpdatedEventArgs(removedRoutes, null));
                    _mapModel.CanEditMap = currentCanEditMap;

                    // If deleted marker was current selected one, select previous marker
                    if (marker.IsSelected && _mapModel.Markers.Any())
                    {
                        // Selection falls back to the marker before the removed one, or to the
                        // first marker when index 0 was removed.
                        SelectMarker(_mapModel.Markers.ElementAtOrDefault(Math.Max(markerIndex - 1, 0)));
                    }
                });
            });
        }

        /// <summary>
        /// Reset the map.
        /// </summary>
        public void ResetMap()
        {
            // Event removed so that methods which interact with the generic CollectionChanged events aren't fired
            foreach (var mapModelMarker in _mapModel.Markers)
            {
                mapModelMarker.PropertyChanged -= MarkerUpdated;
            }

            _mapModel.Markers.Clear();
            _mapModel.Routes.Clear();
            _mapUIService.ClearAll();
        }

        /// <inheritdoc />
        public void ResetMapModel(IMapModel mapModel)
        {
            // The old model is cleared and unhooked before being replaced, so its markers no
            // longer call back into this service.
            ResetMap();
            _mapModel = mapModel;
        }

        /// <summary>
        /// Selects the specified marker.
        /// </summary>
        public void SelectMarker(Marker marker)
        {
            foreach (var selectedMarker in _mapModel.Markers.Where(x => x.IsSelected && x != marker))
            {
                selectedMarker.IsSelected = false;
            }

            // IsSelected is set only when it is currently false, which avoids a redundant
            // PropertyChanged that would re-enter SelectMarker via MarkerUpdated.
            if (marker?.IsSelected == false)
            {
                marker.IsSelected = true;
            }
        }

        /// <inheritdoc />
        public void SetFocus()
        {
            _mapUIService.SetFocus();
        }

        /// <inheritdoc />
        public void SetMapPosition(Geodetic location)
        {
            _mapUIService.SetMapPosition(location);
        }

        /// <inheritdoc />
        public void SetMapRotation(double rotation)
        {
            _mapUIService.SetMapRotation(rotation);
        }

        /// <summary>Sets the map position to the given location</summary>
        /// <returns>True if the search result is valid</returns>
        public async Task<bool> SetMapPosition(SearchResult searchResult)
        {
            // Not a valid search result
            if (string.IsNullOrWhiteSpace(searchResult?.Id))
            {
                return false;
            }

            // Geo coordinates were not provided so just get the location and set that
            if (searchResult.Location == null)
            {
                searchResult = await _searchService.GetSearchLocation(_mapModel.SearchProvider, searchResult.Id);
            }

            // Lets try to set the current location to the search result and increase the zoom
            if (searchResult.Location != null)
            {
                _mapModel.SetCurrentPosition(new Geodetic(searchResult.Location.Value), false);
                // A search jump always zooms to level 15, whatever the current zoom.
                _mapModel.Zoom = DefaultLocationChangeZoom;
                return true;
            }

            return false;
        }

        /// <inheritdoc />
        public void UpdateMapType()
        {
            _mapUIService.UpdateMapType(_mapModel.MapProvider, _mapModel.MapMode);
        }

        /// <inheritdoc />
        public void UpdateMarkerOverlay(Guid tag, MarkerOverlayPosition position, string colorCode)
        {
            _applicationService.Invoke(() =>
            {
                _mapUIService.DrawMarkerOverlay(tag, position, colorCode);
            });
        }

        /// <inheritdoc />
        public void UpdateMarkersOverlay(Guid tag, IEnumerable<MarkerOverlayPosition> positions, string colorCode)
        {
            _applicationService.Invoke(() =>
            {
                _mapUIService.DrawMarkersOverlay(tag, positions, colorCode);
            });
        }

        /// <inheritdoc />
        public void UpdateRouteOverlay(Guid tag, IEnumerable<Geodetic> positions, string colorCode)
        {
            _applicationService.Invoke(() =>
            {
                _mapUIService.DrawRouteOverlay(tag, positions, colorCode);
            });
        }

        /// <summary>
        /// Recalculates the routes connected to the specified marker.
        /// </summary>
        public void UpdateRoutes(Marker marker)
        {
            var markerIndex = Math.Max(0, marker.MarkerID - 1);
            Task.Run(async () =>
            {
                var newRoutes = await _routeService.GetRoutesConnectedToMarker(_mapModel, marker);

                _applicationService.Invoke(() =>
                {
                    var removedRoutes = new List<Route>();

                    // Element 0 is the inbound route and element 1 the outbound route. A null
                    // entry leaves the existing route in place.
                    var previousRoute = newRoutes.ElementAtOrDefault(0);
                    if (previousRoute != null)
                    {
                        removedRoutes.Add(_mapModel.Routes[markerIndex - 1]);

                        _mapModel.Routes.RemoveAt(markerIndex - 1);
                        _mapModel.Routes.Insert(markerIndex - 1, previousRoute);
                    }

                    var nextRoute = newRoutes.ElementAtOrDefault(1);
                    if (nextRoute != null)
                    {
                        removedRoutes.Add(_mapModel.Routes[markerIndex]);

                        _mapModel.Routes.RemoveAt(markerIndex);
                        _mapModel.Routes.Insert(markerIndex, nextRoute);
                    }

                    DrawRoutes(_mapModel);
                    RouteUpdated?.Invoke(this, new RouteUpdatedEventArgs(removedRoutes, new[] { previousRoute, nextRoute }.Where(x => x != null)));
                });
            });
        }

        /// <inheritdoc />
        public void ZoomAndCenter(IEnumerable<Geodetic> positions, double padding)
        {
            _mapUIService.ZoomAndCenter(positions, padding);
        }

        /// <inheritdoc />
        public void ZoomAndCenterMarkers()
        {
            _mapUIService.ZoomAndCenterMarkers();
        }

        /// <summary>
        /// Changes the zoom level of the map by one level (going in).
        /// </summary>
        public void ZoomIn()
        {
            // Zoom goes up by one but never past MaxZoom. A value already above the maximum is
            // pulled back to MaxZoom.
            _mapModel.Zoom = _mapModel.Zoom < _mapModel.MaxZoom ? _mapModel.Zoom + 1 : _mapModel.MaxZoom;
        }

        /// <summary>
        /// Changes the zoom level of the map by one level (going out).
        /// </summary>
        public void ZoomOut()
        {
            _mapModel.Zoom = _mapModel.Zoom > _mapModel.MinZoom ? _mapModel.Zoom - 1 : _mapModel.MinZoom;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Updates the elevation using the current providers.
        /// </summary>
        private async Task<Geodetic> ApplyElevation(Geodetic location)
        {
            var elevation = await GetElevationAsync(location);
            // When no elevation is available (for example when the provider is None), the location
            // is returned unchanged.
            return elevation.HasValue ? location.SetAltitude(elevation.Value) : location;
        }

        /// <summary>
        /// Draws the routes for the specified routing model.
        /// </summary>
        private void DrawRoutes(IMapModel mapModel)
        {
            _applicationService.Invoke(() =>
            {
                _mapUIService.ClearAllRoutes();

                // Existing route lines are cleared even when there are no routes, so removing the
                // last route also erases it from the map.
                if (!mapModel.Routes.Any())
                {
                    return;
                }

                // Draw routes in a single call
                var routePositions = new List<Geodetic>();
                foreach (var mapModelRoute in mapModel.Routes)
                {
                    routePositions.AddRange(mapModelRoute.Positions);
                }

                if (routePositions.Count > 1)
                {
                    _mapUIService.DrawRoute(routePositions);
                }
            });
        }

        /// <summary>
        /// Builds the routes and inserts those into map model that connects the marker
        /// that is before or after the marker at the specific index.
        /// </summary>
        /// <param name="markerIndex">The index of the markers</param>
        /// <param name="newRoutes">The new routes</param>
        private void InsertRoutesForMarker(int markerIndex, Route[] newRoutes)
        {
            var previousRoute = newRoutes.ElementAtOrDefault(0);
            if (previousRoute != null)
            {
                // When markerIndex is 0 there is no earlier marker, so element 0 is expected to be
                // null.
                _mapModel.Routes.Insert(markerIndex - 1, previousRoute);
            }

            var nextRoute = newRoutes.ElementAtOrDefault(1);
            if (nextRoute != null)
            {
                _mapModel.Routes.Insert(markerIndex, nextRoute);
            }
        }

        /// <summary>
        /// Remove routes that connects the marker at the specific index, and the marker
        /// that is either before or after the previous marker.
        /// </summary>
        /// <param name="markerIndex">The index of the marker in question.</param>
        /// <param name="removedRoutes">The removed routes, empty if none.</param>
        /// <param name="connectingRoute">The current connecting route, if exists.</param>
        private void RemoveRoutesFromMarker(int markerIndex, out List<Route> removedRoutes, Route connectingRoute = null)
        {
            removedRoutes = new List<Route>();

            if (_mapModel.TrajectoryMode == TrajectoryMode.DefinedLap)
            {
                return;
            }

            // The outbound route is removed first, so that the inbound route at markerIndex-1
            // keeps its index.
            if (markerIndex < _mapModel.Routes.Count)
            {
                removedRoutes.Add(_mapModel.Routes[markerIndex]);
                _mapModel.Routes.RemoveAt(markerIndex);
            }

            var routeIndex = markerIndex - 1;
            if (routeIndex >= 0 && routeIndex < _mapModel.Routes.Count)
            {
                removedRoutes.Add(_mapModel.Routes[markerIndex - 1]);
                _mapModel.Routes.RemoveAt(markerIndex - 1);

                if (connectingRoute != null)
                {
                    _mapModel.Routes.Insert(markerIndex - 1, connectingRoute);
                }
            }
        }

        /// <summary>
        /// Sync all the id tags of the markers in the marker collection
        /// , not used in a defined lap (no lap numbers).
        /// </summary>
        /// <param name="startingMarkerID">The starting marker index position, defaults to 1.</param>
        private void SyncAllMarkerIDs(int startingMarkerID = 1)
        {
            if (_mapModel.TrajectoryMode == TrajectoryMode.DefinedLap)
            {
                return;
            }

            // Each marker's ID is rewritten as its 1-based position, starting at startingMarkerID.
            // Markers before that ID keep their values.
            for (int i = startingMarkerID; i <= _mapModel.Markers.Count; i++)
            {
                var marker = _mapModel.Markers[i - 1];
                marker.MarkerID = i;
                marker.Name = MarkersHelper.GenerateMarkerName(i, _mapModel.DefaultWPName);
            }
        }

        /// <summary>
        /// Synchronises the marker positions of markers that are in an affected route, with optional position change.
        /// </summary>
        /// <param name="marker">The marker to synchronise.</param>
        /// <param name="positionUpdated">If true, the last marker position is to be updated.</param>
        private void SyncMarker(Marker marker, bool positionUpdated = false)
        {
            _applicationService.Invoke(() =>
            {
                _mapUIService.SyncMarker(marker, positionUpdated);
            });
        }

        /// <summary>
        /// Sync all the markers and routes in the collection from the marker in the argument
        /// onwards.
        /// </summary>
        /// <param name="marker">The starting marker (and routes)</param>
        private void SyncSubsequentMarkers(Marker marker)
        {
            SyncAllMarkerIDs(marker.MarkerID);

            _mapModel.Markers.Where(m => m.MarkerID >= marker.MarkerID).ToList().ForEach(m =>
            {
                SyncMarker(m);
            });
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Called when a property changes in a marker.
        /// </summary>
        private void MarkerUpdated(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is Marker marker))
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(Marker.IsSelected):
                    if (marker.IsSelected)
                    {
                        SelectMarker(marker);
                    }

                    return;
                case nameof(Marker.Location):
                    // A location change redraws the marker and also updates its last position.
                    SyncMarker(marker, e.PropertyName == nameof(Marker.Location));
                    return;
            }
        }
        #endregion

        internal Marker CreateMarker(Geodetic position, int id = 0)
        {
            if (id <= 0)
            {
                id = MarkersHelper.GenerateMarkerID(_mapModel.TrajectoryMode, _mapModel.Markers);
            }

            var marker = new Marker(id)
            {
                Location = position,
                Name = MarkersHelper.GenerateMarkerName(id, _mapModel.DefaultWPName)
            };

            if (_mapModel.TrajectoryMode == TrajectoryMode.DefinedLap)
            {
                // A defined lap marker has ID 0, which AddMarker maps to list index 0. Its name
                // was still generated from the nonzero ID.
                marker.MarkerID = 0;
            }

            return marker;
        }
    }
}
