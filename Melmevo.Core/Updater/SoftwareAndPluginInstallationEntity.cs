using System;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// A newer version of the program, or of one of its plug-ins, found in the update catalogue.
    /// </summary>
    public class SoftwareAndPluginInstallationEntity
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public Version LatestVersion { get; set; }

        public bool IsPlugin { get; set; }
    }
}
