/*
 * Handles the result of a software update check and tears the view model down. ApplyUpdates shows
 * release notes and pushes the usage log first, then, if automatic checks are on, either opens the
 * updater dialog on the UI thread for program updates or starts a silent chain that installs
 * settings and then offline docs. The chain is driven by completion callbacks: each finished
 * download calls the same method again, which picks the next pending item until none is left, then
 * clears the checking-updates status. The two pending-update fields carry this state between
 * callbacks. Nested SessionInMenu and FileView supply menu items, and the file ends with disposal
 * and the gathering of channels needed in online mode.
 */
using Microsoft.Extensions.DependencyInjection;
using Melmevo.Core;
using Melmevo.Core.ComponentModel;
using Melmevo.Core.MindTouch;
using Melmevo.Core.Updater;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataSource.Can;
using Melmevo.FileRoutines.MelmevoDataFile.File;
using Melmevo.Licensing;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOX.CANReader;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Loading;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Session;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using VBOXTestSuite.Dialogs;
using VBOXTestSuite.Dialogs.ChannelManager;
using VBOXTestSuite.Modules;
using VBOXTestSuite.Online;
using VBOXTestSuite.Persistence;
using Melmevo.WPF.Utilities;
using static Melmevo.Core.Win.Helper;

namespace VBOXTestSuite
{
    public partial class HostWindowViewModel : INotifyPropertyChanged, IRibbonWindowViewModel, IRequiredOnlineChannelsProvider, IDisposable,
        IPluginHostWindowViewModel
    {
        internal static bool USEFILEINONLINEMODE = true;

        /// <summary>
        /// Release notes and the usage-log push happen before the AutoCheckUpdates test, so they
        /// run even when automatic installing is off. A failing push is swallowed so update
        /// handling still goes on.
        /// </summary>
        private void ApplyUpdates(SoftwareUpdateInfo info)
        {
            if (info.HasNewReleaseNotes)
            {
                ShowReleaseNotes(true);
            }
            try
            {
                SoftwareUsageLogger.Instance.Push();
            }
            catch
            {
                //Ignored
            }

            // With automatic checks off this returns before the status test at the end, so any
            // checking-updates text is left in place.
            if (!Properties.Settings.Default.AutoCheckUpdates)
            {
                return;
            }
            var mainUpdateResult = info.SoftwareUpdateResult;
            var settingsUpdateResult = info.SettingsUpdateResult;
            var documentUpdates = info.HelpContentUpdateResult;

            // Program updates take priority: the dialog also gets the settings and doc results, so
            // the silent paths are skipped. Dispatcher.Invoke blocks the calling thread until the
            // modal dialog closes, and only then is the auto-check choice compared and saved, and
            // only if it changed.
            if (mainUpdateResult.Count > 0)
            {
                ApplicationCurrentDispatcher.Invoke(new Action(() =>
                {
                    UpdaterWindow updater = new UpdaterWindow(mainUpdateResult, settingsUpdateResult, documentUpdates, () => VBTSShuttingDownByForce());
                    // The dialog is given the same InstallSettings logic the silent path uses, so
                    // both install settings by the same version rules.
                    updater.SettingsInstallationLogic = InstallSettings;
                    updater.ShowDialog();
                    if (Properties.Settings.Default.AutoCheckUpdates != updater.CheckForUpdatesAutomatically)
                    {
                        Properties.Settings.Default.AutoCheckUpdates = updater.CheckForUpdatesAutomatically;
                        Properties.Settings.Default.Save();
                    }
                }));
            }
            else
            {
                // The docs are stored before the settings chain starts because that chain moves on
                // to the docs when it ends. The returns skip the status clearing below, since each
                // chain clears the status itself at its end.
                if (settingsUpdateResult.Count > 0)
                {
                    offlineDocsToBeInstalledSilently = documentUpdates;
                    settingsUpdateResultToBeInstalledSilently = settingsUpdateResult;
                    DownloadAndInstallSettingsSilently();
                    return;
                }
                else if (documentUpdates.Count > 0)
                {
                    offlineDocsToBeInstalledSilently = documentUpdates;
                    DownloadAndInstallOfflineDocsSilently();
                    return;
                }
            }

            // The status is cleared only if it still shows the checking-updates text, so a message
            // set in the meantime is kept.
            if (StatusMessage == Properties.Resources.CheckingUpdates) { StatusMessage = string.Empty; }
        }
        /// <summary>
        /// Works as a loop spread over download callbacks. Each call starts one download for the
        /// first entity that has a URL but no local path. LocalPath is set before the download
        /// starts, so the next call skips that entity. When none are left, all entities are
        /// installed in one pass. For example, with three downloadable entities there are three
        /// downloads, and the fourth call does the install pass.
        /// </summary>
        private void DownloadAndInstallSettingsSilently()
        {
            if (settingsUpdateResultToBeInstalledSilently != null && settingsUpdateResultToBeInstalledSilently.Count > 0)
            {
                PluginSettingInstallationEntity entity = settingsUpdateResultToBeInstalledSilently.FirstOrDefault(c => string.IsNullOrEmpty(c.LocalPath) && !string.IsNullOrEmpty(c.DownloadUrl));
                if (entity != null)
                {
                    var client = new WebClient();
                    var name = Path.GetFileName(entity.DownloadUrl);
                    // The temp file is named after the last segment of the URL. An existing file
                    // of that name is deleted first so the download writes a fresh copy.
                    var tempDir = Path.Combine(Path.GetTempPath(), name);
                    if (File.Exists(tempDir))
                    {
                        File.Delete(tempDir);
                    }
                    entity.LocalPath = tempDir;
                    client.DownloadFileCompleted += DownloadWebClient_DownloadFileCompleted;
                    client.DownloadFileAsync(new Uri(entity.DownloadUrl), entity.LocalPath);
                }
                else
                {
                    //Install the settings all at once
                    bool isChanged = false;
                    // isChanged is not short-circuited, so every entity is tried. An entity whose
                    // path lacks the settings extension just returns false.
                    foreach (PluginSettingInstallationEntity installationEntity in settingsUpdateResultToBeInstalledSilently)
                    {
                        if (InstallSettings(installationEntity))
                        {
                            isChanged = true;
                        }
                    }
                    if (isChanged)
                    {
                        // The test list is rebuilt on the UI thread because mainWindow is a WPF
                        // window. This happens only when at least one setting was added or
                        // replaced.
                        ApplicationCurrentDispatcher.Invoke(new Action(() =>
                        {
                            ((HostWindow)mainWindow).AddTests(GetCategoryList(false), AvailablePlugins);
                        }));
                    }
                    // Offline docs follow whether or not any setting changed.
                    DownloadAndInstallOfflineDocsSilently();
                }
            }
        }

        /// <summary>
        /// On success the settings chain goes on. If the download was cancelled or failed, the
        /// remaining settings and docs are not processed, and only the status is cleared.
        /// </summary>
        private void DownloadWebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error == null)
            {
                DownloadAndInstallSettingsSilently();
            }
            else
            {
                if (StatusMessage == Properties.Resources.CheckingUpdates) { StatusMessage = string.Empty; }
            }
        }
        /// <summary>
        /// Takes the first doc not yet marked CheckedForDownload and downloads it, with
        /// DownloadedDoc as the callback that calls this method again. The chain ends only when no
        /// unmarked doc remains.
        /// </summary>
        private void DownloadAndInstallOfflineDocsSilently()
        {
            var offlineDoc = offlineDocsToBeInstalledSilently.FirstOrDefault(c => !c.CheckedForDownload);
            if (offlineDoc != null)
            {
                offlineDoc.DownloadFileAsynch(new MindTouchHelper.DownloadFileCallback(DownloadedDoc));
            }
            else
            {
                if (StatusMessage == Properties.Resources.CheckingUpdates) { StatusMessage = string.Empty; }
            }
        }

        private void DownloadedDoc()
        {
            DownloadAndInstallOfflineDocsSilently();
        }
        /// <summary>
        /// Returns true when a system setting was added or replaced and the settings were saved.
        /// All of these must hold: the local path ends with the settings extension, a plugin's
        /// ProductIdentifier equals ParentId, and either no system entry exists for that plugin
        /// type and Id, or the existing one has an empty or older version and DoNotOverwrite is
        /// false. For example, an existing "1.2" against a LatestVersion of 1.3 is replaced, while
        /// an existing "1.3" gives false. DoNotOverwrite is ignored when there is no existing
        /// entry.
        /// </summary>
        private bool InstallSettings(PluginSettingInstallationEntity entity)
        {
            if (!string.IsNullOrEmpty(entity.LocalPath) && entity.LocalPath.EndsWith(SettingsFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                var pluginLazy = plugins.FirstOrDefault(c => c.Metadata.ProductIdentifier == entity.ParentId);
                if (pluginLazy != null)
                {
                    var plugin = pluginLazy.Value;
                    var settings = Properties.Settings.Default.PluginSettings;
                    var pluginTypeFullName = plugin.GetType().FullName;
                    var existEntity = settings?.FirstOrDefault(c => c.IsSystem && c.PluginType == pluginTypeFullName && c.Id == entity.Id);
                    // new Version throws FormatException if a stored SettingVersion is not a valid
                    // version string.
                    if (existEntity == null || ((string.IsNullOrEmpty(existEntity.SettingVersion) || new Version(existEntity.SettingVersion) < entity.LatestVersion) && !entity.DoNotOverwrite))
                    {
                        if (existEntity != null)
                        {
                            // The old entry is removed before the file is read. If the file yields
                            // no plugin information, the entry stays removed, the settings are
                            // still saved and true is returned.
                            Properties.Settings.Default.PluginSettings.Remove(existEntity);
                        }
                        PersistenceObject persistentObject;
                        // KnownTypes lets the serializer resolve the derived types stored inside
                        // PersistenceObject.
                        DataContractSerializer serializer = new DataContractSerializer(typeof(PersistenceObject), KnownTypes);
                        using (var reader = new StreamReader(entity.LocalPath))
                        {
                            persistentObject = serializer.ReadObject(reader.BaseStream) as PersistenceObject;
                        }
                        if (persistentObject != null && persistentObject.PluginsInformation != null && persistentObject.PluginsInformation.Count > 0)
                        {
                            // Only the first PluginsInformation entry becomes the plugin's
                            // contents. The entry is stored as a system setting carrying the
                            // downloaded version, so later checks compare against it.
                            PluginSettingPersistence newEntity = new PluginSettingPersistence()
                            {
                                Id = entity.Id,
                                SettingVersion = entity.LatestVersion.ToString(),
                                Name = entity.Title,
                                PluginType = pluginTypeFullName,
                                PluginContents = persistentObject.PluginsInformation[0],
                                IsSystem = true,
                                OrderBy = entity.OrderBy
                            };
                            if (Properties.Settings.Default.PluginSettings == null)
                            {
                                Properties.Settings.Default.PluginSettings = new PluginSettingPersistenceCollection();
                            }
                            Properties.Settings.Default.PluginSettings.Add(newEntity);
                        }
                        Properties.Settings.Default.Save();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The flag is set at the start of Dispose, so it is already true while teardown runs.
        /// </summary>
        public bool Disposed { get => disposed; }

        #region Internal Classes

        /// <summary>
        /// Menu entry for either a live logging session or a logged file. An empty sessionKey marks
        /// the special clear-all-files item. A rename changes the shown name and path but keeps the
        /// key.
        /// </summary>
        public class SessionInMenu : INotifyPropertyChanged
        {

            private string sessionDisplayName;
            private string sessionKey;
            private double? lograte;
            private string vboxunitCaption;
            private string melmevoName;
            private string renamedFilePath;
            private bool canFile;
            private Color colour = System.Windows.Media.Colors.Green;
            private string portName;
            private string adasMode;

            /// <summary>
            /// logRate is not nullable here, so only entries built by the file constructor show the
            /// Variable text for LogRate.
            /// </summary>
            public SessionInMenu(string sessionKey,  string sessionDisplayName, double logRate, string vboxunitCaption, string melmevoName, string adasMode, string portName = null)
            {
                this.sessionKey = sessionKey;
                this.sessionDisplayName = sessionDisplayName;
                this.lograte = logRate;
                this.vboxunitCaption = vboxunitCaption;
                this.melmevoName = melmevoName;
                this.adasMode = adasMode;
                this.portName = portName;
            }
            /// <summary>
            /// The full path becomes the key, and the file name becomes the display name.
            /// MelmevoName is set to CANFileSessionName whatever canFile is. No port is set, so
            /// Source falls back to the file name.
            /// </summary>
            public SessionInMenu(string filefullPath, bool canFile)
            {
                this.sessionKey = filefullPath;
                this.canFile = canFile;
                this.melmevoName = CANFileSessionName;
                this.sessionDisplayName = Path.GetFileName(filefullPath);
            }

            public string PortName { get { return this.portName; } }
            public string SessionKey => sessionKey;
            public bool AllFilesItem => string.IsNullOrEmpty(sessionKey);

            /// <summary>
            /// A rename takes precedence over the original path held in the key.
            /// </summary>
            public string CurrentFileFullPath => string.IsNullOrEmpty(renamedFilePath) ? sessionKey : renamedFilePath;

            public bool CanFile => this.canFile;



            public string LogRate => lograte == null ? Properties.Resources.Variable : lograte.ToString();

            public string ADASMode => this.adasMode;

            public string VBOXunitCaption => this.vboxunitCaption;

            /// <summary>
            /// Order of precedence: the clear-all text, then the renamed file name, then the name
            /// given at construction.
            /// </summary>
            public string Display
            {
                get
                {
                    if (AllFilesItem) { return Properties.Resources.ClearAllFiles; }
                    if (!string.IsNullOrEmpty(renamedFilePath)) { return Path.GetFileName(renamedFilePath); }
                    return sessionDisplayName;
                }
            }

            /// <summary>
            /// A live session shows its port. Otherwise the renamed file name or the key's file
            /// name is shown. The clear-all item has no source and returns null.
            /// </summary>
            public string Source
            {
                get
                {
                    if (!AllFilesItem)
                    {
                        if (!string.IsNullOrEmpty(portName))
                        {
                            return portName;
                        }
                        if (!string.IsNullOrEmpty(renamedFilePath)) { return Path.GetFileName(renamedFilePath); }
                        return Path.GetFileName(sessionKey);
                    }
                    return null;
                }
            }

            public string MelmevoName => melmevoName;

            public Color Colour
            {
                get => colour;
                // The change event fires on every set, even when the value is the same.
                set
                {
                    colour = value;
                    if (PropertyChanged != null) { PropertyChanged.Invoke(this, new PropertyChangedEventArgs("Colour")); }
                }
            }

            /// <summary>
            /// Only a Display change is raised, so bound menu text refreshes to the new file name.
            /// </summary>
            internal void FileRenamed(string newFileName)
            {
                this.renamedFilePath = newFileName;
                this.PropertyChanged?.Raise(this, "Display", false);
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Holds a full path and its file-name caption, computed once in the constructor. It cannot
        /// be changed afterwards.
        /// </summary>
        public class FileView
        {
            private string fullFilePath;
            private string caption;
            public FileView(string fullFilePath)
            {
                this.fullFilePath = fullFilePath;
                this.caption = Path.GetFileName(fullFilePath);
            }

            public string FullFilePath => fullFilePath;

            public string Caption => caption;

        }
        #endregion

        #region IDisposable  

        /// <summary>
        /// The flag is set first. ClearAllCommand then runs, and plugin view models in both lists
        /// are disposed. ToList takes a snapshot so that disposing cannot disturb the enumeration.
        /// Messenger.Reset drops every registration on the default MVVM Light messenger, not just
        /// this object's.
        /// </summary>
        public void Dispose()
        {
            disposed = true;
            ClearAllCommand?.Execute(null);
            if (AvailablePlugins != null) { AvailablePlugins.Where(c => c.ViewModel != null).ToList().ForEach(c => c.ViewModel.Dispose()); }
            if (ActivePlugins != null) { ActivePlugins.Where(c => c.ViewModel != null).ToList().ForEach(c => c.ViewModel.Dispose()); }
            GalaSoft.MvvmLight.Messaging.Messenger.Reset();
            LastSessionInfo = null;
        }

        #endregion

        /// <summary>
        /// Joins the channel lists each active plugin's service reports, in ActivePlugins order.
        /// Plugins without a view model, or returning null, add nothing. Duplicates across plugins
        /// are kept as they are.
        /// </summary>
        List<(MelmevoChannel, eChannelRequiredReason)> IRequiredOnlineChannelsProvider.GetRequiredOnlineChannels()
        {
            var requiredChannels = new List<(MelmevoChannel, eChannelRequiredReason)>();
            foreach (Dockable dockable in ActivePlugins)
            {
                if (dockable.ViewModel != null)
                {
                    var pluginChannels = dockable.ViewModel.GetService().GetRequiredChannelsInOnlineMode(dockable.ViewModel);
                    if (pluginChannels != null)
                    {
                        requiredChannels.AddRange(pluginChannels);
                    }
                }
            }
            return requiredChannels;
        }

        /// <summary>
        /// Raised for property changes of the host view model.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
