using Melmevo.MapsLibrary.Model;

namespace Melmevo.MapsLibrary.Providers
{
    /// <summary>
    /// The map providers offered by name: the <see cref="MapProvider"/> each one draws with.
    /// </summary>
    public static class MapProviders
    {
        public static MapProvider BingWorldStreetProvider => MapProvider.Bing;

        public static MapProvider BingWorldHybridProvider => MapProvider.BingHybrid;

        public static MapProvider OpenStreetMapProvider => MapProvider.OpenStreet;

        public static MapProvider OpenCycleMapProvider => MapProvider.OpenCycle;
    }
}
