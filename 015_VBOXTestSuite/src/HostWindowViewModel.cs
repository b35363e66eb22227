/*
 * Holds the state and commands behind the main host window: the plugins that can be docked, the
 * sessions shown in the file menu, status and progress text, and the running, paused and loading
 * flags that the window binds to. The constructor works in a fixed order. It prepares settings and
 * update options, creates the plugin and session collections with their placeholder entries,
 * composes the MEF plugin exports, and pairs each imported plugin view with its view model to fill
 * the available plugins list. After that it subscribes to messenger messages. The handlers skip
 * messages meant for another host window, by host id or by sender, and then cancel loads, reload
 * sessions, recolour menu entries or refresh culture-bound text. Most properties raise change
 * notifications only when their value really changes, and they also raise every property whose
 * value is derived from them.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Updater;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.GpsChannelReader;
using Melmevo.Licensing;
using Melmevo.Maths;
using Melmevo.NetworkComms;
using Melmevo.ScreenCapture.Common;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DataCalibration;
using Melmevo.VBOXTestSuite.PluginBase.Map;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using VBOXTestSuite.Dialogs;
using VBOXTestSuite.Dialogs.RunManager;
using VBOXTestSuite.Online;
using VBOXTestSuite.Persistence;
using VBOXTestSuite.Properties;
using VBOXTestSuite.UserControls;
using Timer = System.Threading.Timer;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace VBOXTestSuite
{
    // Creates the VBTS window UI containing the active plugins
    public partial class HostWindowViewModel : INotifyPropertyChanged, Melmevo.WPF.Utilities.IRibbonWindowViewModel, IRequiredOnlineChannelsProvider, IDisposable, IPluginHostWindowViewModel
    {
        #region Fields

        /// <summary>
        /// Local variable to hold the currently selected video sync action
        /// </summary>
        private MergeFileSelectorWithLeapTimeViewModel currentVideoMergeSetting;

        /// <summary>Settings File Extension</summary>
        private const string SettingsFileExtension = ".vbts";

        /// <summary>
        /// private variable unique string for this host
        /// </summary>
        private string hostId = Guid.NewGuid().ToString();

        /// <summary>Software ID of VBTS for auto-update</summary>
        internal const string SoftwareIDForUpdater = "VBTS";

        /// <summary>Custom update URL filename for testing</summary>
        private const string CustomUpdaterUrlFileName = "CustomUpdateUrl.txt";

        /// <summary>
        /// Folder name under the common application data folder. The constructor appends the custom
        /// update URL file name to it to build the override file path.
        /// </summary>
        private const string SoftwareAppStorageFolderName = "VBOXTestSuite";

        private double sampleTimePeriod;
        private int waitTimeForFilePlay;
        private double? calculatedtimeelag;
        private Window mainWindow;
        private bool fileExportingInProgress;
        private DateTime ribbonMenuLastClosedTime;
        private bool removingTab;
        private string lastUsedSettingsFileDirectory;
        private bool canCancelStatusProgressVisible;
        /// <summary>
        /// Source of the token that cancels a running file load. A SessionScanCancelMessage cancels
        /// it, and it may be null when no load has started.
        /// </summary>
        private CancellationTokenSource fileLoadCancellationTokenSource;
        private CancellationTokenSource fileSaveCancellationTokenSource;
        private CancellationToken fileLoadCancellationToken;
        /// <summary>
        /// Plugin settings set aside to be installed without prompting the user.
        /// </summary>
        private List<PluginSettingInstallationEntity> settingsUpdateResultToBeInstalledSilently;
        private List<OfflineHelpContentInstallationEntity> offlineDocsToBeInstalledSilently;
        /// <summary>
        /// Menu entries for loaded sessions. The constructor always adds a placeholder entry with a
        /// null key first, so the count of real files is one less than Count.
        /// </summary>
        private ObservableCollection<SessionInMenu> sessionsInMenu;
        private OnlineConnectionManager onlineManager;
        private ObservableCollection<Dockable> availablePlugins;
        private ObservableCollection<Dockable> activePlugins;
        private Dockable selectedPlugin;
        private string lastConnectedOnlineSource;
        private bool isRibbonMinimised;
        /// <summary>
        /// Nullable, so it can hold a third state besides online and offline.
        /// </summary>
        private bool? isOnline;
        private bool isRunning;
        /// <summary>
        /// Internal rather than private, so other classes in this assembly can read and set it.
        /// </summary>
        internal bool replayingAfterCut;
        private bool replayingAfterVideoSync;
        private string statusMessage;
        private int statusProgress;
        private int statusProgressMax;
        private string infoMessage;
        private UnitAndFormatOptions userCurrentOptions;
        private long maxSampleCount;
        private int sampleCount;
        private string vboxtype;
        private bool sessionLoading;
        private bool pluginsReloadingAfterConfigChange;
        /// <summary>
        /// Internal flag that other classes in this assembly can set when a new online session may
        /// begin.
        /// </summary>
        internal bool readyForNextOnlineSession;
        private string configFileNameToLoad;
        private bool dataInvalid;
        private const string CANFileSessionName = "CAN";
        private bool isVideoPlaying;
        private bool keyPressedOnTextBox;
        private bool isCurrentOnlineConnectionSupportsFluentAPI;
        private bool isInOnlineTelemetryMode;
        private bool exportInitialising;
        private double dashboardZoomFactor;
        private string source;
        private string selectedCulture;
        private MelmevoCommand deleteSelectedChartCommand;
        private MelmevoCommand selectMainTabCommand;
        private MelmevoCommand clearAllCommand;
        private MelmevoCommand offlineCommand;
        private MelmevoCommand runCommand;
        private MelmevoCommand pauseCommand;
        private MelmevoCommand stopCommand;
        private MelmevoCommand cancelFileLoadingCommand;
        private bool fileLoadingCancellable;
        private MelmevoCommand resetCommand;
        private MelmevoCommand closeFileCommand;
        private MelmevoCommand closeCommand;
        private bool shuttingDown;
        private MelmevoCommand optionsCommand;
        private MelmevoCommand openSettingsCommand;
        private string activeFileName;
        private MelmevoCommand saveSettingsCommand;
        private MelmevoCommand saveasSettingsCommand;
        private MelmevoCommand showVbbAscSettingsCommand;
        private MelmevoCommand addTestCommand;
        private List<Type> knownTypes;
        private Timer resetLayoutTimer;
        private PluginViewModelBase pluginReset;
        private MelmevoCommand addWorkspaceCommand;
        private BitmapImage workspaceImage;
        private MelmevoCommand releaseNotesCommand;
        private MelmevoCommand aboutCommand;
        private MelmevoCommand videoSyncCommand;
        private MelmevoCommand saveDataAsCommand;
        private MelmevoCommand clearAllSessionsCommand;
        private MelmevoCommand closeSessionCommand;
        private CursorDefinition userConfigCursorDefinition;
        private string version;
        private MelmevoCommand checkForUpdatesCommand;
        private MelmevoCommand helpCommand;
        private MelmevoCommand openDataFileCommand;
        private Thread filePlayThread;
        private bool filePlayInLoopMode;
        private MelmevoCommand cancelStatusProgressCommand;
        private MelmevoCommand saveScreenshotCommand;
        private MelmevoCommand copyScreenshotCommand;
        private MelmevoCommand toggleRibbonMinimisedCommand;
        private MelmevoCommand fileInfoCommand;
        private string postProcessText;
        private int postProcessProgressMax;
        private int postProcessProgress;
        private bool postProcessing;
        private MelmevoCommand closeValidationCommand;
        private bool disposed;
        /// <summary>
        /// File play speed multiplier. It starts at 1, meaning normal speed.
        /// </summary>
        private int filePlaySpeedFactor = 1;
        /// <summary>
        /// Starts true, so an online connection counts as coming from offline mode until this is
        /// changed.
        /// </summary>
        private bool connectingOnlineFromOfflineMode = true;
        /// <summary>
        /// Created with an initial count of one, so only one caller can hold it at a time. Each
        /// Wait must be paired with a Release, or later callers block.
        /// </summary>
        private SemaphoreSlim portOpeningBackFromVBOXSetupConcurrencyController = new SemaphoreSlim(1);
        private ObservableCollection<ValidationMessage> validationMessages = new ObservableCollection<ValidationMessage>();
        /// <summary>
        /// Created unsignalled, so a WaitOne call on it blocks until Set is called.
        /// </summary>
        private ManualResetEvent filePlayWait = new ManualResetEvent(false);
        /// <summary>
        /// Starts true, so screenshots are allowed until something clears the flag.
        /// </summary>
        private bool canTakeScreenshot = true;
        /// <summary>
        /// Single-count semaphore, so only one configuration change is handled at a time. The
        /// holder must release it.
        /// </summary>
        private SemaphoreSlim configurationChangeSyncLock = new SemaphoreSlim(1);

        #endregion Fields

        #region Imports
        /// <summary>
        /// Plugin User Controls to be imported from MEF
        /// </summary>
        [ImportMany(typeof(UserControl), AllowRecomposition = true, RequiredCreationPolicy = CreationPolicy.NonShared)]
        private IEnumerable<Lazy<UserControl, IPluginParameter>> pluginsUI;

        /// <summary>
        /// Plugin View Models to be imported from MEF
        /// </summary>
        [ImportMany(typeof(PluginViewModelBase), AllowRecomposition = true, RequiredCreationPolicy = CreationPolicy.NonShared)]
        private IEnumerable<Lazy<PluginViewModelBase, IPluginParameter>> plugins;

        /// <summary>
        /// Video sync capture provider
        /// </summary>
        [Import(typeof(ScreenCaptureProviderBase), AllowDefault = true, AllowRecomposition = true, RequiredCreationPolicy = CreationPolicy.NonShared)]
        public ScreenCaptureProviderBase ScreenCaptureProvider { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HostWindowViewModel"/> class.
        /// </summary>
        public HostWindowViewModel(string configFileName)
        {
            // Created first, with this view model as its owner. Later code, such as the culture
            // handler and IsOnlineConnectionBroken2, reads it.
            this.onlineManager = new OnlineConnectionManager(this);
            ProgressBarHelper.Initialise(this);
            // Creates and saves default shared plugin settings only in a WPF application and only
            // when none are stored. The Default... properties below dereference
            // AllPluginsCommonSetting in their setters without a null check, while their getters
            // use ?. guards.
            if (!Melmevo.Core.Win.Helper.IsNotWpfApplication && (Settings.Default.AllPluginsCommonSetting == null))
            {
                Settings.Default.AllPluginsCommonSetting = new UserLevelSettingsForAllPlugins();
                Settings.Default.Save();
            }

            // Sets the sine and cosine precision used by the FastMath class for angle calculation
            FastMath.SinCosAccuracy = 0.01;

            // The override file path is
            // CommonApplicationData\Melmevo\VBOXTestSuite\CustomUpdateUrl.txt. If the file
            // exists, its whole text becomes the update catalogue URL and internal testing mode is
            // switched on.
            const string Specialfolder = SoftwareAppStorageFolderName + "\\" + CustomUpdaterUrlFileName;
            // CommonApplicationData resolves per machine, for example to ProgramData on a typical
            // Windows install, so the override applies to every user on that machine.
            string updateUrlTextFilePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Melmevo\\" + Specialfolder;
            if (File.Exists(updateUrlTextFilePath))
            {
                this.InternalTestingMode = true;
                // The file's entire text is used as the URL exactly as read, without trimming.
                SoftwareUpdateChecker.UpdateCatalogueUrl = File.ReadAllText(updateUrlTextFilePath);
            }

            // Reset the string format options of acceleration and CAN values
            FormatOptions.Instance.Acceleration.Options = ToStringOptions.None;
            FormatOptions.Instance.Can.Options = ToStringOptions.None;
            // Kept so that LoadingDefaultFile reports true whenever a non-empty config file name
            // was passed in on the command line.
            this.configFileNameToLoad = configFileName;
            // Must exist before CalibrationManager.Create and AddEmptyPlugin, because both are
            // given or work on this collection.
            this.ActivePlugins = new ObservableCollection<Dockable>();

            // Hands the calibration manager this host's id and this same collection instance, so
            // later additions to ActivePlugins are visible through it.
            CalibrationManager.Create(this.hostId, this.ActivePlugins);

            // Runs after ActivePlugins has been created and before any plugin from the catalogue
            // is listed.
            this.AddEmptyPlugin();

            this.AvailablePlugins = new ObservableCollection<Dockable>();
            this.sessionsInMenu = new ObservableCollection<SessionInMenu>();
            // Placeholder entry with a null session key. HasFiles tests Count > 1 and
            // HasMoreThanOneFile tests Count > 2 because of it, and FilesInOrder filters it out by
            // its empty key.
            this.sessionsInMenu.Add(new SessionInMenu(null, false));

            // Load units and formats
            this.userCurrentOptions = VBOXTestSuite.Properties.Settings.Default.UnitFormatOptions;
            this.IsRibbonMinimised = Settings.Default.RibbonMinimised;
            // Falls back to fresh options when none are saved. Apply runs in both cases, so unit
            // and format settings are always put into effect.
            if (this.userCurrentOptions == null)
            {
                this.userCurrentOptions = new UnitAndFormatOptions();
            }

            this.userCurrentOptions.Apply();

            // Load All-plugins-configuration-common-settings
            var allPluginsSettings = Settings.Default.AllPluginsCommonSetting;
            // The fallback object is held only in this local variable. It is applied but not
            // written back to Settings here.
            if (allPluginsSettings == null)
            {
                allPluginsSettings = new UserLevelSettingsForAllPlugins();
            }
            allPluginsSettings.Apply();

            // The loop below reads the imported pluginsUI and plugins fields, so the catalogue has
            // to be set up first.
            this.InitialiseMEFCatalog();
            // Registers the handler for SessionRemovedFromPluginMessage.
            this.InitialiseMessageSubscription();
            if (!Melmevo.Core.Win.Helper.IsNotWpfApplication)
            {
                if (this.pluginsUI != null)
                {
                    // Pinned plugin ids are stored as one comma-separated string, and empty
                    // entries are dropped. For example, "A,,B" gives ["A", "B"].
                    string[] selectedPlugins = VBOXTestSuite.Properties.Settings.Default.PluginsPinned.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var pluginView in this.pluginsUI)
                    {
                        // Pairs each imported view with the first view model export that has the
                        // same ProductIdentifier. A view with no matching view model is skipped
                        // and never reaches AvailablePlugins.
                        var plugin = this.plugins.FirstOrDefault(c => c.Metadata.ProductIdentifier == pluginView.Metadata.ProductIdentifier);
                        if (plugin != null)
                        {
                            // When the pinned setting is empty, Pinned is left as the plugin
                            // already has it. Otherwise it is set from an exact, case-sensitive
                            // match of PluginID in the list.
                            if (!string.IsNullOrEmpty(VBOXTestSuite.Properties.Settings.Default.PluginsPinned))
                            {
                                // Pin the plugin if it is in the comma separated list
                                if (selectedPlugins.Contains(plugin.Value.PluginID))
                                {
                                    plugin.Value.Pinned = true;
                                }
                                else
                                {
                                    plugin.Value.Pinned = false;
                                }
                            }

                            // Each entry stores the view's runtime Type, not the imported view
                            // instance, together with the paired view model instance.
                            this.AvailablePlugins.Add(new Dockable(pluginView.Value.GetType(), plugin.Value));
                        }
                    }
                }
            }

            // Register for change of culture messages
            WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, (r, m) => this.CultureManager_UICultureChanged(m));

            // Register for color change message
            WeakReferenceMessenger.Default.Register<SessionColourChangeMessage>(this, (r, m) => this.OnColourChanged(m));

            // Register for messages
            WeakReferenceMessenger.Default.Register<FileNameChangedMessage>(this, (r, m) => this.ViewModel_FileRenamed(m));
            // Configuration changes, settings saves and status bar progress reported by plugins
            // reach this window through these registrations.
            WeakReferenceMessenger.Default.Register<ConfigurationChangedMessage>(this, (r, m) => this.Dockable_ConfigurationChanged(m));
            WeakReferenceMessenger.Default.Register<SaveSettingsMessage>(this, (r, m) => this.Plugin_SaveSettings(m));
            WeakReferenceMessenger.Default.Register<StatusBarProgressChangedMessage>(this, (r, m) => this.ViewModel_StatusBarProgressChanged(m));

            /// User has requested a reload of sessions - normal button click
            WeakReferenceMessenger.Default.Register<ReloadSessionsMessage>(this, (r, m) => this.ViewModel_ReloadSessionsHandler(m));
            // A scan-cancel message carries no host check here, so every host that receives it
            // cancels its own current load.
            WeakReferenceMessenger.Default.Register<SessionScanCancelMessage>(this, (r, m) => this.ViewModel_SessionScanCancelled(m));
        }

        private void ViewModel_SessionScanCancelled(SessionScanCancelMessage obj)
        {
            // Uses ?. because no load may have started yet, in which case there is nothing to
            // cancel.
            this.fileLoadCancellationTokenSource?.Cancel();
        }

        private void ViewModel_ReloadSessionsHandler(ReloadSessionsMessage args)
        {
            // Ignores reload requests addressed to another host window.
            if (args.HostId == this.hostId)
            {
                List<SessionBase> sessionsToReload;
                // A null key list means reload every session of this host except
                // OnlineEmptySession ones. Otherwise only sessions whose key appears in the list
                // are reloaded.
                if (args?.SessionKeysToReload == null)
                {
                    sessionsToReload = SessionsMaster.Instance.GetSessions(this.HostId).Where(c => !(c is OnlineEmptySession)).ToList();
                }
                else
                {
                    sessionsToReload = SessionsMaster.Instance.GetSessions(this.HostId).Where(c => args.SessionKeysToReload.Contains(c.SessionKey)).ToList();
                }
                // The reload runs on the thread pool and the task is not awaited, so the handler
                // returns before the reload finishes.
                Task.Run(async () =>
                {
                    await this.ReloadSessions(sessionsToReload);
                });
            }
        }

        /// <summary> Initialise the subscription for messages </summary>
        private void InitialiseMessageSubscription()
        {
            // Register to remove session 
            WeakReferenceMessenger.Default.Register<SessionRemovedFromPluginMessage>(this,
                (r, e) =>
                {
                    // Removes the session only when exactly one active plugin has a view model.
                    // With two or more, this handler does nothing. It removes without reloading
                    // plugins and without forcing.
                    if (this.activePlugins.Count(c => c.ViewModel != null) == 1)
                    {
                        this.RemoveSession(e.SessionKey, reloadPlugins: false, forceRemove: false);
                    }
                });
        }

        /// <summary>
        /// Called to override colour of Files List Box
        /// </summary>
        /// <param name="message">SessionColourChangeMessage</param>
        private void OnColourChanged(SessionColourChangeMessage message)
        {
            // Colour changes raised by plugins of another host window are ignored.
            if (message.Sender.ParentWindowViewModel != this)
            {
                return;
            }

            var eventArgs = message.EventArgs;

            // Every menu entry whose SessionKey matches the file name gets the new colour, not
            // just the first one. The match is exact and case-sensitive.
            for (int i = 0; i < this.sessionsInMenu.Count; i++)
            {
                if (string.Equals(eventArgs.FileName, this.SessionsInMenu[i].SessionKey))
                {
                    this.SessionsInMenu[i].Colour = eventArgs.FileColour;
                }
            }
        }

        /// <summary>Called when the UI culture has changed</summary>
        /// <param name="message">UICultureChangedMessage</param>
        private void CultureManager_UICultureChanged(UICultureChangedMessage message)
        {
            // The units cache is refreshed before the notifications go out, so bindings that
            // re-read Source, VBOXType or Title get culture-correct text.
            UnitsCache.RefreshUnitsAndDecimalPlaces();
            this.PropertyChanged.Raise(this, "Source");
            this.PropertyChanged.Raise(this, "VBOXType");
            this.PropertyChanged.Raise(this, "Title");
            // Raised through this view model's event with onlineManager as the sender, so
            // listeners update its ActivePortDescription.
            this.PropertyChanged.Raise(this.onlineManager, "ActivePortDescription");
        }
        #endregion

        #region Properties
        internal DateTime? TimeLagCalculationStartTime
        {
            get; set;
        }

        internal double TimeLagCalculationStartVBOXTime
        {
            get; set;
        }

        /// <summary>
        /// The setter stores only changed values and raises no notification, so bindings do not see
        /// updates to it.
        /// </summary>
        internal double? LastCalculatedTimeLag
        {
            get
            {
                return this.calculatedtimeelag;
            }

            set
            {
                if (this.calculatedtimeelag != value)
                {
                    this.calculatedtimeelag = value;
                }
            }
        }

        /// <summary>
        /// Becomes true only in the constructor, when the custom update URL file exists.
        /// </summary>
        public bool InternalTestingMode
        {
            get; private set;
        }

        public string HostId
        {
            get
            {
                return this.hostId;
            }
        }

        /// <summary>
        /// Reads false when no shared settings exist. Each set is written and saved to user
        /// settings at once.
        /// </summary>
        public bool DefaultChartLineStyleAsSmooth
        {
            get
            {
                return VBOXTestSuite.Properties.Settings.Default.AllPluginsCommonSetting?.SmoothLineStyleChart ?? false;
            }

            set
            {
                VBOXTestSuite.Properties.Settings.Default.AllPluginsCommonSetting.SmoothLineStyleChart = value;
                VBOXTestSuite.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Stored inverted as DontShowPointsOnChart. If the settings object is null, null == false
        /// gives false, so points are shown only when that flag is explicitly false.
        /// </summary>
        public bool DefaultChartLineShowPoints
        {
            get
            {
                return VBOXTestSuite.Properties.Settings.Default.AllPluginsCommonSetting?.DontShowPointsOnChart == false;
            }

            set
            {
                VBOXTestSuite.Properties.Settings.Default.AllPluginsCommonSetting.DontShowPointsOnChart = !value;
                VBOXTestSuite.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Reads false when no shared settings exist. Each set saves the settings immediately.
        /// </summary>
        public bool DefaultShowMapModeIsRoadView
        {
            get
            {
                return VBOXTestSuite.Properties.Settings.Default.AllPluginsCommonSetting?.DefaultShowMapModeIsRoadView ?? false;
            }
            set
            {
                VBOXTestSuite.Properties.Settings.Default.AllPluginsCommonSetting.DefaultShowMapModeIsRoadView = value;
                VBOXTestSuite.Properties.Settings.Default.Save();
            }
        }

        public DateTime RibbonMenuLastClosedTime
        {
            get
            {
                return this.ribbonMenuLastClosedTime;
            }

            set
            {
                this.ribbonMenuLastClosedTime = value;
            }
        }

        /// <summary>
        /// Setting this to false also clears IsPaused. It then raises
        /// IsOnlineRunningOrOfflineLoading and CanRefreshOnlineChannels, which depend on it.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this.isRunning;
            }
            set
            {
                if (this.isRunning != value)
                {
                    this.isRunning = value;

                    if (!this.isRunning)
                    {
                        this.IsPaused = false;
                    }

                    this.PropertyChanged.Raise(this, "IsRunning");
                    this.PropertyChanged.Raise(this, "IsOnlineRunningOrOfflineLoading");
                    this.PropertyChanged.Raise(this, "CanRefreshOnlineChannels");
                }
            }
        }

        /// <summary>
        /// True when online and running, when offline and loading a session, or at any time while
        /// plugins reload after a configuration change. For example, offline with SessionLoading
        /// true gives true.
        /// </summary>
        public bool IsOnlineRunningOrOfflineLoading
        {
            get
            {
                return (this.IsOnline && this.IsRunning) || (!this.IsOnline && this.SessionLoading) || this.PluginsReloadingAfterConfigChange;
            }
        }
        /// <summary>
        /// Returns IsRunning only and does not check whether the host is online.
        /// </summary>
        public bool IsRunningTestInOnlineMode
        {
            get
            {
                return this.IsRunning;
            }
        }

        /// <summary>
        /// Tied to the last session only when it is an OnlineSession. Otherwise the getter returns
        /// false and the setter does nothing.
        /// </summary>
        public bool IsPaused
        {
            get
            {
                OnlineSession currentOnlineSession = this.LastSessionInfo as OnlineSession;
                return currentOnlineSession != null && currentOnlineSession.IsPaused;
            }

            set
            {
                OnlineSession currentOnlineSession = this.LastSessionInfo as OnlineSession;
                if (currentOnlineSession != null && currentOnlineSession.IsPaused != value)
                {
                    currentOnlineSession.IsPaused = value;
                    this.PropertyChanged.Raise(this, "IsPaused");
                    this.PropertyChanged.Raise(this, "StartRunToolTip");
                }
            }
        }

        /// <summary>
        /// Changes with IsPaused, which is why the IsPaused setter also raises this property: it
        /// shows the resume text while paused and the start text otherwise.
        /// </summary>
        public string StartRunToolTip
        {
            get
            {
                return this.IsPaused ? Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.ResumeToolTip : Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.StartToolTip;
            }
        }

        /// <summary>
        /// Replacing the collection always raises a notification, even when the same instance is
        /// assigned again.
        /// </summary>
        public ObservableCollection<ValidationMessage> ValidationMessages
        {
            get
            {
                return this.validationMessages;
            }

            set
            {
                this.validationMessages = value;
                this.PropertyChanged.Raise(this, "ValidationMessages");
            }
        }

        /// <summary>
        /// Backed by the isVideoPlaying field.
        /// </summary>
        public bool IsRePlaying
        {
            get
            {
                return this.isVideoPlaying;
            }

            set
            {
                if (this.isVideoPlaying != value)
                {
                    this.isVideoPlaying = value;
                    this.PropertyChanged.Raise(this, "IsRePlaying");
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether session loading.</summary>
        public bool SessionLoading
        {
            get
            {
                return this.sessionLoading;
            }

            // IsOnlineRunningOrOfflineLoading is raised as well, because it depends on this flag.
            set
            {
                if (this.sessionLoading != value)
                {
                    this.sessionLoading = value;
                    this.PropertyChanged.Raise(this, "SessionLoading");
                    this.PropertyChanged.Raise(this, "IsOnlineRunningOrOfflineLoading");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether is reloading plugins under config change.
        /// </summary>
        public bool PluginsReloadingAfterConfigChange
        {
            get
            {
                return this.pluginsReloadingAfterConfigChange;
            }

            // IsOnlineRunningOrOfflineLoading is raised as well, because this flag makes it true
            // on its own.
            set
            {
                if (this.pluginsReloadingAfterConfigChange != value)
                {
                    this.pluginsReloadingAfterConfigChange = value;
                    this.PropertyChanged.Raise(this, "PluginsReloadingAfterConfigChange");
                    this.PropertyChanged.Raise(this, "IsOnlineRunningOrOfflineLoading");
                }
            }
        }

        public ObservableCollection<SessionInMenu> SessionsInMenu
        {
            get
            {
                return this.sessionsInMenu;
            }
        }

        /// <summary>
        /// Gets the session keys of the loaded files in order
        /// </summary>
        public List<string> FilesInOrder
        {
            get
            {
                // Returns null, not an empty list, when online or when there is no menu.
                if (this.IsOnline || this.SessionsInMenu == null)
                {
                    return null;
                }

                // Do not return placeholder menu item (with the PlaceHolderSessionKey) to LT detection
                return this.SessionsInMenu.Where(c => !string.IsNullOrEmpty(c.SessionKey)).Select(c => c.SessionKey).ToList();
            }
        }

        /// <summary>
        /// Count &gt; 1 because of the placeholder entry. For example, the placeholder plus one
        /// file gives a Count of 2, so this is true.
        /// </summary>
        public bool HasFiles
        {
            get
            {
                return this.sessionsInMenu.Count > 1;
            }
        }

        /// <summary>
        /// Count &gt; 2 because of the placeholder entry. For example, the placeholder plus two
        /// files gives a Count of 3, so this is true.
        /// </summary>
        public bool HasMoreThanOneFile
        {
            get
            {
                return this.sessionsInMenu.Count > 2;
            }
        }

        /// <summary>Gets the information of the most recently used files.</summary>
        public List<FileView> RecentFiles
        {
            get
            {
                // Returns null when no recent-files setting exists. Otherwise each stored path is
                // wrapped in a new FileView on every read.
                return Settings.Default.RecentFilesUsed == null ? null : Settings.Default.RecentFilesUsed.Cast<string>().Select(c => new FileView(c)).ToList();
            }
        }

        /// <summary>Gets the information of the most recently used configuration files.</summary>
        public List<FileView> RecentConfigurations
        {
            get
            {
                // Returns null when no recent-configurations setting exists. Otherwise a new list
                // is built on every read.
                return Settings.Default.RecentConfigurationsUsed == null ? null : Settings.Default.RecentConfigurationsUsed.Cast<string>().Select(c => new FileView(c)).ToList();
            }
        }

        /// <summary>
        /// Gets a value indicating whether loading default config file from the commandline
        /// </summary>
        public bool LoadingDefaultFile
        {
            get
            {
                return !string.IsNullOrEmpty(this.configFileNameToLoad);
            }
        }

        /// <summary>Gets the maximum sample count for any files loaded.</summary>
        public long MaxSampleCount
        {
            get
            {
                return this.maxSampleCount;
            }

            set
            {
                // Uses RaiseOnUI rather than Raise, unlike most setters here, so the notification
                // is routed to the UI dispatcher.
                if (this.maxSampleCount != value)
                {
                    this.maxSampleCount = value;
                    this.PropertyChanged.RaiseOnUI(this, "MaxSampleCount");
                }
            }
        }

        /// <summary>Gets the sample count for a file.</summary>
        public int SampleCount
        {
            get
            {
                return this.sampleCount;
            }

            set
            {
                if (this.sampleCount != value)
                {
                    this.sampleCount = value;
                    // Raised through RaiseOnUI, like MaxSampleCount.
                    this.PropertyChanged.RaiseOnUI(this, "SampleCount");
                    // Pumps background-priority dispatcher work only when the count is set to
                    // exactly 1000. Values that jump past 1000 without landing on it never trigger
                    // it.
                    if (this.sampleCount == 1000)
                    {
                        // Allow for any draws already queued prior to processing messages
                        CommandHelper.DoEvents(DispatcherPriority.Background);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the status message of the VBTS application
        /// </summary>
        public string InfoMessage
        {
            get
            {
                return this.infoMessage;
            }

            set
            {
                if (this.infoMessage != value)
                {
                    this.infoMessage = value;
                    this.PropertyChanged.Raise(this, "InfoMessage");
                }
            }
        }

        /// <summary>
        /// Gets or sets the the status message of file loading
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return this.statusMessage;
            }

            set
            {
                if (this.statusMessage != value)
                {
                    this.statusMessage = value;
                    this.PropertyChanged.Raise(this, "StatusMessage");
                    // Clearing the status message also hides the cancel button for the status
                    // progress.
                    if (string.IsNullOrEmpty(this.statusMessage))
                    {
                        this.CancelStatusProgressVisible = false;
                    }
                }
            }
        }

        /// <summary>Gets or sets the load progress of the current file.</summary>
        public int StatusProgress
        {
            get
            {
                return this.statusProgress;
            }

            set
            {
                if (this.statusProgress != value)
                {
                    this.statusProgress = value;
                    this.PropertyChanged.Raise(this, "StatusProgress");
                }
            }
        }

        /// <summary>Gets or sets the load progress maximum of the current file.</summary>
        public int StatusProgressMax
        {
            get
            {
                return this.statusProgressMax;
            }

            // Also raises HasStatusProgress, which is derived from this maximum.
            set
            {
                if (this.statusProgressMax != value)
                {
                    this.statusProgressMax = value;
                    this.PropertyChanged.Raise(this, "StatusProgressMax");
                    this.PropertyChanged.Raise(this, "HasStatusProgress");
                }
            }
        }

        public bool KeyPressedOnTextBox
        {
            get
            {
                return this.keyPressedOnTextBox;
            }

            set
            {
                if (this.keyPressedOnTextBox != value)
                {
                    this.keyPressedOnTextBox = value;
                    this.PropertyChanged.Raise(this, "KeyPressedOnTextBox");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether load progress is available.
        /// </summary>
        public bool HasStatusProgress
        {
            get
            {
                // A maximum of zero means no progress is shown. Any other value, including a
                // negative one, counts as having progress.
                return this.statusProgressMax != 0;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cancel button of the status progress is visible.
        /// </summary>
        public bool CancelStatusProgressVisible
        {
            get
            {
                return this.canCancelStatusProgressVisible;
            }

            set
            {
                if (this.canCancelStatusProgressVisible != value)
                {
                    this.canCancelStatusProgressVisible = value;
                    this.PropertyChanged.Raise(this, "CancelStatusProgressVisible");
                }
            }
        }

        public bool IsOnlineConnectionBroken2
        {
            // Reads false when the online manager is null.
            get { return this.onlineManager?.IsOnlineConnectionBroken2 ?? false; }
        }
        #endregion
    }
}
