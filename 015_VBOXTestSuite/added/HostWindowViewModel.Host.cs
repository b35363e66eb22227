namespace VBOXTestSuite
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Input;
    using Melmevo.SessionManager;
    using Melmevo.Utilities;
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
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new UICultureChangedMessage());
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

        /// <summary>Opens the save data options for the loaded sessions.</summary>
        public Melmevo.Core.MelmevoCommand SaveDataAsCommand => this.saveDataAsCommand
            ?? (this.saveDataAsCommand = new MelmevoCommand(p => this.SaveDataAs(), p => SessionsMaster.Instance.GetSessions(this.hostId).Any()));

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
            DialogService.MyInstance.ShowDialog(this, options);
        }
    }
}
