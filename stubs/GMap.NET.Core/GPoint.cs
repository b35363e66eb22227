// Stand-in for GMap.NET (not served): a point in whole pixels.
namespace GMap.NET
{
    public struct GPoint
    {
        public GPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public long X { get; set; }

        public long Y { get; set; }
    }
}
