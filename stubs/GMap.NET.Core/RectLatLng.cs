// Stand-in for GMap.NET (not served): an area between two latitudes and two longitudes.
namespace GMap.NET
{
    public struct RectLatLng
    {
        public RectLatLng(double lat, double lng, double widthLng, double heightLat)
        {
            Lat = lat;
            Lng = lng;
            WidthLng = widthLng;
            HeightLat = heightLat;
        }

        /// <summary>Top (north) latitude.</summary>
        public double Lat { get; }

        /// <summary>Left (west) longitude.</summary>
        public double Lng { get; }

        public double WidthLng { get; }

        public double HeightLat { get; }

        public double Top => Lat;

        public double Left => Lng;

        public double Bottom => Lat - HeightLat;

        public double Right => Lng + WidthLng;

        public PointLatLng LocationMiddle => new PointLatLng(Lat - HeightLat / 2, Lng + WidthLng / 2);

        public static RectLatLng FromLTRB(double leftLng, double topLat, double rightLng, double bottomLat)
        {
            return new RectLatLng(topLat, leftLng, rightLng - leftLng, topLat - bottomLat);
        }
    }
}
