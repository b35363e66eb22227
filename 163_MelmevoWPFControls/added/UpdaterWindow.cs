using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core.Updater;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Lists the updates that the update check found, downloads the ones ticked and lets the user
    /// choose whether updates are checked for automatically.
    /// </summary>
    public partial class UpdaterWindow : Window
    {
        private readonly CheckBox automaticCheck = new CheckBox { Content = "Check for updates automatically", IsChecked = true, Margin = new Thickness(0, 10, 0, 10) };

        private readonly List<SoftwareAndPluginInstallationEntity> mainUpdates;

        /// <summary>The tick box of each update listed, once the window has been shown.</summary>
        private readonly Dictionary<SoftwareAndPluginInstallationEntity, CheckBox> ticks = new Dictionary<SoftwareAndPluginInstallationEntity, CheckBox>();

        public UpdaterWindow(List<SoftwareAndPluginInstallationEntity> mainUpdates, List<PluginSettingInstallationEntity> settingsUpdates, List<OfflineHelpContentInstallationEntity> documentUpdates, Action shuttingDown = null)
        {
            this.mainUpdates = mainUpdates;
            this.settingsUpdates = settingsUpdates ?? new List<PluginSettingInstallationEntity>();
            Title = "Software updates";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var list = new StackPanel();
            var close = new Button { Content = "Close", MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (s, e) => Close();
            var download = new Button { Content = "Download", MinWidth = 75, Margin = new Thickness(0, 0, 10, 0) };
            download.Click += (s, e) =>
            {
                DownloadUpdatesSynchronously();
                DialogResult = true;
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { download, close } };
            Content = new StackPanel { Margin = new Thickness(10), Children = { list, automaticCheck, buttons } };
            // The version is written when shown, after the caller's initialiser has set DisplayCurrentVersionRevision.
            Loaded += (s, e) =>
            {
                foreach (var update in mainUpdates)
                {
                    var tick = new CheckBox { Content = update.Title + " " + update.LatestVersion.ToString(DisplayCurrentVersionRevision ? 4 : 3), IsChecked = UpdatesPreChecked };
                    ticks[update] = tick;
                    list.Children.Add(tick);
                }

                download.Visibility = mainUpdates.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            };
        }

        /// <summary>
        /// Downloads each ticked update from the address its catalogue entry gives, and waits for
        /// them. A window that has not been shown has no tick boxes: it downloads every update it
        /// lists. Afterwards <see cref="UpToDate"/> tells whether every update listed is in place.
        /// </summary>
        public void DownloadUpdatesSynchronously()
        {
            var chosen = ticks.Count == 0 ? mainUpdates : mainUpdates.Where(u => ticks[u].IsChecked == true).ToList();
            foreach (var update in chosen)
            {
                update.DownloadFile();
            }

            InstallSettingsUpdates();

            UpToDate = mainUpdates.All(u => u.LocalPath != null);
        }

        public bool AutomaticShutDown { get; set; }

        /// <summary>Gets or sets whether the updates listed start ticked for installation.</summary>
        public bool UpdatesPreChecked { get; set; }

        /// <summary>Gets or sets whether the program keeps running after installing (plug-in or data updates only).</summary>
        public bool DontShutDownAfterInstall { get; set; }

        /// <summary>Gets or sets whether the software is up to date: nothing left to install.</summary>
        public bool UpToDate { get; set; }

        public bool DisplayCurrentVersionRevision { get; set; }

        public bool CheckForUpdatesAutomatically
        {
            get => automaticCheck.IsChecked == true;
            set => automaticCheck.IsChecked = value;
        }
    }
}
