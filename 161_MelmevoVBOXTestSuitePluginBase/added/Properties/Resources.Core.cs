namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    public partial class Resources
    {
        public static string Calculated => ResourceManager.GetString("Calculated", Culture);
    }
}
