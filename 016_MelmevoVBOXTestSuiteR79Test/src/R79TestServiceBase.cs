/*
 * Derives per-record channels for an R79 lane change test and keeps the state they need across a
 * scan or an online stream. Scan start and online connection reset the lateral acceleration filter
 * and the jerk smoother, and they choose the vehicle corner points. Each GNSS group record is then
 * filtered, turned into absolute acceleration and lateral jerk, and checked against the configured
 * lanes for a side change. The running values live on the plugin, so records must arrive in time
 * order for the differences to hold, and MovingAverageFilter does the jerk smoothing.
 */
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Adas;
using Melmevo.Libraries.Adas.Extensions;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Melmevo.VBOXTestSuite.R79Test
{
    /// <summary>
    /// Averages the most recent values over a fixed window. The window is primed with the first
    /// value, so early output starts at that value rather than being pulled towards zero.
    /// </summary>
    public class MovingAverageFilter
    {
        internal MovingAverageFilter(int size)
        {
            // The window is twice the requested size, so the service's quarter-second size gives a
            // half-second average; the service always passes at least 1.
            filterSize = size * 2;
            filterQueue = new Queue<double>(filterSize);
        }

        internal double GetNextValue(double newValue)
        {
            // This is only true on the first call, which fills the queue with copies of the first
            // value; after that the queue stays at full length.
            while (filterQueue.Count < filterSize)
                filterQueue.Enqueue(newValue);

            filterQueue.Enqueue(newValue);
            while (filterQueue.Count > filterSize)
                filterQueue.Dequeue();

            // With size 1 (window 2), inputs 3 then 7 return 3 from [3,3] and then 5 from [3,7].
            return filterQueue.Average(x => x);
        }

        private readonly Queue<double> filterQueue;
        private readonly int filterSize;
    }

    /// <summary>
    /// Base class for R79 Lane Change test service method.
    /// </summary>
    /// <typeparam name="Plugin">ViewModel of the type</typeparam>
    /// <typeparam name="TestResult">Test result class</typeparam>
    /// <typeparam name="LineResult">Line result class</typeparam>
    public abstract class R79TestServiceBase<Plugin, TestResult, LineResult> : SurveyTestServiceBase<Plugin, TestResult, LineResult>
        where Plugin : R79TestViewModelBase<TestResult, LineResult>
        where TestResult : TestRunResultBase
        where LineResult : TestRunLineResultBase
    {
        /// <summary>
        /// Method where plugin has been loaded and can be accessed.
        /// </summary>
        /// <param name="plugin"></param>
        protected override void PluginLoaded(Plugin plugin)
        {
            base.PluginLoaded(plugin);

            // Lanes are refreshed here and again on every configuration change, so the lane list
            // follows the settings.
            PopulateSettingsCommands(plugin);
            RefreshLanes(plugin);
        }

        /// <summary>
        /// Called when settings change
        /// </summary>
        /// <param name="plugin">The plugin.</param>
        protected override void OnConfigurationChanged(Plugin plugin)
        {
            base.OnConfigurationChanged(plugin);

            RefreshLanes(plugin);
        }

        /// <summary>
        /// Method called when online mode is entered to update plugin.
        /// </summary>
        /// <param name="session">Online mode session.</param>
        /// <param name="plugin">Plugin Session.</param>
        protected override void OnOnlineConnection(OnlineEmptySession session, Plugin plugin)
        {
            base.OnOnlineConnection(session, plugin);
            // Fresh filter state at the live log rate. Clearing the smoother makes the next GNSS
            // record rebuild it for this rate.
            plugin.LatAccFilter = new ButterworthFilter(session.LogRate, 0.5, 4);
            plugin.LateralJerkSmoother = null;
            plugin.Corners = null;
            plugin.OnlineCorners = plugin.CurrentOnlineSessionData?.VehiclePoints;
            RefreshLaneDepartures(plugin);
        }

        /// <summary>
        /// Method to reset session information when empty session stream is updated (default online session).
        /// </summary>
        /// <param name="plugin">Plugin to reset.</param>
        /// <param name="session">Empty session.</param>
        protected override void OnlineEmptySessionDataChanged(Plugin plugin, OnlineEmptySession session)
        {
            base.OnlineEmptySessionDataChanged(plugin, session);

            plugin.OnlineCorners = plugin.IsInOnlineMode ? plugin.CurrentOnlineSessionData?.VehiclePoints : null;

            RefreshLaneDepartures(plugin);
        }

        /// <summary>
        /// See which channels are required to be present in the session to scan it.
        /// </summary>
        /// <param name="session">Session.</param>
        /// <param name="plugin">Plugin.</param>
        /// <returns>List of channels required for plugin to data scan or collect data.</returns>
        protected override IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, Plugin plugin)
        {
            yield return session.GetSessionChannelInfo(VBoxChannel.Latitude);
            yield return session.GetSessionChannelInfo(VBoxChannel.Longitude);
            yield return session.GetSessionChannelInfo(VBoxChannel.Height);
        }

        protected override IEnumerable<SessionChannelInfo> GetDependantChannelsForPluginDefinedChannel(SessionBase session, Plugin plugin, PluginDefinedChannel pluginChannel)
        {
            // All three derived channels come from lateral acceleration, so any of them pulls that
            // channel in. Lane Cross and the range channels fall to the default and add no
            // dependency.
            switch (pluginChannel.Channel.Name)
            {
                case "Absolute Lateral Acceleration":
                case "Lat_Accel_Filtered":
                case "Lateral Jerk":
                    yield return session.GetSessionChannelInfo(ChannelNames.LateralAcceleration, plugin);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Occurs when session scan is complete.
        /// </summary>
        /// <param name="plugin">Information about the R79 plugin.</param>
        /// <param name="session">Session.</param>
        protected override void OnSessionScanFinished(Plugin plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);

            // Departures gathered during the scan are discarded when it ends; in online mode they
            // are rebuilt for the live stream.
            plugin.LaneDepartures.Clear();
            if (plugin.IsInOnlineMode)
            {
                RefreshLaneDepartures(plugin);
            }
        }

        protected override void OnSessionScanInitiated(Plugin plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);

            plugin.LatAccFilter = new ButterworthFilter(sessionInfo.Session.LogRate, 0.5, 4);
            plugin.LateralJerkSmoother = null;

            // With vehicle dimensions on, the session's corner points are used; otherwise the
            // vehicle is a single point, which LaneCrossNotApplicableWhenNoDimensions can exclude
            // from lane checks.
            if (plugin.MapVM?.VehicleDimensionToggled ?? false)
                plugin.Corners = sessionInfo.SessionData.VehiclePoints;
            else
                plugin.Corners = new List<VehiclePoint>() { new VehiclePoint(1, 0, 0) };

            RefreshLaneDepartures(plugin);
        }

        protected override void OnRecordReceivedPreProcess(Plugin plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            if (record is GNSSGroupChannelsRecord gNSSGroupChannelsRecord)
            {
                if (plugin.LateralJerkSmoother == null)
                {
                    // Quarter of a second of samples, with 5 Hz assumed when the log rate is
                    // unknown. At 100 Hz this gives 25, and the window holds 50 samples (0.5 s).
                    // Any rate below 4 Hz floors to 0 and is raised to 1.
                    int filterSize = Math.Max(1, Convert.ToInt32(Math.Floor((session.LogRate != 0 ? session.LogRate : 5) * 0.25)));
                    plugin.LateralJerkSmoother = new MovingAverageFilter(filterSize);
                }

                // A missing lateral acceleration is read as 0 g and still feeds the filter and the
                // jerk difference.
                double lateralAccValue = record.GetChannelValue(ChannelNames.LateralAcceleration, plugin) ?? 0.0;
                double latAccFilterValue = plugin.LatAccFilter.GetNextValue(lateralAccValue);
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Lat_Accel_Filtered", latAccFilterValue), plugin);

                double absoluteLateralAccelerationValue = Math.Abs(latAccFilterValue);
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Absolute Lateral Acceleration", absoluteLateralAccelerationValue), plugin);

                double lateralJerkValue = latAccFilterValue * AccelerationConstants.DefaultGToMetresPerSecondSquared;
                double filteredLateralJerkValue = plugin.LateralJerkSmoother.GetNextValue(lateralJerkValue);
                // Jerk is the change in smoothed acceleration (m/s²) since the previous GNSS
                // record, times the log rate (5 Hz if the rate is 0). At 100 Hz, 1.00 then 1.02
                // gives 0.02 × 100 = 2 m/s³.
                double deltaFilteredLateralJerkValue = filteredLateralJerkValue - plugin.PreviousLateralJerk;
                double deltaFilteredLateralJerkValueTransformedIntoSecond = deltaFilteredLateralJerkValue * (session.LogRate != 0 ? session.LogRate : 5);
                record.AddOrModifyChannelValue(session, new MelmevoChannel("Lateral Jerk", deltaFilteredLateralJerkValueTransformedIntoSecond), plugin);

                if (plugin.MySetting is R79SettingsBase setting)
                {
                    // Options are built once and reused. ChannelNameFormat makes the per-point
                    // distance channels match the range channels the view model declares.
                    if (plugin.Options == null)
                    {
                        plugin.Options = new LaneDepartureOptions
                        {
                            CalculationMode = LaneSeperationCalculationMode.ShortestDistance,
                            MeasureToNearestSide = false,
                            MeasureMinimumDistance = false,
                            MeasureToAllSides = true,
                            MeasureToEntrancePoints = false,
                            SetNegativeSide = LaneSide.Left,
                            VehicleToAllSideChannelNameFormat = R79TestViewModelBase<TestResult, LineResult>.ChannelNameFormat
                        };
                    }
                    List<Point> vehiclePoints = plugin.Corners.Select(c => new Point(c.X, c.Y)).ToList();

                    // Lane sides are skipped when there are no corners, or when there is one point
                    // and the derived class marks lane cross not applicable. A null here gives
                    // Lane Cross 0 for this record and the next.
                    List<(string LaneId, int Side)> computedLanesSides = vehiclePoints.Count < 1 || (vehiclePoints.Count == 1 && plugin.LaneCrossNotApplicableWhenNoDimensions) ? null :
                        gNSSGroupChannelsRecord.DepartsLane(session, plugin, plugin.LaneDepartures, setting.Lanes, vehiclePoints, null, plugin.Options);
                    bool? change = null;

                    // Sides are compared by index, and only when both lists exist with equal
                    // length. A crossing is a matching lane ID with a different side, and the
                    // first one ends the loop. For example, previous [(L1,-1),(L2,1)] against
                    // current [(L1,1),(L2,1)] is a crossing at index 0.
                    if (computedLanesSides != null && plugin.PreviousLaneSideValue != null && computedLanesSides.Count == plugin.PreviousLaneSideValue.Count)
                    {
                        for (int i = 0; i < computedLanesSides.Count; i++)
                        {
                            change = (computedLanesSides[i].LaneId == plugin.PreviousLaneSideValue[i].LaneId)
                                && (computedLanesSides[i].Side != plugin.PreviousLaneSideValue[i].Side);
                            if (change == true)
                            {
                                break;
                            }
                        }
                    }

                    plugin.PreviousLaneSideValue = computedLanesSides;
                    // 1 means a side changed. -1 means sides were compared and none changed. 0
                    // means no comparison: a first record, null or mismatched lists, or empty
                    // lists.
                    var changeInt = change.HasValue ? (change == true ? 1 : -1) : 0;
                    record.AddOrModifyChannelValue(session, new MelmevoChannel("Lane Cross", changeInt), plugin);
                }
                // This runs for every GNSS record, even without R79 settings, so the next jerk
                // difference has this smoothed value to work from.
                plugin.PreviousLateralJerk = filteredLateralJerkValue;
            }
        }
    }
}
