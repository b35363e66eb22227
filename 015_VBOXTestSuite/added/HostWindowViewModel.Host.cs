namespace VBOXTestSuite
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Input;
    using CommunityToolkit.Mvvm.Messaging;
    using Melmevo.SessionManager;
    using Melmevo.Utilities;
    using Melmevo.WPF.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Map;
    using Melmevo.VBOXTestSuite.PluginBase.Messages;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using VBOXTestSuite.Online;
    using VBOXTestSuite.Properties;
    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

    /// <summary>
    /// The members of the host window's view model that the plug-ins reach through
    /// <see cref="IPluginHostWindowViewModel"/> and the test API through <see cref="OnlineManager"/>,
    /// over the fields its other parts declare.
    /// </summary>
    public partial class HostWindowViewModel
    {
        private MelmevoCommand refreshOnlineChannelsCommand;

        /// <summary>The connection to the VBOX unit.</summary>
        public OnlineConnectionManager OnlineManager => this.onlineManager;

        /// <summary>The plug-ins open in the window's tabs.</summary>
        public ObservableCollection<Dockable> ActivePlugins
        {
            get => this.activePlugins;
            set
            {
                this.activePlugins = value;
                this.PropertyChanged.Raise(this, nameof(this.ActivePlugins));
            }
        }

        /// <summary>The plug-in tab shown.</summary>
        public Dockable SelectedPlugin
        {
            get => this.selectedPlugin;
            set
            {
                if (this.selectedPlugin != value)
                {
                    this.selectedPlugin = value;
                    this.PropertyChanged.Raise(this, nameof(this.SelectedPlugin));
                    this.SelectedPluginChanged?.Invoke(value?.ViewModel, false);
                }
            }
        }

        /// <summary>The plug-ins found in the Plugins folder that the user may open.</summary>
        public ObservableCollection<Dockable> AvailablePlugins
        {
            get => this.availablePlugins;
            set
            {
                this.availablePlugins = value;
                this.PropertyChanged.Raise(this, nameof(this.AvailablePlugins));
            }
        }

        /// <summary>True in online mode (data from a connected unit); false offline (data from files) and before either is chosen.</summary>
        public bool IsOnline
        {
            get => this.isOnline == true;
            set => this.SetOnlineMode(value);
        }

        /// <summary>True in offline mode; setting it true leaves online mode and closes the unit's port.</summary>
        public bool IsOffline
        {
            get => this.isOnline == false;
            set => this.SetOnlineMode(!value);
        }

        /// <summary>Whether the ribbon is folded; the choice is kept in the user's settings.</summary>
        public bool IsRibbonMinimised
        {
            get => this.isRibbonMinimised;
            set
            {
                if (this.isRibbonMinimised != value)
                {
                    this.isRibbonMinimised = value;
                    Settings.Default.RibbonMinimised = value;
                    this.PropertyChanged.Raise(this, nameof(this.IsRibbonMinimised));
                }
            }
        }

        /// <summary>True while the files being loaded can be cancelled.</summary>
        public bool FileLoadingCancellable
        {
            get => this.fileLoadingCancellable;
            set
            {
                if (this.fileLoadingCancellable != value)
                {
                    this.fileLoadingCancellable = value;
                    this.PropertyChanged.Raise(this, nameof(this.FileLoadingCancellable));
                }
            }
        }

        /// <summary>Where the data comes from (the file or the port), for the status bar.</summary>
        public string Source
        {
            get => this.source;
            set
            {
                this.source = value;
                this.PropertyChanged.Raise(this, nameof(this.Source));
            }
        }

        /// <summary>The kind of VBOX that logged the data, for the status bar.</summary>
        public string VBOXType
        {
            get => this.vboxtype;
            set
            {
                this.vboxtype = value;
                this.PropertyChanged.Raise(this, nameof(this.VBOXType));
            }
        }

        /// <summary>
        /// The types a saved layout may hold: the view model types of the plug-ins found, which the
        /// data contract serializer must know to read them back.
        /// </summary>
        public List<System.Type> KnownTypes => this.knownTypes
            ?? (this.knownTypes = (this.plugins ?? Enumerable.Empty<System.Lazy<PluginViewModelBase, IPluginParameter>>()).Select(c => c.Value.GetType()).Distinct().ToList());

        /// <summary>The program's version (the assembly's).</summary>
        public string Version => this.version ?? (this.version = Assembly.GetExecutingAssembly().GetName().Version.ToString());

        /// <summary>
        /// The user interface's culture name; setting it stores it and tells the plug-ins
        /// (<see cref="UICultureChangedMessage"/>).
        /// </summary>
        public string SelectedCulture
        {
            get => this.selectedCulture;
            set
            {
                if (this.selectedCulture == value)
                {
                    return;
                }

                this.selectedCulture = value;
                if (!string.IsNullOrEmpty(value))
                {
                    var culture = new CultureInfo(value);
                    CultureInfo.DefaultThreadCurrentUICulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
                }

                Settings.Default.Culture = value;
                this.PropertyChanged.Raise(this, nameof(this.SelectedCulture));
                WeakReferenceMessenger.Default.Send(new UICultureChangedMessage());
            }
        }

        /// <summary>The cursor the user configured for the maps and graphs.</summary>
        public CursorDefinition UserConfigCursorDefinition
        {
            get => this.userConfigCursorDefinition;
            set
            {
                this.userConfigCursorDefinition = value;
                this.PropertyChanged.Raise(this, nameof(this.UserConfigCursorDefinition));
            }
        }

        /// <summary>True when online with a unit connected and not running a test.</summary>
        public bool CanRefreshOnlineChannels => this.IsOnline && !this.IsRunning && this.onlineManager?.ActivePort != null;

        /// <summary>Asks the connected unit again for the channels the plug-ins need.</summary>
        public ICommand RefreshOnlineChannelsCommand => this.refreshOnlineChannelsCommand
            ?? (this.refreshOnlineChannelsCommand = new MelmevoCommand(p => this.onlineManager?.OnRefreshOnlineChannels(p), p => this.CanRefreshOnlineChannels));

        /// <summary>Saves the session chosen in the save data options, with the channels chosen there, as a VBO file the user names.</summary>
        public Melmevo.Core.MelmevoCommand SaveDataAsCommand => this.saveDataAsCommand
            ?? (this.saveDataAsCommand = new MelmevoCommand(p => this.SaveDataAs(), p => SessionsMaster.Instance.GetSessions(this.hostId).Any()));

        private void SetOnlineMode(bool online)
        {
            if (this.isOnline == online)
            {
                return;
            }

            this.isOnline = online;
            foreach (var dockable in this.ActivePlugins.Where(d => d.ViewModel != null))
            {
                dockable.ViewModel.IsInOnlineMode = online;
            }

            if (!online)
            {
                this.onlineManager?.CloseActivePort();
            }

            this.PropertyChanged.Raise(this, nameof(this.IsOnline));
            this.PropertyChanged.Raise(this, nameof(this.IsOffline));
            this.PropertyChanged.Raise(this, nameof(this.IsOnlineRunningOrOfflineLoading));
            this.PropertyChanged.Raise(this, nameof(this.CanRefreshOnlineChannels));
            WeakReferenceMessenger.Default.Send(new OnlineOfflineModeChangedMessage(online));
        }

        public void SaveUserSettings()
        {
            Settings.Default.Save();
        }

        /// <summary>Writes each test run (its session's records between the run's start and end times) into its VBO file.</summary>
        public void SaveTestRunAsVbo(List<RunsAsVboFileSaveParameter> param)
        {
            foreach (var run in param)
            {
                var session = SessionsMaster.Instance.GetSession(this.hostId, run.SessionKey);
                session?.SaveAsVbo(run.FileName, run.StartTime, run.EndTime, CultureInfo.CurrentCulture, progress => { });
            }
        }

        private void SaveDataAs()
        {
            var sessions = SessionsMaster.Instance.GetSessions(this.hostId);
            var options = new Dialogs.SaveDataOptionsViewModel(sessions, this.LastSessionInfo ?? sessions.FirstOrDefault(), new List<SessionChannelInfo>());
            if (DialogService.MyInstance.ShowDialog(this, options) != true)
            {
                return;
            }

            var saveFile = new Microsoft.Win32.SaveFileDialog { Filter = "(*.vbo)|*.vbo" };
            if (saveFile.ShowDialog() == true)
            {
                options.SelectedSession.SaveAsVbo(saveFile.FileName, null, null, CultureInfo.CurrentCulture, result =>
                {
                    if (result.error != null)
                    {
                        Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() => MessageBoxHelper.ShowMessage(this.mainWindow, result.error.Message, Resources.Title,
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, System.Windows.MessageBoxResult.OK));
                    }
                }, options.SelectedChannelsToExport);
            }
        }
    }
}
