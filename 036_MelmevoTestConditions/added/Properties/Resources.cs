using System.Globalization;
using System.Resources;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Strings of the test conditions (channel names, mining model names, enum descriptions), read from
    /// Properties/Resources.resx in the current UI culture.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("Melmevo.TestConditions.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string AccelerationUnit_G => ResourceManager.GetString("AccelerationUnit_G", resourceCulture);
        internal static string BridgestoneCorrectionMaximumSpeedExceeded => ResourceManager.GetString("BridgestoneCorrectionMaximumSpeedExceeded", resourceCulture);
        internal static string Bias => ResourceManager.GetString("Bias", resourceCulture);
        internal static string Dozer => ResourceManager.GetString("Dozer", resourceCulture);
        internal static string Dump => ResourceManager.GetString("Dump", resourceCulture);
        internal static string Grader => ResourceManager.GetString("Grader", resourceCulture);
        internal static string LateralAcceleration => ResourceManager.GetString("LateralAcceleration", resourceCulture);
        internal static string Loader => ResourceManager.GetString("Loader", resourceCulture);
        internal static string LongitudinalAcceleration => ResourceManager.GetString("LongitudinalAcceleration", resourceCulture);
        internal static string MovingAverageExtraAxleTxPH => ResourceManager.GetString("MovingAverageExtraAxleTxPH", resourceCulture);
        internal static string MovingAverageFrontAxleTxPH => ResourceManager.GetString("MovingAverageFrontAxleTxPH", resourceCulture);
        internal static string MovingAverageRearAxleTxPH => ResourceManager.GetString("MovingAverageRearAxleTxPH", resourceCulture);
        internal static string Other => ResourceManager.GetString("Other", resourceCulture);
        internal static string Radial => ResourceManager.GetString("Radial", resourceCulture);
        internal static string Scraper => ResourceManager.GetString("Scraper", resourceCulture);
        internal static string ValidationError => ResourceManager.GetString("ValidationError", resourceCulture);
        internal static string WaterTruck => ResourceManager.GetString("WaterTruck", resourceCulture);
    }
}
