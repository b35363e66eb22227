using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core.Updater;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Lists the updates that the update check found and lets the user choose whether updates are
    /// checked for automatically.
    /// </summary>
    public class UpdaterWindow : Window
    {
        private readonly CheckBox automaticCheck = new CheckBox { Content = "Check for updates automatically", IsChecked = true, Margin = new Thickness(0, 10, 0, 10) };

        public UpdaterWindow(List<SoftwareAndPluginInstallationEntity> mainUpdates, List<PluginSettingInstallationEntity> settingsUpdates, List<OfflineHelpContentInstallationEntity> documentUpdates, Action shuttingDown = null)
        {
            Title = "Software updates";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var list = new StackPanel();
            var close = new Button { Content = "Close", MinWidth = 75, HorizontalAlignment = HorizontalAlignment.Right };
            close.Click += (s, e) => Close();
            Content = new StackPanel { Margin = new Thickness(10), Children = { list, automaticCheck, close } };
            // The version is written when shown, after the caller's initialiser has set DisplayCurrentVersionRevision.
            Loaded += (s, e) =>
            {
                foreach (var update in mainUpdates)
                    list.Children.Add(new CheckBox { Content = update.Title + " " + update.LatestVersion.ToString(DisplayCurrentVersionRevision ? 4 : 3), IsChecked = UpdatesPreChecked });
            };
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
