// Stand-in for GMap.NET (not served): the spherical ("web") Mercator projection of 256-pixel
// tiles that the map providers use.
using System;

namespace GMap.NET.Projections
{
    public class MercatorProjection
    {
        public const double EarthRadius = 6378137.0;
        public const int TileSize = 256;
        private const double MinLatitude = -85.05112878;
        private const double MaxLatitude = 85.05112878;

        public static MercatorProjection Instance { get; } = new MercatorProjection();

        /// <summary>Width (and height) of the whole world in pixels at a zoom level.</summary>
        public double MapSize(double zoom)
        {
            return TileSize * Math.Pow(2, zoom);
        }

        /// <summary>Metres on the ground per pixel at a zoom level and latitude (degrees).</summary>
        public double GetGroundResolution(int zoom, double latitude)
        {
            latitude = Math.Max(MinLatitude, Math.Min(MaxLatitude, latitude));
            return Math.Cos(latitude * Math.PI / 180) * 2 * Math.PI * EarthRadius / MapSize(zoom);
        }

        /// <summary>World pixel coordinates of a point at a zoom level (origin top left).</summary>
        public void FromLatLngToPixel(double lat, double lng, double zoom, out double x, out double y)
        {
            lat = Math.Max(MinLatitude, Math.Min(MaxLatitude, lat));
            double size = MapSize(zoom);
            double sinLat = Math.Sin(lat * Math.PI / 180);
            x = (lng + 180) / 360 * size;
            y = (0.5 - Math.Log((1 + sinLat) / (1 - sinLat)) / (4 * Math.PI)) * size;
        }

        public PointLatLng FromPixelToLatLng(double x, double y, double zoom)
        {
            double size = MapSize(zoom);
            double lng = x / size * 360 - 180;
            double n = Math.PI - 2 * Math.PI * y / size;
            double lat = 180 / Math.PI * Math.Atan(Math.Sinh(n));
            return new PointLatLng(lat, lng);
        }
    
        /// <summary>Great-circle (haversine) distance between two points in kilometres.</summary>
        public double GetDistance(PointLatLng p1, PointLatLng p2)
        {
            double lat1 = p1.Lat * Math.PI / 180, lat2 = p2.Lat * Math.PI / 180;
            double dLat = lat2 - lat1;
            double dLng = (p2.Lng - p1.Lng) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return EarthRadius / 1000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
