using System.Collections.Generic;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// What one update check found: the program's and plug-ins' updates, the plug-in settings and
    /// the offline help content to install, and whether the release notes are new to this user.
    /// </summary>
    public class SoftwareUpdateInfo
    {
        public List<SoftwareAndPluginInstallationEntity> SoftwareUpdateResult { get; set; } = new List<SoftwareAndPluginInstallationEntity>();

        public List<PluginSettingInstallationEntity> SettingsUpdateResult { get; set; } = new List<PluginSettingInstallationEntity>();

        public List<OfflineHelpContentInstallationEntity> HelpContentUpdateResult { get; set; } = new List<OfflineHelpContentInstallationEntity>();

        public bool HasNewReleaseNotes { get; set; }
    }
}
