namespace Melmevo.VBoxFileProcessor.YawRateRotPlugin.Properties
{
    using System.Resources;

    /// <summary>
    /// The plug-in's texts, looked up in the current UI culture.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager Manager = new ResourceManager("Melmevo.VBoxFileProcessor.YawRateRotPlugin.Properties.Resources", typeof(Resources).Assembly);

        internal static string PluginTitle => Manager.GetString("PluginTitle");

        internal static string PluginDescription => Manager.GetString("PluginDescription");

        internal static string OutputChannelName => Manager.GetString("OutputChannelName");
    }
}
