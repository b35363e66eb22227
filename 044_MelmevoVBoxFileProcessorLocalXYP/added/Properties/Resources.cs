namespace Melmevo.VBoxFileProcessor.LocalXYPlugin.Properties
{
    using System.Resources;

    /// <summary>
    /// The plug-in's texts, looked up in the current UI culture.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager Manager = new ResourceManager("Melmevo.VBoxFileProcessor.LocalXYPlugin.Properties.Resources", typeof(Resources).Assembly);

        internal static string Title => Manager.GetString("Title");

        internal static string Description => Manager.GetString("Description");

        internal static string XChannelName => Manager.GetString("XChannelName");

        internal static string YChannelName => Manager.GetString("YChannelName");
    }
}
