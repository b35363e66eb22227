/*
 * Drives the Park Assist survey test as a session is loaded, scanned or streamed online. On each
 * GNSS record it derives a TimeSinceStationary channel and, when vehicle corners are known, runs
 * the lane-departure calculation against the configured lanes and entrance points. Several
 * handlers share the plugin's Corners, OnlineCorners, LaneDepartures, StationaryStartTime and
 * Options. Session and connection events reset or reload the corners and then call
 * RefreshLaneDepartures. Configuration and load events redraw the lanes and entrance points on the
 * map.
 */
using Melmevo.Libraries.Adas;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.Libraries.Adas.Extensions;
using Melmevo.DataSource;
using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.ParkAssistTest
{
    /// <summary>
    /// Defines the business logic for Park Assist Test.
    /// </summary>
    public class ParkAssistTestService : SurveyTestServiceBase<ParkAssistTestViewModel, ParkAssistTestResult, ParkAssistLineResult>
    {
        protected override void OnConfigurationChanged(ParkAssistTestViewModel plugin)
        {
            base.OnConfigurationChanged(plugin);
            this.RefreshLanesInMap(plugin);
        }

        /// <summary>
        /// The best heading channel is the only channel this method requests.
        /// </summary>
        protected override IEnumerable<SessionChannelInfo> GetRequiredChannelsForData(SessionBase session, ParkAssistTestViewModel plugin)
        {
            yield return session.GetBestHeadingChannel();
        }

        protected override void OnlineEmptySessionDataChanged(ParkAssistTestViewModel plugin, OnlineEmptySession session)
        {
            base.OnlineEmptySessionDataChanged(plugin, session);
            // OnlineCorners holds the vehicle points only while in online mode. Otherwise it
            // becomes null, and a null collection skips the empty-check below because null?.Count
            // == 0 is false.
            plugin.OnlineCorners = plugin.IsInOnlineMode ? plugin.CurrentOnlineSessionData?.VehiclePoints : null;
            plugin.Corners = null;
            // if no dimensions are selected while creating project, then the online corners collection is empty
            if (plugin.OnlineCorners?.Count == 0)
            {
                // particularly in Online mode, even when vehicle dimensions are not present, then also plugin experienced the result
                // exception because of [0, 0] in corners and in the Extensions DepartsLane method. So to tackle it consider first point as 
                // [0, 0] by default.
                plugin.OnlineCorners.Add(new VehiclePoint(1, 0, 0));
            }

            this.RefreshLaneDepartures(plugin);
        }

        protected override void PluginLoaded(ParkAssistTestViewModel plugin)
        {
            base.PluginLoaded(plugin);
            this.PopulateSettingsCommands(plugin);
            this.RefreshLanesInMap(plugin);
        }

        /// <summary>
        /// Previous departures and corners are discarded at the end of every scan. Departures are
        /// recalculated here only for online sessions.
        /// </summary>
        protected override void OnSessionScanFinished(ParkAssistTestViewModel plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);
            plugin.LaneDepartures.Clear();
            plugin.Corners = null;
            // when we use to scan the OnlineSession, none of the record would come in OnSessionScanFinished.
            // hence until and unless the online session is not scanned on complete file, the corners for online
            // session would be settled.
            if (session is OnlineSession)
            {
                this.RefreshLaneDepartures(plugin);
            }
        }

        protected override void OnOnlineConnection(OnlineEmptySession session, ParkAssistTestViewModel plugin)
        {
            base.OnOnlineConnection(session, plugin);
            plugin.Corners = null;
            // Unlike OnlineEmptySessionDataChanged, this copies the vehicle points without
            // checking IsInOnlineMode. The single VehiclePoint(1, 0, 0) is added only when the
            // collection exists but is empty.
            plugin.OnlineCorners = plugin.CurrentOnlineSessionData?.VehiclePoints;
            // if no dimensions are selected while creating project, then the online corners collection is empty
            if (plugin.OnlineCorners?.Count == 0)
            {
                // particularly in Online mode, even when vehicle dimensions are not present, then also plugin experienced the result
                // exception because of [0, 0] in corners and in the Extensions DepartsLane method. So to tackle it consider first point as 
                // [0, 0] by default.
                plugin.OnlineCorners.Add(new VehiclePoint(1, 0, 0));
            }

            this.RefreshLaneDepartures(plugin);
        }

        protected override void OnSessionScanInitiated(ParkAssistTestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);

            // Corners are loaded only when the map's vehicle-dimension toggle is on. The
            // lane-departure step in OnRecordReceivedPreProcess runs only while Corners is
            // non-null.
            if (plugin.MapVM?.VehicleDimensionToggled ?? false)
            {
                plugin.Corners = sessionInfo.SessionData.VehiclePoints;
            }
            
            this.RefreshLaneDepartures(plugin);
        }

        protected override void OnRecordReceivedPreProcess(ParkAssistTestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            this.ProcessSurveying(plugin, session, record);
            base.OnRecordReceivedPreProcess(plugin, session, record);

            // Stationary tracking and lane departures run only for GNSS group records. Other
            // record types pass through after surveying and base processing.
            if (record is GNSSGroupChannelsRecord gnssGroupChannelsRecord)
            {
                var speed = record.GetChannelValue(VBoxChannel.Speed, plugin, false);
                // The stationary start time is stamped on the first slow record. A speed exactly
                // equal to the minimum neither starts nor clears the timer.
                if (plugin.StationaryStartTime == null && speed < SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    plugin.StationaryStartTime = record.GetUtcTimeIncludingDay();
                }

                if (plugin.StationaryStartTime != null && speed > SpeedConstants.MinimumSpeedKilometresPerHour)
                {
                    plugin.StationaryStartTime = null;
                }

                // The value is 0 while moving. For example, if the stop began at 100.0 s and this
                // record is at 102.5 s, the value is 2.5 s. EndCondition compares this channel
                // with EndOnVal.
                double stationaryTime = 0.0;
                if (plugin.StationaryStartTime != null)
                {
                    stationaryTime = record.GetUtcTimeIncludingDay() - plugin.StationaryStartTime.Value;
                }

                // The channel is added to every GNSS record, so EndCondition's TimeSinceStationary
                // test always has a value to read.
                record.AddOrModifyChannelValue(session, new MelmevoChannel("TimeSinceStationary", stationaryTime), plugin, false);

                if (plugin.MySetting is ParkAssistSettiings ps)
                {
                    // Options are built only while null, so the measure flags are read from the
                    // settings at that moment. This method does not refresh them on later records.
                    plugin.Options ??= new Melmevo.Libraries.Adas.Extensions.LaneDepartureOptions()
                    {
                        CalculationMode
                            = LaneSeperationCalculationMode.ShortestDistance
                        ,
                        ClosestChannelName = "Closest"
                        ,
                        MaximumRange = 1000
                        ,
                        MeasureMinimumDistance
                            = ps.MeasureMinDist
                        ,
                        MeasureToAllSides
                            = ps.MeasureToAllSides
                        ,
                        MeasureToEntrancePoints
                            = ps.MeasureToEntrancePoints
                        ,
                        MeasureToNearestSide
                            = ps.MeasureToNearestSide
                        ,
                        MeasureAngleWithAllLanes = true
                        ,
                        VehicleToAllSideChannelNameFormat
                            = "p{0}_{1}_range"
                        ,
                        VehicleToNearestSideChannelNameFormat
                            = "p{0}_s_range"
                        ,
                        AngleBetweenVehicleAndLaneChannelNameFormat
                            = "Angle_{0}"
                    };
                    if (plugin.Corners != null)
                    {
                        // DepartsLane receives a copy of LaneDepartures, and the corners and
                        // entrance points are converted to Point and SimpleEntrancePoint lists.
                        gnssGroupChannelsRecord.DepartsLane(session, plugin, plugin.LaneDepartures.ToList()
#pragma warning disable SX7004 // instance member of a delegate/function causes a memory leak (incl. lambda closure)
                            , ps.Lanes,
                            plugin.Corners.Select(c => new Point(c.X, c.Y)).ToList(),
#pragma warning restore SX7004 // instance member of a delegate/function causes a memory leak (incl. lambda closure)
#pragma warning disable SX7004 // instance member of a delegate/function causes a memory leak (incl. lambda closure)
                            ps.EntrancePoints.Select(e => new SimpleEntrancePoint(e.Reference, e.Point, e.Id)).ToList(), plugin.Options);
#pragma warning restore SX7004 // instance member of a delegate/function causes a memory leak (incl. lambda closure)
                    }
                }
            }
        }

        /// <summary>
        /// RefreshLanes runs first. The entrance points are then redrawn only when the settings are
        /// ParkAssistSettiings.
        /// </summary>
        private void RefreshLanesInMap(ParkAssistTestViewModel plugin)
        {
            this.RefreshLanes(plugin);

            if ((plugin.MySetting as ParkAssistSettiings) is not ParkAssistSettiings myModel)
                return;

            // Every entrance point is first removed by Id and only the non-empty ones are
            // re-added. Points that became empty disappear from the map, and changed points are
            // not drawn twice.
            myModel.EntrancePoints.ForEach(p => this.RemoveMapPoint(plugin, p.Id));
            myModel.EntrancePoints
                .Where(p => !p.Empty)
                .ToList()
#pragma warning disable SX7004 // instance member of a delegate/function causes a memory leak (incl. lambda closure)
                .ForEach(p => this.AddOrModifyMapPoint(plugin, p.Id, p.Id, p.Point, p.Reference.Value,
                    p.Colour, 1, EntrancePoint.LabelOffset));
#pragma warning restore SX7004 // instance member of a delegate/function causes a memory leak (incl. lambda closure)
        }
    }
}
