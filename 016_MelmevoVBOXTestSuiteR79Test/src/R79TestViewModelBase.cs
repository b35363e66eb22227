/*
 * Declares the plugin state and the channel list for the R79 lane change test, plus base settings
 * that supply its lanes. The internal properties hold the running state the service writes on each
 * GNSS record: filters, the previous smoothed value, the previous lane sides and the departure
 * options. The channel list pairs four fixed derived channels with one range channel per lane and
 * vehicle point. Their names must match the strings the service writes, which is why they are kept
 * as constants here.
 */
using Melmevo.Core;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.Libraries.Adas;
using Melmevo.Libraries.Adas.Extensions;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.R79Test
{
    /// <summary>
    /// Base class for VBOX Touch Lane Departure Test plugin.
    /// </summary>
    /// <typeparam name="TestRunResultClass">Test Result Class</typeparam>
    /// <typeparam name="TestRunLineResultClass">Line Result Class</typeparam>
    [DataContract]
    public abstract class R79TestViewModelBase<TestRunResultClass, TestRunLineResultClass> : SurveyViewModelBase<TestRunResultClass, TestRunLineResultClass>
        where TestRunResultClass : TestRunResultBase
        where TestRunLineResultClass : TestRunLineResultBase
    {
        internal ButterworthFilter LatAccFilter { get; set; }

        /// <summary>
        /// The service creates this lazily from the log rate and clears it at each scan start or
        /// online connection, so it picks up the new rate.
        /// </summary>
        internal MovingAverageFilter LateralJerkSmoother { get; set; }

        /// <summary>
        /// Holds the smoothed lateral acceleration in m/s² from the previous GNSS record, not a
        /// jerk value; the service subtracts it to get jerk.
        /// </summary>
        internal double PreviousLateralJerk { get; set; }

        /// <summary>
        /// Lane ID and side pairs from the last record, or null when they weren't computed; they
        /// are compared by index with the next record's list.
        /// </summary>
        internal List<(string LaneId, int Side)> PreviousLaneSideValue { get; set; }

        internal LaneDepartureOptions Options { get; set; }

        /// <summary>
        /// Gets a value indicating whether lane cross is not applicable
        /// when no vehicle dimensions are available.
        /// </summary>
        protected internal virtual bool LaneCrossNotApplicableWhenNoDimensions
        {
            get
            {
                // Returns false, so a single point is still checked against lanes. An override
                // returning true makes the service skip the check and write Lane Cross 0 when only
                // one point exists.
                return false;
            }
        }

        #region Protected / Internal Override Properties
        /// <summary>
        /// Gets a value indicating whether session needs to be rescaned when vehicle dimension changes.
        /// </summary>
        protected override bool RescanSessionOnVehicleDimensionChange => true;

        /// <summary>
        /// Gets a value indicating the checking mode to be used in online tests
        /// </summary>
        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode => OnlineTestRunsCheckingMode.None;

        #region List of Channels that this Test generates
        /// <summary>
        /// Four fixed channels in g, g, m/s³ and no unit, then the range channels. The names are
        /// the same constants the service writes into each record.
        /// </summary>
        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                yield return new PluginDefinedChannel(new MelmevoChannel(AbsoluteLateralAccelerationChannelName, 0, VBoxChannel.None, "g"),
                mapper: null, hasSessionBasedRangeExtents: false, hasUserDefinedRangeExtents: false, hasConstantRangeMaximum: false, graphMaximum: 0, forceIntegerAxisLabels: false);

                yield return new PluginDefinedChannel(new MelmevoChannel(LatAccFilteredChannelName, 0, VBoxChannel.None, "g"),
                mapper: null, hasSessionBasedRangeExtents: false, hasUserDefinedRangeExtents: false, hasConstantRangeMaximum: false, graphMaximum: 0, forceIntegerAxisLabels: false);

                yield return new PluginDefinedChannel(new MelmevoChannel(LateralJerkChannelName, 0, VBoxChannel.None, "m/s³"),
                mapper: null, hasSessionBasedRangeExtents: false, hasUserDefinedRangeExtents: false, hasConstantRangeMaximum: false, graphMaximum: 0, forceIntegerAxisLabels: false);

                yield return new PluginDefinedChannel(new MelmevoChannel(LaneCrossChannelName, 0, VBoxChannel.None),
                    mapper: null, hasSessionBasedRangeExtents: false, hasUserDefinedRangeExtents: false, hasConstantRangeMaximum: false, graphMaximum: 0, forceIntegerAxisLabels: false);

                foreach (PluginDefinedChannel channel in RangeChannels)
                    yield return channel;
            }
        }
        #endregion
        /// <summary>
        /// One distance channel in metres per lane and per vehicle point number, named with
        /// ChannelNameFormat to match the departure channels the service's options produce. Nothing
        /// is yielded unless the settings are R79 settings.
        /// </summary>
        protected IEnumerable<PluginDefinedChannel> RangeChannels
        {
            get
            {
                if (MySetting is R79SettingsBase setting)
                {
                    List<int> vehiclePointsCount = new List<int>();

                    // Point numbers are gathered only when vehicle dimensions are on, from every
                    // loaded or loading session and, when online, from the live data. Sessions
                    // without vehicle points add nothing.
                    if (MapVM?.VehicleDimensionToggled ?? false)
                    {
                        if (HasSessions || HasSessionsLoading)
                        {
                            vehiclePointsCount.AddRange(
                                SessionInfoList.SelectMany(x =>
                                {
                                    if (x.SessionData?.VehiclePoints == null)
                                    {
                                        IEnumerable<int> data = new List<int>();

                                        return data;
                                    }

                                    return x.SessionData.VehiclePoints.Select(p => p.No);
                                }).ToList());
                        }

                        if (IsInOnlineMode)
                        {
                            if (CurrentOnlineSessionData?.VehiclePoints != null)
                            {
                                vehiclePointsCount.AddRange(
                                CurrentOnlineSessionData.VehiclePoints.Select(d => d.No));
                            }
                        }
                    }

                    // This uses the highest point number rather than the number of points, and 1
                    // when none were found. For example, two lanes with a highest number of 4 give
                    // eight channels, RangeP1 to RangeP4 for each lane's ID.
                    int maxPoints = vehiclePointsCount.Any() ? vehiclePointsCount.Max() : 1;

                    foreach (var lane in setting.Lanes)
                    {
                        for (int i = 1; i <= maxPoints; i++)
                        {
                            yield return new PluginDefinedChannel(new MelmevoChannel(string.Format(ChannelNameFormat, i.ToString("0"), lane.Id), 0, VBoxChannel.None, "m"),
                                mapper: null, hasSessionBasedRangeExtents: false, hasUserDefinedRangeExtents: false, hasConstantRangeMaximum: false, graphMaximum: 0, forceIntegerAxisLabels: false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets a list of channels that will appear on the graph tab when session is loaded first time
        /// </summary>
        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                // The speed channel is selected by its VBOX channel type with an empty name; the
                // other two are the plugin's own derived channels.
                yield return new DefaultYAxisChannel(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));

                yield return new DefaultYAxisChannel(new MelmevoChannel(AbsoluteLateralAccelerationChannelName, 0, VBoxChannel.None));
                yield return new DefaultYAxisChannel(new MelmevoChannel(LateralJerkChannelName, 0, VBoxChannel.None));
            }
        }
        #endregion

        /// <summary>
        /// Column keys for the results table. The channel name constants below must stay identical
        /// to the literals the service writes, and ChannelNameFormat takes the point number first,
        /// then the lane ID.
        /// </summary>
        public const string RunDurationColumnKey = "Column_RunDuration";
        public const string MinimumSpeedColumnKey = "Column_MinimumSpeed";
        public const string MaximumSpeedColumnKey = "Column_MaximumSpeed";
        public const string LateralJerkColumnKey = "Column_LateralJerk";
        public const string LaneCrossColumnKey = "Column_LaneCross";
        public const string MaximumLateralAccelerationColumnKey = "Column_MaximumLateralAcceleration";
        public const string LatAccFilteredChannelName = "Lat_Accel_Filtered";
        public const string LaneCrossChannelName = "Lane Cross";
        public const string LateralJerkChannelName = "Lateral Jerk";
        public const string AbsoluteLateralAccelerationChannelName = "Absolute Lateral Acceleration";
        public const string ChannelNameFormat = "RangeP{0}_{1}";
    }

    /// <summary>
    /// VBox Touch Plugin settings class
    /// </summary>
    [DataContract]
    public abstract class R79SettingsBase : SurveySettingsBase
    {
        public const double DefaultGateWidth = 10;

        /// <summary>
        /// Format passed to CreateLanes when the lane list is first built.
        /// </summary>
        protected internal const string LaneIdFormat = "L{0}";
        public const double MaximumLateralJerk = 0.5098581064889641;

        /// <summary>
        /// Gets or sets Lane Dimensions
        /// </summary>
        public override System.Collections.Generic.List<Libraries.Adas.Lane> Lanes
        {
            // If no list was set, the first read builds a default list and stores it.
            get => lanes ?? (lanes = CreateLanes(LaneIdFormat, new System.Windows.Media.Color[] { System.Windows.Media.Colors.DarkGray, System.Windows.Media.Colors.DarkGray }));
            set
            {
                // Assigning the same list instance raises no notification. Any other value, null
                // included, replaces it and notifies; after a null, the next read builds the
                // defaults again.
                if (value == lanes) return;

                lanes = value; OnPropertyChanged(nameof(Lanes), false);
            }
        }
    }
}
