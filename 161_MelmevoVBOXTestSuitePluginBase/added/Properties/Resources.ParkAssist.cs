namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    public partial class Resources
    {
        public static string And => ResourceManager.GetString("And", Culture);

        public static string At => ResourceManager.GetString("At", Culture);

        public static string AtValue => ResourceManager.GetString("AtValue", Culture);

        public static string EntrancePoint => ResourceManager.GetString("EntrancePoint", Culture);

        public static string RibbonGroup_Gate => ResourceManager.GetString("RibbonGroup_Gate", Culture);
    }
}
