using System;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// A program or plug-in as the local client catalogue records it: its id, title and installed version.
    /// </summary>
    public class InstalledPlugin : IUpdaterCompatiblePlugin
    {
        public string PluginID { get; set; }

        public string Title { get; set; }

        public Version Version { get; set; }
    }
}
