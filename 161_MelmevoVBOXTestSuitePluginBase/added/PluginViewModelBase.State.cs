using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Map;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.Video;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The state of a plug-in that its service and its areas (graph, map, video, dashboard) share:
    /// the host it lives in, its settings, its sessions and the position reached in the data.
    /// </summary>
    public abstract partial class PluginViewModelBase
    {
        internal SettingsBase mySetting;
        internal ChannelsRecord lastSampleProcessed;
        internal SemaphoreSlim onlinemodeSessionRescanLocker = new SemaphoreSlim(1, 1);

        private readonly Dictionary<string, PluginLevelSessionInfo> sessionInfos = new Dictionary<string, PluginLevelSessionInfo>();
        private PluginServiceBase service;
        private bool isInOnlineMode;

        #region What the plug-in says about itself (overridden by each plug-in)

        public abstract string Description { get; }

        public abstract Category PluginCategory { get; }

        public virtual int? PluginOrder => null;

        public virtual bool Beta => false;

        public virtual IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts => Enumerable.Empty<DefaultGaugeLayout>();

        /// <summary>The channels that the plug-in computes; none unless it says.</summary>
        protected internal virtual IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin => Enumerable.Empty<PluginDefinedChannel>();

        protected internal virtual IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges => Enumerable.Empty<CustomGaugeInfo>();

        protected internal virtual IEnumerable<CountDownGaugeInfo> PluginSpecificCountDownOnRunGauges => Enumerable.Empty<CountDownGaugeInfo>();

        public virtual IEnumerable<Type> CalibrationTypes => null;

        public virtual bool CanShowReport => false;

        protected internal virtual IEnumerable<Type> ReportDatabaseTypes => Enumerable.Empty<Type>();

        public virtual bool HasTxtExport => false;

        public virtual bool OnlineModeApplicable => true;

        public virtual bool NotSupportingVbbForNow => false;

        public virtual bool HideGatesFromRibbon => false;

        public virtual bool SupportsGenericTimeEvents => false;

        public virtual IEnumerable<PluginSpecificCommandInfo> PluginSpecificCommandInfos => null;

        protected internal virtual bool PinnedByDefault => false;

        protected internal virtual bool CanShowSettingsDialogOnPluginAdd => true;

        protected internal virtual bool CanShowSettingsDialogOnPluginAddWithoutSessionsInOfflineMode => false;

        protected internal virtual bool RescanSessionOnVehicleDimensionChange => false;

        protected internal virtual int? TargetLogRate => null;

        protected internal virtual string TargetLogRateCustomValidationMessageInOnlineMode => null;

        protected internal virtual string TargetLogRateCustomValidationMessageInOfflineMode => null;

        protected internal virtual string TargetLogRateCustomValidationMessageInOfflineModeWhenSessionAlreadyExists => null;

        protected internal virtual eTimeAndDstanceSinceMode TimeAndDistanceSinceMode => eTimeAndDstanceSinceMode.None;

        protected internal virtual bool ShowOnlyTestRunsInMap => false;

        #endregion

        #region The host, the service and the areas

        /// <summary>The host window that the plug-in is docked in.</summary>
        public IPluginHostWindowViewModel ParentWindowViewModel { get; set; }

        /// <summary>The id of the host window, which keys the sessions in SessionsMaster.</summary>
        public string HostId => ParentWindowViewModel?.HostId;

        /// <summary>The id of this plug-in's content in the host (its dock), which keys its channels in the sessions.</summary>
        public string ContentID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// The service of the plug-in: the service class of the plug-in's assembly that is made
        /// for this view model (a TestServiceBase or PluginServiceBase whose first type argument
        /// is the view model's type or a base of it), created once; a plug-in whose assembly has
        /// none (the Workspace) is served by the base service.
        /// </summary>
        public PluginServiceBase GetService()
        {
            if (service == null)
            {
                Type viewModelType = GetType();
                Type serviceType = TypesOfPluginAssembly()
                    .Where(t => typeof(PluginServiceBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                    .Select(t => (Type: t, Distance: DistanceOfServedType(t, viewModelType)))
                    .Where(c => c.Distance >= 0)
                    .OrderBy(c => c.Distance)
                    .Select(c => c.Type)
                    .FirstOrDefault();
                service = serviceType == null ? new PluginServiceBase() : (PluginServiceBase)Activator.CreateInstance(serviceType);
            }
            return service;
        }

        /// <summary>
        /// How far the view model type that a service is made for stands from the given type
        /// (0: the same type); -1 when the service is not made for it.
        /// </summary>
        private static int DistanceOfServedType(Type serviceType, Type viewModelType)
        {
            for (Type t = serviceType; t != null && t != typeof(PluginServiceBase); t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericArguments().Length > 0)
                {
                    Type served = t.GetGenericArguments()[0];
                    int distance = 0;
                    for (Type v = viewModelType; v != null; v = v.BaseType, distance++)
                    {
                        if (v == served)
                        {
                            return distance;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>The plug-in's settings.</summary>
        public SettingsBase MySetting => mySetting;

        public LayoutContainer Layout { get; set; }

        public GraphAreaViewModel GraphVM => GraphVMCollection?.FirstOrDefault();

        public ObservableCollection<GraphAreaViewModel> GraphVMCollection { get; set; }

        public GraphAreaViewModel ActiveMainGraphVM { get; set; }

        public MapAreaViewModel MapVM { get; set; }

        public VideoAreaViewmodel VideoVM { get; set; }

        public DashBoardViewModel DashBoardVM { get; set; }

        public ReplayDriver TheReplayDriver { get; set; }

        public bool HasGraph => GraphVMCollection != null && GraphVMCollection.Count != 0;

        public bool HasMultipleGraph => GraphVMCollection != null && GraphVMCollection.Count > 1;

        public bool HasMap => MapVM != null;

        public bool HasVideo => VideoVM != null;

        public bool HasDashboard => DashBoardVM != null;

        #endregion

        #region Sessions

        /// <summary>The sessions of the plug-in by session key.</summary>
        public Dictionary<string, PluginLevelSessionInfo> SessionInfos => sessionInfos;

        /// <summary>The sessions of the plug-in in the order they were added.</summary>
        public List<PluginLevelSessionInfo> SessionInfoList { get; set; } = new List<PluginLevelSessionInfo>();

        /// <summary>The sessions that the plug-in tests.</summary>
        public IEnumerable<PluginLevelSessionInfo> SessionsList => sessionInfos.Values.Where(c => !c.OnlineModeNoSession);

        public bool HasSessions => sessionInfos.Count != 0;

        public DefaultColourProvider SessionColourProvider { get; } = new DefaultColourProvider();

        public PluginLevelSessionInfo CurrentSession { get; set; }

        public SessionDataBase CurrentSessionData => CurrentSession?.SessionData;

        public PluginLevelSessionInfo LastSessionInitiated { get; set; }

        /// <summary>The session last tested.</summary>
        public SessionBase LastSession => LastSessionInitiated?.Session;

        /// <summary>True while a run has met its start condition and not yet ended.</summary>
        public bool StartConditionMet { get; set; }

        public string LastInitiatedSessionKey => LastSessionInitiated?.SessionKey;

        public PluginLevelSessionInfo OnlineNoSessionPluginLevelSessionInfo { get; set; }

        public OnlineSession OnlineEmptySession { get; set; }

        /// <summary>The test setups of each session (by session key), as the service last gave them.</summary>
        public Dictionary<string, List<Melmevo.TestConditions.ITestSetup>> TestSetups { get; } = new Dictionary<string, List<Melmevo.TestConditions.ITestSetup>>();

        #endregion

        #region The state of the data being read

        /// <summary>Online (connected to a unit) or offline; a change is passed to the plug-in's service.</summary>
        public bool IsInOnlineMode
        {
            get => isInOnlineMode;
            set
            {
                if (isInOnlineMode != value)
                {
                    isInOnlineMode = value;
                    GetService().OnlineOfflineModeChanged(this, value);
                }
            }
        }

        public bool IsActive { get; set; }

        public bool IsVisible { get; set; }

        public bool IsPluginLoaded { get; set; }

        public bool Destroyed { get; set; }

        public bool IsSessionLoading { get; set; }

        public bool IsFileSessionLoading { get; set; }

        public bool IsSessionRemoving { get; set; }

        public bool IsReloadingLonely { get; set; }

        public bool IsPluginRescanPending { get; set; }

        public bool MultipleSessionsLoadingInProgress { get; set; }

        public bool RescanRequired { get; set; }

        public bool Replaying { get; set; }

        public bool DrawingInBackground { get; set; }

        public bool TestInProgressInOnlineMode { get; set; }

        public bool CantRunTestOnCurrentSession { get; set; }

        public bool FilesAlreadyLoadedByUser { get; set; }

        public ChannelsRecord CurrentGPSRecord { get; set; }

        public double CurrentUTCTime { get; set; }

        public double PreviousUTCTime { get; set; }

        public double CurrentSpeed { get; set; }

        public double CurrentDistance { get; set; }

        public int CurrentDay { get; set; }

        public double MinSpeed { get; set; }

        public double MaxSpeed { get; set; }

        public int SampleProgress { get; set; }

        public int PrevSampleProgress { get; set; }

        public double? LogRate { get; set; }

        public double? CurrentVariableLogRate { get; set; }

        public double? PrevUtcTimeForVariableLogRate { get; set; }

        public double PrevDistToNearestLine { get; set; }

        public double PrevPredictedDistToNearestLine { get; set; }

        public SemaphoreSlim SessionRemovingLocker { get; } = new SemaphoreSlim(1, 1);

        public Dictionary<string, RecordsAtFrontForSmoothing> SamplesAtFrontForSmoothing { get; } = new Dictionary<string, RecordsAtFrontForSmoothing>();

        internal Dictionary<int, MathsChannelCalculationData> MathsChannelIntermediateDataByChannelGroup { get; } = new Dictionary<int, MathsChannelCalculationData>();

        #endregion

        #region Channels, gates and events

        public List<ChannelInfo> AvailableChannels { get; set; } = new List<ChannelInfo>();

        public List<ChannelSmoothingInfo> SmoothingInformation { get; } = new List<ChannelSmoothingInfo>();

        /// <summary>
        /// Channels that plug-ins earlier in the chain changed (smoothed or replaced) since this one last
        /// refreshed, with the plug-in that changed each; the next refresh reads them and clears the list.
        /// </summary>
        public List<(MelmevoChannel, PluginViewModelBase)> ChannelsChangedInOtherPluginsBeforeThisPlugin { get; } = new List<(MelmevoChannel, PluginViewModelBase)>();

        public List<ChannelThreshold> ChannelThresholds { get; set; } = new List<ChannelThreshold>();

        public List<XAxisEventMark> XAxisEventMarks { get; } = new List<XAxisEventMark>();

        public List<TimeEventType> TimeEventTypes { get; set; } = new List<TimeEventType>();

        public List<Settings.MathsChannel> MathsChannels { get; set; } = new List<Settings.MathsChannel>();

        internal SmoothedChannelCreator ExtraSmoothedChannelCreatorForPlugins { get; set; }

        public GateSettings CurrentlySelectedGate { get; set; }

        public GateSettings GateForOnlineCapturing { get; set; }

        public ObservableCollection<GateSettings> Gates => mySetting?.Gates;

        #endregion

        /// <summary>Raises PropertyChanged for a property, for the plug-in's areas and service.</summary>
        public void PropertyRefresh(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>Raises PropertyChanged for a property, from outside the plug-in.</summary>
        public void RaisePropertyChangeFromOutside(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
    }
}
