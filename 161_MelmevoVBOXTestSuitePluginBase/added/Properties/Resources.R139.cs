namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    // The column caption the R139 plug-in's runs take from the base.
    public partial class Resources
    {
        public static string StartSpeed => ResourceManager.GetString("StartSpeed", Culture);

        // The R139 plug-in's pass/fail column, run status and corridor limit captions.
        public static string PassFail => ResourceManager.GetString("PassFail", Culture);

        public static string RunStatus_Fail => ResourceManager.GetString("RunStatus_Fail", Culture);

        public static string RunStatus_Pass => ResourceManager.GetString("RunStatus_Pass", Culture);

        public static string lower => ResourceManager.GetString("lower", Culture);

        public static string upper => ResourceManager.GetString("upper", Culture);
    }
}
