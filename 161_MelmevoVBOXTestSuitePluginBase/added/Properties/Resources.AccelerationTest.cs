namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    public partial class Resources
    {
        public static string AvgAccel => ResourceManager.GetString("AvgAccel", Culture);
        public static string EndSpeed => ResourceManager.GetString("EndSpeed", Culture);
    }
}
