namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    // The caption of the smoothed longitudinal acceleration channel that the brake test adds.
    public partial class Resources
    {
        public static string LongitudinalAccelerationShortName => ResourceManager.GetString("LongitudinalAccelerationShortName", Culture);
    }
}
