namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    // The captions and messages of the base that the coastdown plug-ins name.
    public partial class Resources
    {
        public static string AverageRun => ResourceManager.GetString("AverageRun", Culture);

        public static string ChannelMissing_ValidationMessage => ResourceManager.GetString("ChannelMissing_ValidationMessage", Culture);

        public static string DeviationAngle => ResourceManager.GetString("DeviationAngle", Culture);

        public static string Direction => ResourceManager.GetString("Direction", Culture);

        public static string EastDirectionGradient => ResourceManager.GetString("EastDirectionGradient", Culture);

        public static string NotOK => ResourceManager.GetString("NotOK", Culture);

        public static string OK => ResourceManager.GetString("OK", Culture);

        public static string StartSpeedValidation => ResourceManager.GetString("StartSpeedValidation", Culture);

        public static string WestDirectionGradient => ResourceManager.GetString("WestDirectionGradient", Culture);

        public static string WindDirectionChannelMandatory => ResourceManager.GetString("WindDirectionChannelMandatory", Culture);

        public static string WindDirectionSpeedValidation => ResourceManager.GetString("WindDirectionSpeedValidation", Culture);

        public static string WindSpeedChannelMandatory => ResourceManager.GetString("WindSpeedChannelMandatory", Culture);
    }
}
