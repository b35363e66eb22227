/*
 * Checks a remote catalogue for newer versions of the running application and shows an update
 * window when any are found. CheckForUpdates stores the settings, flags the check as running,
 * picks the catalogue address and starts the checker with UpdaterCallback as its completion
 * handler. The callback clears the flag, raises FinishedCheckingForUpdates, waits for
 * ApplicationReady, then opens the window on the UI thread and copies back the automatic-check
 * preference. All of this state lives on the one shared instance, so CheckForUpdates must run
 * before the callback reads Settings.
 */
using Melmevo.Core.Updater;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace VTSWifiDataCollector
{
    internal sealed class Update : INotifyPropertyChanged
    {
        /// <summary>
        /// Default catalogue address, used only when no override file exists.
        /// </summary>
        private const string CatalogueUrl = "https://www.vendor.example/Updates/VTS Wifi Data Collector/Catalogue.xml";
        private const string CustomUpdaterUrlFileName = "CustomUpdateUrl.txt";

        // The static readonly instance and private constructor make this class a singleton.
        private static readonly Update instance = new Update();

        private Update()
        {
            
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal event EventHandler<EventArgs> FinishedCheckingForUpdates;
        
        public static Update Instance
        {
            get { return instance; }
        }

        internal bool ApplicationReady { get; set; }

        public bool CheckingForUpdates
        {
            get { return this.checkingForUpdates; }
            // Raising change notification lets bound UI react when the check starts and finishes.
            private set { this.checkingForUpdates = value; this.RaisePropertyChanged("CheckingForUpdates"); }
        }

        /// <summary>
        /// Set on each CheckForUpdates call and written back by the callback when the user changes
        /// the preference.
        /// </summary>
        private ApplicationSettings Settings { get; set; }

        private bool checkingForUpdates;

        internal void CheckForUpdates(ApplicationSettings settings)
        {
            this.Settings = settings;
            // Set our status flags
            Instance.CheckingForUpdates = true;

            // The override file sits in the machine-wide application data folder, so one file
            // redirects the catalogue for every user on the machine.
            var customUpdateLocationFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExampleVendor", "VTS WIFI Data Collector", CustomUpdaterUrlFileName);

            // When the file is present, its whole text becomes the address; otherwise the built-in
            // catalogue is used.
            SoftwareUpdateChecker.UpdateCatalogueUrl = File.Exists(customUpdateLocationFileName)
                ? File.ReadAllText(customUpdateLocationFileName)
                : CatalogueUrl;

            // Get the version number directly from the assembly.
            string appVersion = Assembly.GetEntryAssembly().Location;
            // Wildcard parts of the product version become zero, so a product version of 1.4.*
            // parses as 1.4.0.
            Version appVersionNumber = new Version(FileVersionInfo.GetVersionInfo(appVersion).ProductVersion.Replace("*", "0"));

            // Check for updates.
            var updateChecker = new SoftwareUpdateChecker("VTS WIFI Data Collector", appVersionNumber, Properties.Resources.ApplicationTitle);
            // Completion is reported through UpdaterCallback on the same shared instance.
            updateChecker.CheckUpdatesAsync(Instance.UpdaterCallback, "");
        }

        /// <summary>
        /// Raises the property changed event only once it has been subscribed to.
        /// </summary>
        /// <param name="PropertyName">Name of the property.</param>
        private void RaisePropertyChanged(string PropertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
        }

        /// <summary>
        /// An empty main result list means no window is shown, but the flag is still cleared and
        /// the event still fires.
        /// </summary>
        private void UpdaterCallback(List<SoftwareAndPluginInstallationEntity> mainUpdateResult, List<PluginSettingInstallationEntity> settingsUpdateResult, List<OfflineHelpContentInstallationEntity> documentUpdates)

        {
            // No longer checking for software updates so set our state accordingly.
            Instance.CheckingForUpdates = false;

            if (this.FinishedCheckingForUpdates != null)
                this.FinishedCheckingForUpdates(null, EventArgs.Empty);

            // Do not proceed until the application is ready for potential updates.
            while (!Instance.ApplicationReady)
            {
            }

            // Finished checking for updates and the application window is open.
            if (mainUpdateResult.Count != 0)
            {
                // Dispatcher.Invoke runs the window code on the UI thread and blocks until that
                // code finishes.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    bool softwareUpdate = mainUpdateResult.Any(ur => ur.IsPlugin == false);

                    // Making the main window the owner keeps the dialog above it.
                    var updatesWindow = new UpdaterWindow(mainUpdateResult, settingsUpdateResult, documentUpdates, null)
                    {
                        AutomaticShutDown = true,
                        Owner = Application.Current.MainWindow,
                        DisplayCurrentVersionRevision = false
                    };

                    // ShowDialog blocks here, so the preference below is read only after the user
                    // closes the window.
                    updatesWindow.ShowDialog();

                    // Has the check for updates preference been changed?

                    if (updatesWindow.CheckForUpdatesAutomatically != this.Settings.AutomaticallyCheckForUpdates)
                        this.Settings.AutomaticallyCheckForUpdates = updatesWindow.CheckForUpdatesAutomatically;
                }));
            }
        }
    }
}
