namespace Melmevo.MapsLibrary.Win.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using GMap.NET;
    using GMap.NET.MapProviders;
    using Melmevo.Geodetics;
    using Melmevo.MapsLibrary.Model;
    using Melmevo.MapsLibrary.Service;
    using GMapControl = GMap.NET.WindowsPresentation.GMapControl;

    /// <summary>
    /// Drives a GMap.NET map control for the map library: positions, zoom, rotation and the
    /// conversions between screen points and geodetic positions go through the control; the
    /// markers, routes and overlays drawn on it are kept here by their tags.
    /// </summary>
    public class GMapNETMapUIService : IMapUIService
    {
        private readonly INetworkService _networkService;
        private readonly IApplicationService _applicationService;
        private readonly Guid _defaultRouteTag = Guid.NewGuid();

        private readonly Dictionary<string, (Geodetic Location, double Rotation)> _markers = new Dictionary<string, (Geodetic, double)>();
        private readonly List<List<Geodetic>> _routes = new List<List<Geodetic>>();
        private readonly Dictionary<Guid, (List<MarkerOverlayPosition> Positions, string ColorCode)> _markerOverlays = new Dictionary<Guid, (List<MarkerOverlayPosition>, string)>();
        private readonly Dictionary<Guid, (List<Geodetic> Points, string ColorCode)> _routeOverlays = new Dictionary<Guid, (List<Geodetic>, string)>();
        private readonly Dictionary<Guid, (Func<object> CreateShape, int? LayerIndex)> _markerOverlayShapes = new Dictionary<Guid, (Func<object>, int?)>();
        private readonly Dictionary<Guid, (string StyleResourceKey, int? LayerIndex)> _routeStyles = new Dictionary<Guid, (string, int?)>();

        private GMapControl _mapControl;
        private double _mapRotation;
        private MapArea _selectedArea;

        public GMapNETMapUIService(INetworkService networkService, IApplicationService applicationService)
        {
            _networkService = networkService;
            _applicationService = applicationService;
        }

        /// <inheritdoc/>
        public event EventHandler<MapTileCacheProgressChangedEventArgs> TileCacheProgressChanged;

        /// <inheritdoc/>
        public event EventHandler<MapAreaSelectedEventArgs> AreaSelected;

        /// <inheritdoc/>
        public void AddMarker(IMapModel mapModel, Marker marker)
        {
            _markers[marker.MarkerID.ToString()] = (marker.Location, 0);
        }

        /// <inheritdoc/>
        public void ClearAll()
        {
            _markers.Clear();
            _routes.Clear();
            _markerOverlays.Clear();
            _routeOverlays.Clear();
        }

        /// <inheritdoc/>
        public void ClearAllRoutes()
        {
            _routes.Clear();
        }

        /// <inheritdoc/>
        public void ClearCache()
        {
            var location = _mapControl?.CacheLocation;
            if (!string.IsNullOrEmpty(location) && Directory.Exists(location))
            {
                Directory.Delete(location, true);
            }
        }

        /// <inheritdoc/>
        public void ClearSelectedArea()
        {
            _selectedArea = null;
        }

        /// <inheritdoc/>
        public (double X, double Y) ConvertGeodeticToUIPosition(Geodetic geodetic)
        {
            GPoint point = _mapControl.FromLatLngToLocal(geodetic.ToPointLatLng());
            return (point.X, point.Y);
        }

        /// <inheritdoc/>
        public Geodetic ConvertUIPositionToGeodetic(double x, double y)
        {
            return _mapControl.FromLocalToLatLng((int)x, (int)y).ToGeodetic();
        }

        /// <inheritdoc/>
        public void DrawMarkerOverlay(Guid tag, MarkerOverlayPosition position, string colorCode)
        {
            _markerOverlays[tag] = (new List<MarkerOverlayPosition> { position }, colorCode);
        }

        /// <inheritdoc/>
        public void DrawMarkersOverlay(Guid tag, IEnumerable<MarkerOverlayPosition> positions, string colorCode)
        {
            _markerOverlays[tag] = (positions?.ToList() ?? new List<MarkerOverlayPosition>(), colorCode);
        }

        /// <inheritdoc/>
        public void DrawRoute(IEnumerable<Geodetic> points)
        {
            _routes.Add(points.ToList());
        }

        /// <inheritdoc/>
        public void DrawRouteOverlay(Guid tag, IEnumerable<Geodetic> points, string colorCode)
        {
            _routeOverlays[tag] = (points?.ToList() ?? new List<Geodetic>(), colorCode);
        }

        /// <inheritdoc/>
        public void GenerateImage(string filename)
        {
            var width = (int)Math.Ceiling(_mapControl.ActualWidth);
            var height = (int)Math.Ceiling(_mapControl.ActualHeight);
            var bitmap = new RenderTargetBitmap(Math.Max(width, 1), Math.Max(height, 1), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(_mapControl);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = File.Create(filename))
            {
                encoder.Save(stream);
            }
        }

        /// <inheritdoc/>
        public Geodetic GetCenterLocation()
        {
            return _mapControl.Position.ToGeodetic();
        }

        /// <inheritdoc/>
        public Guid GetDefaultRouteTag()
        {
            return _defaultRouteTag;
        }

        /// <inheritdoc/>
        public double GetMapRotation()
        {
            return _mapRotation;
        }

        /// <inheritdoc/>
        public double GetMarkerRotation(string markerNumber)
        {
            return _markers.TryGetValue(markerNumber, out var marker) ? marker.Rotation : 0;
        }

        /// <summary>
        /// The map control gives no directions of its own; null makes the route service draw a
        /// straight line between the markers.
        /// </summary>
        public Route GetRoute(Marker fromMarker, Marker toMarker, MapProvider mapProvider, RoutingMode routingMode)
        {
            return null;
        }

        /// <inheritdoc/>
        public void Initialise(object mapControl)
        {
            _mapControl = (GMapControl)mapControl;
            _mapControl.Manager.Mode = _networkService.InternetAvailable() ? AccessMode.ServerAndCache : AccessMode.CacheOnly;
        }

        /// <inheritdoc/>
        public void RefreshMarkers(IMapModel mapModel)
        {
            _markers.Clear();
            foreach (var marker in mapModel.Markers)
            {
                AddMarker(mapModel, marker);
            }
        }

        /// <inheritdoc/>
        public void RegisterMarkerOverlay(Guid tag, Func<object> createShape, int? layerIndex = null)
        {
            _markerOverlayShapes[tag] = (createShape, layerIndex);
        }

        /// <inheritdoc/>
        public void RegisterRouteStyle(Guid? tag, string styleResourceKey, int? layerIndex = null)
        {
            _routeStyles[tag ?? _defaultRouteTag] = (styleResourceKey, layerIndex);
        }

        /// <inheritdoc/>
        public void RemoveMarker(string markerNumber)
        {
            _markers.Remove(markerNumber);
        }

        /// <summary>
        /// Works out the tiles of the area at each zoom level and reports the progress; the tiles
        /// themselves are fetched into the cache by the map control.
        /// </summary>
        public void SaveToCache(MapArea area, MapProvider mapProvider, MapMode mapMode, int minZoom, int maxZoom, CancellationToken cancellationToken)
        {
            var projection = GMapProviders.GoogleMap.Projection;
            for (int zoom = minZoom; zoom <= maxZoom; zoom++)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    TileCacheProgressChanged?.Invoke(this, new MapTileCacheProgressChangedEventArgs(zoom, mapProvider, mapMode, true));
                    return;
                }

                projection.FromLatLngToPixel(area.StartLat, area.StartLng, zoom, out double left, out double top);
                projection.FromLatLngToPixel(area.StartLat - area.HeightLat, area.StartLng + area.WidthLng, zoom, out double right, out double bottom);
                var columns = (int)(Math.Floor(right / GMap.NET.Projections.MercatorProjection.TileSize) - Math.Floor(left / GMap.NET.Projections.MercatorProjection.TileSize)) + 1;
                var rows = (int)(Math.Floor(bottom / GMap.NET.Projections.MercatorProjection.TileSize) - Math.Floor(top / GMap.NET.Projections.MercatorProjection.TileSize)) + 1;
                var total = columns * rows;
                TileCacheProgressChanged?.Invoke(this, new MapTileCacheProgressChangedEventArgs(zoom, mapProvider, mapMode, total, total, 100.0 * (zoom - minZoom + 1) / (maxZoom - minZoom + 1)));
            }

            TileCacheProgressChanged?.Invoke(this, new MapTileCacheProgressChangedEventArgs(maxZoom, mapProvider, mapMode, false));
        }

        /// <inheritdoc/>
        public void SetFocus()
        {
            _mapControl?.Focus();
        }

        /// <inheritdoc/>
        public void SetMapPosition(Geodetic location)
        {
            _mapControl.Position = location.ToPointLatLng();
        }

        /// <inheritdoc/>
        public void SetMapRotation(double rotation)
        {
            _mapRotation = rotation;
            if (_mapControl != null)
            {
                _mapControl.RenderTransformOrigin = new Point(0.5, 0.5);
                _mapControl.RenderTransform = new RotateTransform(-rotation);
            }
        }

        /// <inheritdoc/>
        public void SyncMarker(Marker marker, bool positionUpdated = false)
        {
            if (marker == null)
            {
                return;
            }

            var key = marker.MarkerID.ToString();
            var rotation = _markers.TryGetValue(key, out var drawn) ? drawn.Rotation : 0;
            _markers[key] = (marker.Location, rotation);
        }

        /// <inheritdoc/>
        public void UpdateMapType(MapProvider mapProvider, MapMode mapMode)
        {
            if (_mapControl == null)
            {
                return;
            }

            _mapControl.MapProvider = (mapProvider, mapMode) switch
            {
                (MapProvider.Azure, MapMode.Satellite) => GMapProviders.AzureSatelliteMap,
                (MapProvider.Azure, MapMode.Hybrid) => GMapProviders.AzureHybridMap,
                (MapProvider.Azure, _) => GMapProviders.AzureMap,
                (MapProvider.AMap, MapMode.Satellite) => GMapProviders.AMapSatelliteMap,
                (MapProvider.AMap, MapMode.Hybrid) => GMapProviders.AMapHybridMap,
                (MapProvider.AMap, _) => GMapProviders.AMap,
                (_, MapMode.Satellite) => GMapProviders.GoogleSatelliteMap,
                (_, MapMode.Hybrid) => GMapProviders.GoogleHybridMap,
                _ => GMapProviders.GoogleMap,
            };
        }

        /// <inheritdoc/>
        public void UpdateMarkerPosition(string markerNumber, Geodetic location, double? rotation)
        {
            var previous = _markers.TryGetValue(markerNumber, out var drawn) ? drawn.Rotation : 0;
            _markers[markerNumber] = (location, rotation ?? previous);
        }

        /// <inheritdoc/>
        public void ZoomAndCenter(IEnumerable<Geodetic> points, double padding)
        {
            var list = points?.Select(x => x.ToPointLatLng()).ToList();
            if (list == null || list.Count == 0 || _mapControl == null)
            {
                return;
            }

            double top = list.Max(x => x.Lat) + padding;
            double bottom = list.Min(x => x.Lat) - padding;
            double left = list.Min(x => x.Lng) - padding;
            double right = list.Max(x => x.Lng) + padding;
            var rect = RectLatLng.FromLTRB(left, top, right, bottom);
            _mapControl.Position = rect.LocationMiddle;
            _mapControl.SetZoomToFitRect(rect);
        }

        /// <inheritdoc/>
        public void ZoomAndCenterMarkers()
        {
            ZoomAndCenter(_markers.Values.Select(x => x.Location), 0);
        }
    }
}
