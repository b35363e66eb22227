using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// The channels that the plug-in offers to its settings, graph and dashboard, its validation
    /// messages and the flags its views read.
    /// </summary>
    public abstract partial class PluginViewModelBase
    {
        private List<PluginDefinedChannel> channelsComputedByPluginCached;

        /// <summary>Set by the tests of the suite: asynchronous work reports its exceptions here instead of the user.</summary>
        public static Action<Exception> AsyncOperationExceptionHandlerInTestMode { get; set; }

        /// <summary>True while the suite's own tests drive the plug-ins.</summary>
        public static bool IsInTestMode { get; set; }

        /// <summary>The folder of the data file the user opened last, where the next open dialog starts.</summary>
        public static string LastUsedDataFileDirectory { get; set; }

        /// <summary>Guards the sample collections shared by the plug-ins of a host.</summary>
        public static readonly object SampleCollectionLocker = new object();

        /// <summary>The colour of the gate selected on the map.</summary>
        public static Color SelectedGateColour => Colors.Orange;

        /// <summary>The channel the graph's X axis shows when the plug-in starts: the elapsed time unless the plug-in says.</summary>
        public virtual MelmevoChannel GraphDefaultXAxis => new MelmevoChannel("Elapsed time", 0, VBoxChannel.None);

        /// <summary>The channels the graph shows when the plug-in starts; none unless the plug-in says.</summary>
        public virtual IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis => Enumerable.Empty<DefaultYAxisChannel>();

        public virtual IEnumerable<ExportMenuItemInfo> AdditionalExportMenuItems => null;

        public virtual ICommand AdditionalExportCommand => null;

        /// <summary>The time events the plug-in asks the user to mark; none unless it says.</summary>
        protected internal virtual IEnumerable<TimeEventType> TimeEventsToBeCaptured => null;

        /// <summary>The type of the plug-in's session data (its SessionDataBase), made for each session; none unless it says.</summary>
        public virtual Type SessionDataType => null;

        /// <summary>The channels the plug-in computes, as last read (null to read them again).</summary>
        internal List<PluginDefinedChannel> ChannelsComputedByPluginCached
        {
            get => channelsComputedByPluginCached;
            set => channelsComputedByPluginCached = value;
        }

        /// <summary>The channels the plug-in computes, read once from ChannelsComputedByPlugin.</summary>
        internal List<PluginDefinedChannel> ChannelsComputedByPluginMain
        {
            get
            {
                if (channelsComputedByPluginCached == null)
                {
                    channelsComputedByPluginCached = ChannelsComputedByPlugin?.ToList() ?? new List<PluginDefinedChannel>();
                }
                return channelsComputedByPluginCached;
            }
        }

        /// <summary>The prefix of the names of the channels the plug-in adds to a session.</summary>
        public string PluginChannelPrefix => PluginID + "_";

        public List<ChannelInfo> AvailableCommonChannels => AvailableChannels;

        public List<ChannelInfo> AvailableCommonChannelsExcludingPluginDefinedChannels => AvailableChannels.Where(c => !c.DefinedByPlugin).ToList();

        public List<ChannelInfo> AvailableCommonAdditionalChannelsExcludingPluginDefinedChannels => AvailableCommonChannelsExcludingPluginDefinedChannels;

        public List<ChannelInfo> AvailableCommonChannelsIncludingBrakeTrigger => AvailableChannels;

        public List<ChannelInfo> AvailableChannelsForDashboard => AvailableChannels;

        public List<IChannelDropDownItem> AvailableLineConditionChannels => AvailableChannels.Cast<IChannelDropDownItem>().ToList();

        public List<IChannelDropDownItem> PassConditionChannels => AvailableChannels.Concat(ExtraPassConditionChannels).Cast<IChannelDropDownItem>().ToList();

        public List<IChannelDropDownItem> ToleranceConditionChannels => AvailableChannels.Cast<IChannelDropDownItem>().ToList();

        public List<ChannelInfo> AvailableTriggerChannels => AvailableChannels.Where(c => c.Channel?.StandardChannel == VBoxChannel.BrakeTrigger).ToList();

        /// <summary>The brake trigger channels and the captured gates, which can start or end a test.</summary>
        public List<IChannelDropDownItem> AvailableTriggerChannelsAndGates => AvailableTriggerChannels.Cast<IChannelDropDownItem>().ToList();

        public List<TimeEvent> AvailableTimeEvents => CurrentSessionData?.TimeEvents?.ToList() ?? new List<TimeEvent>();

        /// <summary>The gates offered on the map: the captured ones.</summary>
        public ObservableCollection<GateSettings> GatesDataSource => mySetting?.Gates;

        public TimeEvent CurrentlySelectedTimeEvent { get; set; }

        public LayoutContext CurrentContext { get; set; }

        public SessionDataBase CurrentOnlineSessionData => OnlineNoSessionPluginLevelSessionInfo?.SessionData;

        public Dictionary<string, Color> PastSessionColorsBeforeCut { get; } = new Dictionary<string, Color>();

        public List<ChannelSmoothingInfo> SmoothingInformationHavingSmoothLevels { get; set; } = new List<ChannelSmoothingInfo>();

        /// <summary>The most samples any channel is smoothed over.</summary>
        public int HighestSmoothingLevel => SmoothingInformation.Count == 0 ? 0 : SmoothingInformation.Max(c => (int)c.SmoothLevel);

        public List<ValidationMessage> ValidationMessages { get; } = new List<ValidationMessage>();

        public string DataValidationMessage { get; set; }

        public string DataBasedWarningMessage { get; set; }

        public bool DataInValid => !string.IsNullOrEmpty(DataValidationMessage);

        public bool ConfigurationInvalid { get; set; }

        public bool? HasPluginProcessedChannel { get; set; }

        public bool HasTestProcessedChannel => ChannelsComputedByPluginMain.Any(c => c.ComputedWhileTestProcessing);

        public virtual bool HasSettings => mySetting != null;

        public bool IsCustom { get; set; }

        public bool IsAnyFileModified { get; set; }

        public bool ShowCalibrationDataLogWarning { get; set; }

        public bool SessionFiltered { get; set; }

        public bool GateElevationDetailsChanged { get; set; }

        public bool OutlineFilesModifiedByPlugin { get; set; }

        public bool ReportExported { get; set; }

        public string ReportExportingFolder { get; set; }

        public bool InitialSettingsDialogOpeningForCustomSettings { get; set; }

        public bool RequireDistanceTravelledInformationInAllChannelGroup { get; set; }

        public bool RequireElapsedTimeInformationInAllChannelGroup { get; set; }

        public bool IsMapLayoutVisible { get; set; }

        public bool IsVideoLayoutVisible { get; set; }

        public bool HasVideoFile { get; set; }

        public bool LayoutReArranging { get; set; }

        public DateTime RibbonMenuLastClosedTime { get; set; }

        public bool ShowHeatmap { get; set; }

        /// <summary>The plug-in's version, as shown to the user.</summary>
        public string VersionText => Version?.ToString();

        /// <summary>The heading of the test with its values in the user's units.</summary>
        public string HeadingWithParametersToDisplay
        {
            get
            {
                var heading = mySetting?.HeadingWithParameters;
                if (heading == null)
                {
                    return Title;
                }
                object[] values = heading.Elements.Select(e => (object)(e.Text ?? (e.Value.HasValue ? e.Value.Value.ToString("0.##") : string.Empty))).ToArray();
                return values.Length == 0 ? heading.Text : string.Format(heading.Text, values);
            }
        }
    }
}
