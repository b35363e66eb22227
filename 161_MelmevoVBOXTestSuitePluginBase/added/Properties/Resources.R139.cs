namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    // The column caption the R139 plug-in's runs take from the base.
    public partial class Resources
    {
        public static string StartSpeed => ResourceManager.GetString("StartSpeed", Culture);
    }
}
