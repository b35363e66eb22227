namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    public partial class Resources
    {
        public static string DistanceBetweenLines => ResourceManager.GetString("DistanceBetweenLines", Culture);

        public static string SpeedBetweenLines => ResourceManager.GetString("SpeedBetweenLines", Culture);

        public static string TimeBetweenLines => ResourceManager.GetString("TimeBetweenLines", Culture);
    }
}
