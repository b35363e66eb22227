// Stand-in for GMap.NET (not served): a latitude/longitude pair in degrees.
namespace GMap.NET
{
    public struct PointLatLng
    {
        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }

        public double Lat { get; set; }

        public double Lng { get; set; }
    }
}
