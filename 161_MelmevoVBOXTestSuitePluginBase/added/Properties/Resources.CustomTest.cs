namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    public partial class Resources
    {
        public static string DistanceBetweenLines => ResourceManager.GetString("DistanceBetweenLines", Culture);

        public static string SpeedBetweenLines => ResourceManager.GetString("SpeedBetweenLines", Culture);

        public static string TimeBetweenLines => ResourceManager.GetString("TimeBetweenLines", Culture);

        public static string End => ResourceManager.GetString("End", Culture);

        public static string EndOfSession => ResourceManager.GetString("EndOfSession", Culture);

        public static string Immediately => ResourceManager.GetString("Immediately", Culture);

        public static string RibbonGroup_TimeEvents => ResourceManager.GetString("RibbonGroup_TimeEvents", Culture);

        public static string TimeEventType => ResourceManager.GetString("TimeEventType", Culture);
    }
}
