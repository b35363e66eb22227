/*
 * Supplies the park-assist survey plugin with its default graph axes, dashboard gauges, extra
 * result columns and the list of channels it computes, all driven by the settings object cast to
 * ParkAssistSettiings. The computed channel list depends on session data. When vehicle dimensions
 * are toggled on, it scans loaded and online sessions for the highest vehicle point number. It
 * then emits distance channels for each point, one per lane or entrance point, built from the name
 * format constants. ParkAssistValidationRegion reads the TimeSinceStationary channel name from
 * here to build its end condition.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Libraries.Adas;
using Melmevo.Libraries.Adas.Extensions;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.Controls;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    [PluginViewModel(ProductIdentifier = "BAY")]
    [DataContract]
    public class ParkAssistTestViewModel : SurveyViewModelBase<ParkAssistTestResult, ParkAssistLineResult>
    {
        internal const double MaxRangeValue = 1000D;
        /// <summary>
        /// Also referenced by ParkAssistValidationRegion, whose end condition fires once this
        /// channel's value exceeds the configured end value.
        /// </summary>
        internal const string TimeSinceStationaryChannel = "TimeSinceStationary";
        internal const string Closest_ChannelName = "Closest";
        /// <summary>
        /// Point number, then lane or entrance point Id; for example, point 2 and Id 3 give
        /// "p2_3_range".
        /// </summary>
        internal const string VehicleToAllSideChannelNameFormat = "p{0}_{1}_range";
        /// <summary>
        /// Nearest-side distance for a single point; for example, point 2 gives "p2_s_range".
        /// </summary>
        internal const string VehicleToNearestSideChannelNameFormat = "p{0}_s_range";
        /// <summary>
        /// Angle to a lane, keyed only by lane Id, so there is one channel per lane whatever the
        /// number of vehicle points.
        /// </summary>
        internal const string VehicleToLaneAngleChannelNameFormat = "Angle_{0}";

        public override string Description => Properties.Resources.ParkAssistTestDesc;

        public override PluginViewModelBase.Category PluginCategory => PluginViewModelBase.Category.ADAS;

        public override string Title => Properties.Resources.ParkAssistTestTitle;

        protected override bool RescanSessionOnVehicleDimensionChange => true;

        protected override bool IncludePassConditionChannelsAutomaticallyToTestResult => true;

        internal double? StationaryStartTime
        {
            get;
            set;
        }

        internal LaneDepartureOptions Options
        {
            get;
            set;
        }

        public override IEnumerable<DefaultYAxisChannel> GraphDefaultYAxis
        {
            get
            {
                // Speed is always the first axis; Closest is added only when the minimum-distance
                // setting is on.
                yield return new DefaultYAxisChannel(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed));
                if (((ParkAssistSettiings)MySetting).MeasureMinDist)
                {
                    yield return new DefaultYAxisChannel(new MelmevoChannel(Closest_ChannelName, 0, "m"));
                }
            }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Time), new Point(0.10, 0.20), Melmevo.WPF.Controls.DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Point(0.10, 0.5), Melmevo.WPF.Controls.DashboardDataMode.DisplayValue);
                // AvailableChannels may be null before any channels are known; the Closest gauge
                // appears only when a channel of that name actually exists, not merely when the
                // setting is on.
                if (AvailableChannels != null)
                {                    
                    if (AvailableChannels.Any(c => c.ChannelName == Closest_ChannelName))
                    {
                        // Uses a Rect instead of a Point, so this gauge gets a size as well as a
                        // position.
                        yield return new DefaultGaugeLayout(new MelmevoChannel(Closest_ChannelName, 0, "m"), new Rect(0.5,0.2, 0.3,0.55), Melmevo.WPF.Controls.DashboardDataMode.DisplayValue);
                    }
                }
            }
        }

        protected override IEnumerable<TestConfigBasedColumnInfo> TestConfigBasedDynamicColumnsInTestResults
        {
            get
            {
                // Adds two columns for the same Closest channel, one aggregated as Value and one
                // as Minimum; the first arguments, 3 and 4, tell them apart.
                if (((ParkAssistSettiings)MySetting).MeasureMinDist)
                {
                    yield return new TestConfigBasedColumnInfo(new ChannelInfo(new MelmevoChannel(Closest_ChannelName, 0, "m"), null), new ResultColumnAttribute(3, null,
                        false), PluginBase.MultipleRunsTest.eAggregateMode.Value, false);
                    
                    yield return new TestConfigBasedColumnInfo(new ChannelInfo(new MelmevoChannel(Closest_ChannelName, 0, "m"), null), new ResultColumnAttribute(4, null,
                        false), PluginBase.MultipleRunsTest.eAggregateMode.Minimum, false);
                }
            }
        }

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                var settings = (ParkAssistSettiings)MySetting;

                // Emitted unconditionally and sample-based, regardless of settings or session
                // data.
                yield return new PluginDefinedChannel(new MelmevoChannel(TimeSinceStationaryChannel, 0, "s"), null,isSampleBased: true);

                //Plugin defined channels might be dependent on the session data, therefore the below lists all possible channels based on the session data.
                var allChannels = new List<int>();
                // A null MapVM counts as not toggled, which leaves the list empty and the point
                // count at 1.
                if (MapVM?.VehicleDimensionToggled == true)
                {
                    if (HasSessions || this.HasSessionsLoading)
                    {
                        // Sessions with null data or null vehicle points contribute no numbers.
                        allChannels.AddRange(this.SessionInfoList.SelectMany(c => (c.SessionData == null || c.SessionData.VehiclePoints == null) ? new List<int>() : c.SessionData.VehiclePoints.Select(d=>d.No)));
                    }
                    if (this.IsInOnlineMode)
                    {
                        if (CurrentOnlineSessionData?.VehiclePoints != null)
                        {
                            allChannels.AddRange(CurrentOnlineSessionData.VehiclePoints.Select(d => d.No));
                        }
                    }
                }
                // Takes the highest point number, not the count; for example, points numbered 1, 2
                // and 4 give 4, so channels for point 3 are listed too. With no points the loop
                // still runs once, for point 1.
                var maxVehiclePointNo = allChannels.Count > 0 ? allChannels.Max() : 1;
                for (int i = 1; i <= maxVehiclePointNo; i++)
                {
                    string name;
                    if (settings.MeasureToAllSides)
                    {
                        foreach (var lane in settings.Lanes)
                        {
                            // Lanes without a definition get no distance channel.
                            if (lane.Definition == null) continue;
                            name = string.Format(VehicleToAllSideChannelNameFormat, i, lane.Id);
                            yield return new PluginDefinedChannel(new MelmevoChannel(name, 0, "m"), null, false, false, false, 0, false);
                        }                           
                    }
                    // Nearest-side and entrance-point channels need at least one lane in the list;
                    // a lane with a null Definition still counts toward this check.
                    if (settings.Lanes.Count > 0)
                    {
                        if (settings.MeasureToNearestSide)
                        {
                            name = string.Format(VehicleToNearestSideChannelNameFormat, i);
                            yield return new PluginDefinedChannel(new MelmevoChannel(name, 0, "m"), null, false, false, false, 0, false);
                        }

                        if (settings.MeasureToEntrancePoints)
                        {
                            foreach (var entrancePoint in settings.EntrancePoints)
                            {
                                if (!entrancePoint.Empty)
                                {
                                    // Entrance points share the lane name format, so an entrance
                                    // point Id equal to a lane Id yields the same channel name.
                                    name = string.Format(VehicleToAllSideChannelNameFormat, i, entrancePoint.Id);
                                    yield return new PluginDefinedChannel(new MelmevoChannel(name, 0, "m"), null, false, false, false, 0, false);
                                }
                            }                           
                        }
                    }
                    // This is inside the point loop, so Closest is yielded once per point number
                    // under the same name.
                    if (settings.MeasureMinDist)
                    {
                        yield return new PluginDefinedChannel(new MelmevoChannel(Closest_ChannelName, 0, "m"), null, false, false, false, 0, false);
                    }
                }
                // Angle channels are emitted after the point loop, once per defined lane.
                foreach (var lane in settings.Lanes)
                {
                    if(lane.Definition == null) continue;
                    var name = string.Format(VehicleToLaneAngleChannelNameFormat, lane.Id);
                    yield return new PluginDefinedChannel(new MelmevoChannel(name, 0, "degrees"), null, false, false, false, 0, false);
                }
                
            }
        }

        private object cornerLock = new object();

        public ParkAssistTestViewModel()
            : base()
        {
        }
    }
}
