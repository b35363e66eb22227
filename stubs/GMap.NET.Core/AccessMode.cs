// Stand-in for GMap.NET (not served): where map tiles are taken from.
namespace GMap.NET
{
    public enum AccessMode
    {
        ServerOnly,
        ServerAndCache,
        CacheOnly,
    }
}
