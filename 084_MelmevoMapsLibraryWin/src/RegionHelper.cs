using Melmevo.MapsLibrary.Model;
using Windows.System.UserProfile;

namespace Melmevo.MapsLibrary.Win
{
    public static class RegionHelper
    {
        /// <summary>
        /// Windows home region setting from the user profile.
        /// </summary>
        public static string GetRegion()
        {
            return GlobalizationPreferences.HomeGeographicRegion;
        }

        /// <summary>
        /// Applies region-specific default settings to the map model. Only sets default values if the model is still
        /// set to its initial default value (i.e., won't override persisted user preferences).
        /// </summary>
        internal static void ApplyRegionSpecificSettings(IMapModel mapModel)
        {
            string region = GetRegion();

            // China region: Use Gaode as default for all providers
            if (region == "CN" || region == "zh-CN")
            {
                // Each provider is switched only while it still holds its stock default, so a
                // saved user choice is kept; the other providers are checked one by one in the
                // same way.
                if (mapModel.MapProvider == MapProvider.GoogleMap) // Still at initial default
                {
                    mapModel.MapProvider = MapProvider.Gaode;
                }
                if (mapModel.SearchProvider == SearchProvider.Bing) // Still at initial default
                {
                    mapModel.SearchProvider = SearchProvider.Gaode;
                }
                if (mapModel.RouteProvider == RouteProvider.Bing) // Still at initial default
                {
                    mapModel.RouteProvider = RouteProvider.Gaode;
                }
                if (mapModel.ElevationProvider == ElevationProvider.Global) // Still at initial default
                {
                    mapModel.ElevationProvider = ElevationProvider.Gaode;
                }
            }
        }
    }
}
