using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Map;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.Video;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        private readonly Dictionary<string, XYComparePerScanState> xyComparePerScanStates = new Dictionary<string, XYComparePerScanState>();

        /// <summary>The saved settings of the plug-in's graphs, one per graph, applied when the plug-in is loaded.</summary>
        public List<GraphPersistence> GraphSettings { get; set; }

        /// <summary>
        /// Each plug-in has its replay driver, which plays its sessions back and moves the plug-in's
        /// graphs, map and video as they are at each of its events.
        /// </summary>
        protected PluginViewModelBase()
        {
            TheReplayDriver = new ReplayDriver(this);
            TheReplayDriver.PositionChangedByTimer += (sender, args) =>
            {
                GraphVMCollection?.ForEach(c => c.SetPositionAt(args, true));
                if (HasMap)
                {
                    MapVM.SetPositionsAt(args);
                }
                if (HasVideo)
                {
                    VideoVM.SetPositionAt(args);
                }
            };
            TheReplayDriver.Played += (sender, e) => GraphVMCollection?.ForEach(c => c.Played());
            TheReplayDriver.Paused += (sender, e) => VideoVM?.Paused();
            TheReplayDriver.Stopped += (sender, e) => VideoVM?.Stopped();
        }

        /// <summary>
        /// Readies the plug-in before its service initialises it: the graph list, the map and the
        /// video exist, a new test has new settings of the class its test conditions take, and the
        /// settings know their plug-in.
        /// </summary>
        internal void Initialise()
        {
            InitialiseSettings();
            if (GraphVMCollection == null)
            {
                GraphVMCollection = new ObservableCollection<GraphAreaViewModel>();
            }
            if (MapVM == null)
            {
                MapVM = new MapAreaViewModel(SessionInfos, this);
            }
            if (VideoVM == null)
            {
                VideoVM = new VideoAreaViewmodel(this);
            }
        }

        /// <summary>
        /// A new test gets new settings of the class its test conditions take; the settings know
        /// their plug-in.
        /// </summary>
        internal void InitialiseSettings()
        {
            if (mySetting == null)
            {
                Type settingsType = SettingsTypeOfTestConditions();
                if (settingsType != null)
                {
                    mySetting = (SettingsBase)Activator.CreateInstance(settingsType);
                }
            }
            if (mySetting != null)
            {
                mySetting.Parent = this;
            }
        }

        /// <summary>
        /// The settings class that the plug-in's test conditions take (the Settings of
        /// TestConditionBase&lt;Settings&gt; that the condition classes of the plug-in's namespace
        /// derive from, found as Extensions.GetConditions finds the conditions); none when no
        /// condition names one. A plug-in with no test conditions (its service makes its test
        /// setups, as the mining tests' do) takes the settings class of its namespace, beside its
        /// Setting view, where the settings dialog finds the view of its settings.
        /// </summary>
        private Type SettingsTypeOfTestConditions()
        {
            var pluginTypes = TypesOfPluginAssembly().Where(c => c.Namespace == GetType().Namespace).ToList();
            var conditionTypes = pluginTypes.Where(c => c.IsSubclassOf(typeof(TestConditionBase)) && !c.IsGenericType && !c.IsAbstract).ToList();
            foreach (Type conditionType in conditionTypes)
            {
                for (Type type = conditionType.BaseType; type != null; type = type.BaseType)
                {
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(TestConditionBase<>))
                    {
                        Type settingsType = type.GetGenericArguments()[0];
                        return settingsType.IsAbstract ? null : settingsType;
                    }
                }
            }
            return conditionTypes.Count == 0 ? pluginTypes.FirstOrDefault(c => c.IsSubclassOf(typeof(SettingsBase)) && !c.IsAbstract) : null;
        }

        /// <summary>
        /// The classes of the plug-in's assembly; where some of them can't be loaded (a WPF window
        /// where WPF is absent), the others.
        /// </summary>
        internal IEnumerable<Type> TypesOfPluginAssembly()
        {
            try
            {
                return GetType().Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(c => c != null);
            }
        }

        /// <summary>The state of the live position comparison of a session for the scan in progress.</summary>
        internal XYComparePerScanState GetXYComparePerScanState(string sessionKey)
        {
            if (!xyComparePerScanStates.TryGetValue(sessionKey ?? string.Empty, out var state))
            {
                state = new XYComparePerScanState();
                xyComparePerScanStates[sessionKey ?? string.Empty] = state;
            }
            return state;
        }

        /// <summary>Keeps the settings of each graph, so that they are saved with the plug-in.</summary>
        public void PrepareGraphSettings()
        {
            GraphSettings = GraphVMCollection?.Select(c => c.GetSettings()).ToList();
        }

        /// <summary>Adds a graph to the plug-in; the first one is the active main graph.</summary>
        public GraphAreaViewModel AddChart()
        {
            if (GraphVMCollection == null)
            {
                GraphVMCollection = new ObservableCollection<GraphAreaViewModel>();
            }
            var graph = new GraphAreaViewModel(this);
            GraphVMCollection.Add(graph);
            if (ActiveMainGraphVM == null)
            {
                ActiveMainGraphVM = graph;
            }
            RaisePropertyChanged(nameof(HasGraph));
            RaisePropertyChanged(nameof(HasMultipleGraph));
            return graph;
        }

        /// <summary>The video pane is shown while the sessions have a video file and hidden while they have none.</summary>
        public void ShowOrHideVideoBasedOnFileAvailability()
        {
            Layout?.ShowOrHideElementWithContextIfExists(LayoutContext.Video, HasVideoFile);
        }

        /// <summary>
        /// Marks the gate of the settings with the given key: the gate with that key, made (with the
        /// caption and width of its gate kind) when there is none yet. Null when the settings do not
        /// let the gate be marked. With pointsSetByCaller the caller places the gate's points;
        /// otherwise the settings are told at once that the gate was marked.
        /// </summary>
        internal GateSettings MarkGate(string gateKey, bool pointsSetByCaller)
        {
            var settings = mySetting;
            if (settings == null || settings.Gates == null || !settings.CanMarkGate(gateKey))
            {
                return null;
            }
            GateSettings gate = settings.Gates.FirstOrDefault(c => c.Key == gateKey);
            if (gate == null)
            {
                GateInfo info = settings.GatesToBeCapturedMain?.FirstOrDefault(c => c.Key == gateKey);
                if (info == null)
                {
                    return null;
                }
                gate = new GateSettings(info.Size) { Key = gateKey, Caption = info.GetGateCaption(settings.Gates) };
                settings.Gates.Add(gate);
            }
            if (!pointsSetByCaller)
            {
                settings.GateMarked(gateKey);
            }
            return gate;
        }

        /// <summary>The configuration changed (the plug-in itself changed it).</summary>
        public void RaiseConfigurationChanged()
        {
            RaiseConfigurationChanged(this, EventArgs.Empty, false);
        }
    }
}

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>The record of a session at a time as logged (not interpolated), with the standard channels asked for.</summary>
        public SessionManager.ChannelsRecord GetSampleWithNoInterpolationAt(string sessionKey, double utcTimeIncludingDay, DataSource.VBoxChannel requiredStandardChannels)
        {
            return GetRecordAt(new PositionChangedEventArgs(sessionKey, utcTimeIncludingDay), true, requiredStandardChannels);
        }
    }
}
