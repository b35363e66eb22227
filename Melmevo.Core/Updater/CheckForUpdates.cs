using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Melmevo.Core.Updater
{
    /// <summary>
    /// Asks the update catalogue (<see cref="SoftwareUpdateChecker.UpdateCatalogueUrl"/>) whether a
    /// newer version of one product (an extension the program can import) is available.
    /// </summary>
    public class CheckForUpdates
    {
        private readonly Product product;
        private readonly Assembly assembly;
        private readonly string title;

        public CheckForUpdates(Product product, Assembly assembly, string title)
        {
            this.product = product;
            this.assembly = assembly;
            this.title = title;
        }

        public CheckForUpdates(Product product, string title)
            : this(product, null, title)
        {
        }

        /// <summary>The kinds of product the catalogue lists.</summary>
        public enum Product
        {
            ImportablePlugin,

            /// <summary>The SatGen program itself (148): the catalogue entry is the program, the assembly its own.</summary>
            SatGenX,
        }

        /// <summary>
        /// The catalogue's answer; an extension not installed yet (no assembly) counts as version 0.
        /// </summary>
        public Task<Result> GetAsync()
        {
            Version installed = this.assembly == null ? new Version(0, 0)
                : new Version(FileVersionInfo.GetVersionInfo(this.assembly.Location).ProductVersion.Replace("*", "0"));
            string id = this.assembly?.GetName().Name ?? this.title;
            var plugin = new InstalledPlugin { PluginID = id, Title = this.title, Version = installed };
            var completion = new TaskCompletionSource<Result>();
            if (this.product == Product.ImportablePlugin)
            {
                new SoftwareUpdateChecker(this.product.ToString(), new Version(int.MaxValue, 0), this.title, new List<IUpdaterCompatiblePlugin> { plugin })
                    .CheckUpdatesAsync((software, settings, help) => completion.SetResult(new Result(software.Where(c => c.IsPlugin).Select(c => new AppOrPlugin(c.Id, c.LatestVersion.ToString())).ToList())), string.Empty);
            }
            else
            {
                // A program is checked under its product name against its own version, with its settings and help.
                new SoftwareUpdateChecker(this.product.ToString(), installed, this.title, new List<IUpdaterCompatiblePlugin>())
                    .CheckUpdatesAsync((software, settings, help) => completion.SetResult(new Result(software, settings, help)), string.Empty);
            }

            return completion.Task;
        }

        /// <summary>The newer versions found; nothing to do when there are none.</summary>
        public class Result
        {
            public Result(List<AppOrPlugin> appAndPlugins)
            {
                this.AppAndPlugins = appAndPlugins;
                this.Software = new List<SoftwareAndPluginInstallationEntity>();
                this.Settings = new List<PluginSettingInstallationEntity>();
                this.HelpPages = new List<OfflineHelpContentInstallationEntity>();
            }

            /// <summary>
            /// A program's result: its updates, settings and help pages to install. Without an answer (null
            /// updates: offline, or the check failed) the result is empty and has an error.
            /// </summary>
            public Result(List<SoftwareAndPluginInstallationEntity> software, List<PluginSettingInstallationEntity> settings, List<OfflineHelpContentInstallationEntity> helpPages)
            {
                this.HasError = software == null;
                this.Software = software ?? new List<SoftwareAndPluginInstallationEntity>();
                this.Settings = settings ?? new List<PluginSettingInstallationEntity>();
                this.HelpPages = helpPages ?? new List<OfflineHelpContentInstallationEntity>();
                this.AppAndPlugins = this.Software.Select(c => new AppOrPlugin(c.Id, c.LatestVersion?.ToString())).ToList();
            }

            /// <summary>The updates to install, as the updater window takes them.</summary>
            public List<SoftwareAndPluginInstallationEntity> Software { get; }

            public List<PluginSettingInstallationEntity> Settings { get; }

            public List<OfflineHelpContentInstallationEntity> HelpPages { get; }

            /// <summary>Whether the check gave no answer.</summary>
            public bool HasError { get; }

            public List<AppOrPlugin> AppAndPlugins { get; }

            public bool NothingToDo => this.AppAndPlugins.Count == 0;
        }

        /// <summary>One product of the result and the version the catalogue has.</summary>
        public class AppOrPlugin
        {
            public AppOrPlugin(string id, string availableVersion)
            {
                this.Id = id;
                this.AvailableVersion = availableVersion;
            }

            public string Id { get; }

            public string AvailableVersion { get; }
        }
    }
}
