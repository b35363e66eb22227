namespace Melmevo.VBOXTestSuite.PluginBase.Properties
{
    public partial class Resources
    {
        public static string ChannelsNotAvailableForTestValidationMessage => ResourceManager.GetString("ChannelsNotAvailableForTestValidationMessage", Culture);
    }
}
