using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Melmevo.Core.Updater;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The updater opened for one product (an extension the program can install or update): it
    /// lists what the update catalogue has newer than the installed assembly (none: not installed
    /// yet) and the given plug-ins. Settings updates are installed by the program's own logic.
    /// </summary>
    public partial class UpdaterWindow
    {
        private readonly List<PluginSettingInstallationEntity> settingsUpdates;

        public UpdaterWindow(CheckForUpdates.Product product, Assembly assembly, string title, List<IUpdaterCompatiblePlugin> compatiblePlugins, Action shuttingDown)
            : this(FindUpdates(product, assembly, title, compatiblePlugins), new List<PluginSettingInstallationEntity>(), new List<OfflineHelpContentInstallationEntity>(), shuttingDown)
        {
        }

        public UpdaterWindow(CheckForUpdates.Product product, string title, Action shuttingDown)
            : this(product, null, title, new List<IUpdaterCompatiblePlugin>(), shuttingDown)
        {
        }

        /// <summary>
        /// Installs a downloaded settings update (its LocalPath set); true when it was installed.
        /// Without it the settings updates are not downloaded.
        /// </summary>
        public Func<PluginSettingInstallationEntity, bool> SettingsInstallationLogic { get; set; }

        /// <summary>Downloads each settings update to the temporary folder and hands it to <see cref="SettingsInstallationLogic"/>.</summary>
        private void InstallSettingsUpdates()
        {
            if (SettingsInstallationLogic == null)
            {
                return;
            }

            foreach (var entity in settingsUpdates.Where(c => string.IsNullOrEmpty(c.LocalPath) && !string.IsNullOrEmpty(c.DownloadUrl)))
            {
                string target = Path.Combine(Path.GetTempPath(), Path.GetFileName(entity.DownloadUrl));
                try
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadFile(entity.DownloadUrl, target);
                    }
                }
                catch (WebException)
                {
                    continue;
                }

                entity.LocalPath = target;
                SettingsInstallationLogic(entity);
            }
        }

        /// <summary>The catalogue's updates of the product (under the assembly's name, else the title) and of the plug-ins.</summary>
        private static List<SoftwareAndPluginInstallationEntity> FindUpdates(CheckForUpdates.Product product, Assembly assembly, string title, List<IUpdaterCompatiblePlugin> compatiblePlugins)
        {
            Version installed = assembly == null ? new Version(0, 0)
                : new Version(FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion.Replace("*", "0"));
            var plugins = new List<IUpdaterCompatiblePlugin>(compatiblePlugins ?? new List<IUpdaterCompatiblePlugin>())
            {
                new InstalledPlugin { PluginID = assembly?.GetName().Name ?? title, Title = title, Version = installed },
            };
            var found = new List<SoftwareAndPluginInstallationEntity>();
            using (var done = new ManualResetEventSlim())
            {
                new SoftwareUpdateChecker(product.ToString(), new Version(int.MaxValue, 0), title, plugins)
                    .CheckUpdatesAsync((software, settings, help) => { found.AddRange(software); done.Set(); }, string.Empty);
                done.Wait();
            }

            return found;
        }
    }
}
