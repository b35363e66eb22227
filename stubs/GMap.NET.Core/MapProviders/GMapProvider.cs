// Stand-in for GMap.NET (not served): a source of map tiles. The stand-in names the source and
// gives its projection; it fetches nothing.
using GMap.NET.Projections;

namespace GMap.NET.MapProviders
{
    public abstract class GMapProvider
    {
        protected GMapProvider(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public MercatorProjection Projection => MercatorProjection.Instance;

        public override string ToString()
        {
            return Name;
        }
    }

    public class NamedMapProvider : GMapProvider
    {
        public NamedMapProvider(string name)
            : base(name)
        {
        }
    }

    public class AzureMapProviderBase : GMapProvider
    {
        public AzureMapProviderBase(string name)
            : base(name)
        {
        }

        /// <summary>The key sent with tile requests to the Azure Maps service.</summary>
        public string SubscriptionKey { get; set; }
    }

    public class GoogleMapProvider : GMapProvider
    {
        private GoogleMapProvider()
            : base("GoogleMap")
        {
        }

        public static GoogleMapProvider Instance { get; } = new GoogleMapProvider();
    }

    public static class GMapProviders
    {
        public static readonly GMapProvider AzureMap = new AzureMapProviderBase("AzureMap");
        public static readonly GMapProvider AzureSatelliteMap = new AzureMapProviderBase("AzureSatelliteMap");
        public static readonly GMapProvider AzureHybridMap = new AzureMapProviderBase("AzureHybridMap");
        public static readonly GMapProvider GoogleMap = GoogleMapProvider.Instance;
        public static readonly GMapProvider GoogleSatelliteMap = new NamedMapProvider("GoogleSatelliteMap");
        public static readonly GMapProvider GoogleHybridMap = new NamedMapProvider("GoogleHybridMap");
        public static readonly GMapProvider GoogleTerrainMap = new NamedMapProvider("GoogleTerrainMap");
        public static readonly GMapProvider AMap = new NamedMapProvider("AMap");
        public static readonly GMapProvider AMapSatelliteMap = new NamedMapProvider("AMapSatelliteMap");
        public static readonly GMapProvider AMapHybridMap = new NamedMapProvider("AMapHybridMap");
    }
}
