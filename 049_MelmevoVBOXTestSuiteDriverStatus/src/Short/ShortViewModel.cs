/*
 * Holds the short test's view state and declarations. String keys and channel names are shared
 * with ShortCondition and ShortService. It declares three plugin-computed channels, two time
 * events, gauges, a Y axis and three commands. The mutable properties (MarkerStatus, last
 * road/away event times, accumulated time away, inactivity flag, cursor position, metronome
 * player) are read and written by ShortService as line results and records arrive. ShortService's
 * SetInitialValues sets all of them except the cursor and metronome back to zero or "--" on
 * connection, scan, session removal, configuration change and each test run start, completion or
 * reset.
 */
using System.Media;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    #region Using Directives

    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
    using Melmevo.WPF.Controls;

    using Melmevo.VBOXTestSuite.PluginBase.Graph;

    #endregion

    /// <summary>
    /// ShortViewModel class.
    /// </summary>
    [DataContract]
    [PluginViewModel(ProductIdentifier = "DSS")]
    public class ShortViewModel : BaseViewModel<ShortTestResult, ShortLineResult>
    {
        #region Constants

        /// <summary>
        /// Several of these strings are spelled out literally in ShortCondition and ShortService
        /// rather than referenced. ShortService matches them as substrings of condition
        /// descriptions, so a change here must be made in all three places.
        /// </summary>
        public const string TRIGGER = "Trigger";
        /// <summary>
        /// Display name of the time event whose key is T_AWAY_KEY. T_ROAD pairs with T_ROAD_KEY in
        /// the same way.
        /// </summary>
        public const string T_AWAY = "t_Away";
        public const string T_AWAY_KEY = "tAwayKey";
        public const string T_ROAD = "t_Road";
        public const string T_ROAD_KEY = "tRoadKey";
        public const string CONDITION_AWAY = "Condition_Away";
        public const string CONDITION_ROAD = "Condition_Road";
        public const string STATUS_CHANNEL_NAME = "Status";
        public const string T_SEEK_KEY = "tSeekKey";
        public const string METRONOME_KEY = "MetronomeKey";
        public const string INACTIVITY_KEY = "InactivityKey";
        public const string TOGGLE_LINE_RESULTS_KEY = "ToggleLineResultsKey";
        public const string TIME_AWAY_GAUGE_KEY = "Gauge_TimeAway";
        /// <summary>
        /// Status strings that ShortService writes into ShortLineResult.Status.
        /// </summary>
        public const string PASS = "PASS";
        public const string FAIL = "FAIL";
        public const string DISCARD = "DISCARD";
        public const string INACTIVITY_DETECTION_CHANNEL_NAME = "Inactivity Detection Channel";
        public const string TIME_AWAY_CHANNEL_NAME = "Time Away Channel";

        /// <summary>
        /// These three channels are read by ShortCondition's tests and listed in
        /// ChannelsComputedByPlugin. Their values are supplied record by record in
        /// ShortService.OnRecordReceivedPreProcess.
        /// </summary>
        public static readonly MelmevoChannel InactivityChannel = new MelmevoChannel("Inactivity Detection Channel");
        public static readonly MelmevoChannel StatusChannel = new MelmevoChannel("Status");
        public static readonly MelmevoChannel TimeAwayChannel = new MelmevoChannel("Time Away Channel");

        #endregion

        #region Data Members

        /// <summary>
        /// Away-episode state. 0 means none open, 1 means opened by a Condition_Away or Trigger
        /// line, and 2 means opened by a tAwayKey event.
        /// </summary>
        private int markerStatusBackingField;

        /// <summary>
        /// Time of the first position in the last map or graph position change. MoveCursor picks
        /// the result whose start is nearest to it.
        /// </summary>
        private double lastKnownCursorPositionBackingField;

        private bool metronomeOnBackingField;

        /// <summary>
        /// A value of 0 means no road event is recorded. ShortService stores a time only while this
        /// is below 1.0, so the first road event in a run is kept, and it checks inactivity only
        /// when the value is above 1.0.
        /// </summary>
        private double lastRoadEventTimeBackingField;

        /// <summary>
        /// Same rules as the road time. ShortService clears it to 0 when a road line closes an
        /// episode.
        /// </summary>
        private double lastAwayEventTimeBackingField;

        /// <summary>
        /// 0 or 1, taken as the maximum of the road and away inactivity checks.
        /// </summary>
        private double inactivityDetectionBackingField;

        /// <summary>
        /// Created on the first metronome toggle-on and reused afterwards. Stopped when the
        /// metronome is toggled off.
        /// </summary>
        private SoundPlayer clickPlayerBackingField;

        /// <summary>
        /// Sum of measured away durations. Each Condition_Road or tRoadKey line adds its episode's
        /// duration, or 0 when none is found.
        /// </summary>
        private double timeAwayChannelValueBackingField;

        #endregion

        #region Properties

        public double TimeAwayChannelValue
        {
            get => timeAwayChannelValueBackingField;

            set
            {
                timeAwayChannelValueBackingField = value;
                OnPropertyChanged();
            }
        }

        public SoundPlayer ClickPlayer
        {
            get => clickPlayerBackingField;
            set
            {
                clickPlayerBackingField = value;
                OnPropertyChanged();
            }
        }

        public double LastKnownCursorPosition
        {
            get => lastKnownCursorPositionBackingField;

            set
            {
                lastKnownCursorPositionBackingField = value;
                OnPropertyChanged();
            }
        }

        public bool MetronomeOn
        {
            get => metronomeOnBackingField;

            set
            {
                metronomeOnBackingField = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ShortService moves this 0→1 on Condition_Away or Trigger, from 0 or 1 to 2 on tAwayKey
        /// (discarding the open Condition_Away row when leaving 1), 1→0 on Condition_Road, and 2→0
        /// on tRoadKey.
        /// </summary>
        public int MarkerStatus
        {
            get => markerStatusBackingField;
            set
            {
                // Integers that differ do so by at least 1, which is beyond the 1e-05 tolerance,
                // so only exact repeats skip the notification.
                if (Maths.Compare(value, markerStatusBackingField, 1e-05) == ValueIs.Equal)
                {
                    return;
                }

                markerStatusBackingField = value;
                OnPropertyChanged();
            }
        }

        public double LastRoadEventTime
        {
            get => lastRoadEventTimeBackingField;
            set
            {
                // Writing 0 over 0 during a reset raises no notification.
                if (Maths.Compare(value, lastRoadEventTimeBackingField, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                lastRoadEventTimeBackingField = value;
                OnPropertyChanged();
            }
        }

        public double LastAwayEventTime
        {
            get => lastAwayEventTimeBackingField;
            set
            {
                if (Maths.Compare(value, lastAwayEventTimeBackingField, 1e-11) == ValueIs.Equal)
                {
                    return;
                }

                lastAwayEventTimeBackingField = value;
                OnPropertyChanged();
            }
        }

        public double InactivityDetection
        {
            get => inactivityDetectionBackingField;
            set
            {
                if (Maths.Compare(value, inactivityDetectionBackingField, 1e-11) ==
                    ValueIs.Equal)
                {
                    return;
                }

                inactivityDetectionBackingField = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Overrides

        public override string Description
        {
            get { return Resources.Description; }
        }

        public override string PluginSpecificRibbonGroupCaption
        {
            get { return Resources.PluginButtonsGroupNameShort; }
        }

        public override string Title
        {
            get { return Resources.PluginTitleShort; }
        }

        /// <summary>
        /// Hides the description column in the line result grid.
        /// </summary>
        protected override bool HideDescriptionColumnInLineResultGrid
        {
            get { return true; }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            // Six digital gauges. The time-away gauge uses the key that
            // ShortService.GetCustomGaugeValue answers from the Time Away Channel.
            get
            {
                yield return new DefaultGaugeLayout(SpeedChannel, new Point(0, 0), DashboardDataMode.Digital);
                yield return new DefaultGaugeLayout(AUDIO_WARNING_GAUGE_KEY, new Point(0.4, 0.44), DashboardDataMode.Digital);
                yield return new DefaultGaugeLayout(PASS_FAIL_GAUGE_KEY, new Point(0.4, 0), DashboardDataMode.Digital);
                yield return new DefaultGaugeLayout(TRIGGER_GAUGE_KEY, new Point(0.4, 0.22), DashboardDataMode.Digital);
                yield return new DefaultGaugeLayout(VISUAL_WARNING_GAUGE_KEY, new Point(0.4, 0.66), DashboardDataMode.Digital);
                yield return new DefaultGaugeLayout(TIME_AWAY_GAUGE_KEY, new Point(0, 0.66), DashboardDataMode.Digital);
            }
        }

        protected override IEnumerable<CustomGaugeInfo> PluginSpecificCustomGauges
        {
            get
            {
                // The plugin's own time-away gauge comes first, then the base gauges. A null base
                // list is skipped.
                yield return GetGauge(TIME_AWAY_GAUGE_KEY, "TimeAway");
                var previousCustomGauges = base.PluginSpecificCustomGauges;
                if (previousCustomGauges != null)
                {
                    foreach (var item in previousCustomGauges)
                    {
                        yield return item;
                    }
                }
            }
        }

        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                var setting = MySetting as ShortSettings;
                // The Y axis gets the trigger channel only when one is configured; otherwise it
                // has no default channels.
                if (setting?.TriggerChannel != null)
                {
                    yield return new DefaultYAxisChannel(setting.TriggerChannel.Channel);
                }
            }
        }

        protected override IEnumerable<PluginBase.TimeEventType> TimeEventsToBeCaptured
        {
            get
            {
                // tAwayKey and tRoadKey are the keys ShortCondition watches with
                // TimeEventTypeCondition. ShortService treats them as opening and closing an away
                // episode (Status 2, then 0).
                yield return new PluginBase.TimeEventType(T_AWAY_KEY, T_AWAY, Colors.HotPink, true,
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/away-16.png",
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/away-32.png");

                yield return new PluginBase.TimeEventType(T_ROAD_KEY, T_ROAD, Colors.DeepPink, true,
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/road-16.png",
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/road-32.png");
            }
        }

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // ShortService writes these three channel values only into records that share a
                // group with each channel. Base-computed channels follow, and a null base list is
                // skipped.
                yield return new PluginDefinedChannel(InactivityChannel);
                yield return new PluginDefinedChannel(StatusChannel);
                yield return new PluginDefinedChannel(TimeAwayChannel);
                var previousCustomGauges = base.ChannelsComputedByPlugin;
                if (previousCustomGauges != null)
                {
                    foreach (var item in previousCustomGauges)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// ShortService.OnPressingPluginSpecificCommand handles these keys. tSeekKey moves to 4 s
        /// before the nearest result, MetronomeKey toggles the looping click track, and
        /// ToggleLineResultsKey flips the setting and shows or hides the line grid.
        /// </summary>
        public override IEnumerable<PluginSpecificCommandInfo> PluginSpecificCommandInfos
        {
            get
            {
                // All three commands sit on the Home tab and are identified by their key
                // constants.
                yield return new PluginSpecificCommandInfo(T_SEEK_KEY,
                    Resources.tSeekButtonText,
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/move-back-16.png",
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/move-back-32.png",
                    Resources.tSeekButtonTooltip, ePluginCommandTab.Home);

                yield return new PluginSpecificCommandInfo(METRONOME_KEY,
                    Resources.ToggleMetronome,
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/metronome-16.png",
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/metronome-32.png",
                    Resources.ToggleMetronome, ePluginCommandTab.Home);

                yield return new PluginSpecificCommandInfo(TOGGLE_LINE_RESULTS_KEY,
                    Resources.ToggleLineResults,
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/line-results-16.png",
                    "/Melmevo.VBOXTestSuite.DriverStatusMonitoringTest;component/Images/line-results-32.png",
                    Resources.ToggleLineResults, ePluginCommandTab.Home);
            }
        }


        #endregion
    }
}
