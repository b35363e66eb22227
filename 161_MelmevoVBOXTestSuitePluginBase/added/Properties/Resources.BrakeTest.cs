namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    // The caption of the smoothed longitudinal acceleration channel that the brake test adds, and the
    // message of its session data view's status check.
    public partial class Resources
    {
        public static string ValidationRuleFixedReifTolerance_NoStatus => ResourceManager.GetString("ValidationRuleFixedReifTolerance_NoStatus", Culture);

        public static string LongitudinalAccelerationShortName => ResourceManager.GetString("LongitudinalAccelerationShortName", Culture);
    }
}
