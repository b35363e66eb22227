// Stand-in for GMap.NET (not served): the shared map settings.
namespace GMap.NET
{
    public class GMaps
    {
        public static GMaps Instance { get; } = new GMaps();

        public AccessMode Mode { get; set; } = AccessMode.ServerAndCache;
    }
}
