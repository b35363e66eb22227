/*
 * Converts the chart cursor's x-axis position into per-session UTC times and back, so the graph,
 * map and replay stay in step. GraphPositionChanged reads the cursor for the selected x-axis
 * channel (time, elapsed time, distance or a plugin-defined linear channel). It turns that value
 * into a UTC time per session through lookup tables, with interpolation or clamping, and
 * broadcasts the result on the weak-reference messenger. SetPositionAt does the reverse, turning
 * an incoming UTC position into a cursor value. In whole-session mode values are absolute;
 * otherwise they are measured from a reference region picked by GetMapReferenceRegion. Both paths
 * can push the cursor's time back into the replay driver during playback, and SnapToCursor scrolls
 * the visible range to keep the cursor on screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities.WPF;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System.Threading;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
        /// <summary>
        /// Builds one position per session from the current cursor and sends it as a
        /// GraphPositionChangedByUserMessage. It sends nothing when no x-axis channel is selected
        /// or the selected one matches none of the handled kinds.
        /// </summary>
        internal void GraphPositionChanged(bool cursorModifiedManually)
        {
            // While playing, the first call that finds the cursor at zero only sets the flag and
            // returns, so nothing is sent or re-synced for it; later calls go through.
            if (IsPlaying && CursorValue == 0 && !userInteractedWithChartWhlistPlayingAtleastOnce) { userInteractedWithChartWhlistPlayingAtleastOnce = true; return; }
            if (cursorModifiedManually && IsPlaying)
            {
                // A manual cursor move during playback moves the replay driver to the UTC time
                // under the cursor for the session being played.
                parent.TheReplayDriver.AdjustPlayBackUtcTime(parent.TheReplayDriver.SessionPlayed, GetUtcTimeBasedOnCursor(parent.TheReplayDriver.SessionPlayed), false);
            }
            var cursorChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
            List<PositionChangedEventArgs> args = null;
            if (cursorChannel != null && cursorChannel.Channel.StandardChannel == VBoxChannel.Time)
            {
                args = new List<PositionChangedEventArgs>();
                foreach (SessionBase session in SessionsMaster.Instance.GetSessions(parent?.HostId))
                {
                    // Sessions with no GPS records are skipped and get no position in the message.
                    if (session.GetGPSGroupRecordCount() == 0)
                    {
                        continue;
                    }

                    bool lockTaken = false;
                    // The sample lock is only attempted while online and a session is still
                    // loading. TryEnter waits up to 5000 ms, and if it times out the body runs
                    // anyway; the finally block then skips Exit because lockTaken stays false.
                    if (parent != null && parent.IsInOnlineMode && parent.IsSessionLoading)
                    {
                        lockTaken = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
                    }
                    try
                    {
                        var start = session.StartTime;
                        var end = session.EndTime;
                        var curValue = CursorValue;
                        // A time-of-day cursor earlier than the session start is moved forward by
                        // whole days (86400 s). Example: cursor 3600, start 90000, end 95000 gives
                        // 3600 + 86400 = 90000, which is in range.
                        while (curValue < start && curValue <= end)
                        {
                            curValue += 24 * 60 * 60;
                        }
                        // The shifted value is written back to CursorValue, so later sessions in
                        // this loop start from the already shifted cursor.
                        CursorValue = curValue;
                        // Only sessions whose span contains the adjusted cursor get a position;
                        // the others are left out of the message.
                        if (curValue >= start && curValue <= end)
                        {
                            args.Add(new PositionChangedEventArgs(session.SessionKey, curValue));
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                        }
                    }
                }
            }
            else if (cursorChannel != null && cursorChannel.Channel.ChannelName == "Elapsed time")
            {
                args = new List<PositionChangedEventArgs>();
                if (WholeSessionMode)
                {
                    foreach (var session in parent.SessionInfos.Values)
                    {
                        if (!session.IsSelected)
                        {
                            continue;
                        }

                        var sessionUtcTimeByElapsedTime = session.Session.UTCTimeByElapsedTime;

                        bool minUtcTime = false, maxUtcTime = false;
                        // An empty elapsed-time map yields UTC 0 with both limit flags false, and
                        // it keeps Last() in GetUtcTimeFromElapsedTime from ever seeing an empty
                        // map.
                        double timeSeconds = sessionUtcTimeByElapsedTime.Count == 0 ? 0
                            : GetUtcTimeFromElapsedTime(sessionUtcTimeByElapsedTime, CursorValue, out minUtcTime, out maxUtcTime);
                        args.Add(new PositionChangedEventArgs(session.SessionKey, timeSeconds, maxUtcTime, minUtcTime));
                    }
                }
                else
                {
                    foreach (var session in parent.SessionInfos.Values)
                    {
                        if (!session.IsSelected)
                        {
                            continue;
                        }
                        var firstSelectedRegion = GetMapReferenceRegion(session);
                        if (firstSelectedRegion != null)
                        {
                            // In region mode the cursor is elapsed time from the reference
                            // region's start, so the UTC time is cursor plus StartUtcTime.
                            // Sessions without a reference region get no position.
                            args.Add(new PositionChangedEventArgs(session.SessionKey,
                                CursorValue + (double)firstSelectedRegion.StartUtcTime!.Value));
                        }
                    }
                }
            }
            else if (cursorChannel != null && cursorChannel.Channel.ChannelName == "Distance")
            {
                args = new List<PositionChangedEventArgs>();
                if (WholeSessionMode)
                {
                    foreach (var session in parent.SessionInfos.Values)
                    {
                        if (!session.IsSelected)
                        {
                            continue;
                        }
                        var sessionUtcTimeByDistance = session.Session.UTCTimeByDistance;

                        // The out locals are named the other way round from the method's
                        // parameters, so maxTime holds the min flag. Passing (minTime, maxTime)
                        // therefore gives the event args max first and min second, the same order
                        // the other branches use.
                        double uTCTimeFromDistance = GetUTCTimeFromDistance(sessionUtcTimeByDistance, cursorValue, out bool maxTime, out bool minTime);

                        args.Add(new PositionChangedEventArgs(session.SessionKey, uTCTimeFromDistance, minTime, maxTime));
                    }
                }
                else
                {
                    foreach (var session in parent.SessionInfos.Values)
                    {
                        if (!session.IsSelected)
                        {
                            continue;
                        }
                        var sessionUtcTimeByDistance = session.Session.UTCTimeByDistance;

                        var firstSelectedRegion = GetMapReferenceRegion(session);
                        if (firstSelectedRegion != null)
                        {
                            var sessionKey = session.SessionKey;
                            var to = firstSelectedRegion.StartUtcTime!.Value;
                            var posArgs = new PositionChangedEventArgs(sessionKey, to);
                            // Reads the record at the region's start time so the cursor, which is
                            // a distance from that start, can be added to the absolute distance
                            // already covered there.
                            var record = parent.GetRecordAt(posArgs);
                            var additionalDistance = cursorChannel.Channel.GetChannelValue(record,
                                    cursorChannel.Channel.DefinedByPlugin ? parent : null) + cursorValue;

                            var uTCTimeFromDistance =
                                GetUTCTimeFromDistance(sessionUtcTimeByDistance, additionalDistance, out bool maxTime, out bool minTime);

                            args.Add(new PositionChangedEventArgs(session.SessionKey, uTCTimeFromDistance, minTime, maxTime));
                        }
                    }
                }
            }
            else if (cursorChannel != null && parent.IsPluginDefinedLinearChannel(cursorChannel.Channel.ChannelName, out ParameterUnitType channelUnitType))
            {
                args = new List<PositionChangedEventArgs>();
                if (WholeSessionMode)
                {
                    foreach (var session in parent.SessionInfos.Values)
                    {
                        if (!session.IsSelected)
                        {
                            continue;
                        }
                        // The cursor is in the user's unit for this channel;
                        // GetUtcTimeFromLinearChannelValue converts it to the base unit before the
                        // lookup.
                        var utcTimeFromLinearChannelValue = GetUtcTimeFromLinearChannelValue(session.Session, cursorChannel.Channel.ChannelName, cursorValue, channelUnitType, out bool minUtcTime, out bool maxUtcTime);

                        args.Add(new PositionChangedEventArgs(session.SessionKey, utcTimeFromLinearChannelValue, maxUtcTime, minUtcTime));
                    }
                }
                else
                {
                    foreach (var session in parent.SessionInfos.Values)
                    {
                        if (!session.IsSelected)
                        {
                            continue;
                        }
                        var firstSelectedRegion = GetMapReferenceRegion(session);
                        if (firstSelectedRegion != null)
                        {
                            var sessionKey = session.SessionKey;
                            var to = firstSelectedRegion.StartUtcTime!.Value;
                            var posArgs = new PositionChangedEventArgs(sessionKey, to);
                            var record = parent.GetRecordAt(posArgs);
                            // Like the distance branch, the absolute channel value is the value at
                            // the region start plus the cursor offset. Here the plugin is always
                            // passed to GetChannelValue.
                            var additionalValue = cursorChannel.Channel.GetChannelValue(record, parent) + cursorValue;

                            var utcTimeFromLinearChannelValue = GetUtcTimeFromLinearChannelValue(session.Session, cursorChannel.Channel.ChannelName, additionalValue, channelUnitType, out bool minUtcTime, out bool maxUtcTime);

                            args.Add(new PositionChangedEventArgs(session.SessionKey, utcTimeFromLinearChannelValue, maxUtcTime, minUtcTime));
                        }

                    }
                }
            }

            if (args == null)
            {
                return;
            }
            var rtn = new GraphPositionChangedByUserMessage(this, new PositionsChangedEventArgs(args, cursorModifiedManually));
            // While the cursor is being dragged, the latest message is also kept in
            // lastMessageWhileDragging before it is sent.
            if (cursorDragging)
            {
                lastMessageWhileDragging = rtn;
            }

            WeakReferenceMessenger.Default.Send(rtn);
        }

        /// <summary>
        /// Picks the region that positions in region mode are measured from. For the multiple-runs
        /// view it is the region whose Id matches the run flagged as synchronised with graph and
        /// map. If such a run exists but no region matches, null is returned and there is no
        /// fallback. In other cases it is the first selected region.
        /// </summary>
        private Region GetMapReferenceRegion(PluginLevelSessionInfo session)
        {
            if (parent is MultipleRunsTestViewModel mrtvm)
            {
                var resultGrid = mrtvm.ResultGrids.Find(c => c.SessionKey == session.SessionKey);
                var mapReferenceRun = resultGrid.ResultItems.Find(c => c.IsGraphAndMapSynchronised);
                if (mapReferenceRun != null)
                {
                    return session.Regions.FirstOrDefault(c => c.Id == mapReferenceRun.Id);
                }
            }
            return session.Regions.FirstOrDefault(c => c.IsSelected);
        }

        /// <summary>
        /// Maps a plugin linear channel value to a UTC time. An exact key returns its time, an
        /// empty table returns 0, and other values are interpolated between the neighbouring
        /// entries or clamped to an end, which sets a limit flag.
        /// </summary>
        private double GetUtcTimeFromLinearChannelValue(SessionBase session, string channelName, double channelValue, ParameterUnitType channelUnitType,
            out bool minUtcTime, out bool maxUtcTime)
        {
            minUtcTime = false;
            maxUtcTime = false;
            channelValue = CommonFunctions.Instance.ConvertToBaseUnit(channelValue, channelUnitType);
            Dictionary<double, TimeSeconds> sessionUtcTimeByChannel = session.UTCTimeByPluginDefinedLinearChannelValue[channelName];
            if (sessionUtcTimeByChannel.TryGetValue(channelValue, out TimeSeconds timeSeconds))
            {
                return timeSeconds;
            }

            if (sessionUtcTimeByChannel.Count == 0)
            {
                return 0;
            }

            // The neighbours are found by enumeration order, so they are the nearest keys only
            // when the entries were added in ascending key order.
            var nextTimeSecond = sessionUtcTimeByChannel.FirstOrDefault(c => c.Key >= channelValue);
            // No key at or above the value means it lies beyond the table: maxUtcTime is set, and
            // the last entry serves as both neighbours, so the last time is returned.
            if (nextTimeSecond.Equals(default(KeyValuePair<double, TimeSeconds>)))
            {
                maxUtcTime = true;
                nextTimeSecond = sessionUtcTimeByChannel.Last();
            }

            var previousTimeSecond = sessionUtcTimeByChannel.LastOrDefault(c => c.Key <= channelValue);
            // No key at or below the value means it lies before the table: minUtcTime is set, and
            // the first entry is used, which clamps the result to the first time.
            if (previousTimeSecond.Equals(default(KeyValuePair<double, TimeSeconds>)))
            {
                minUtcTime = true;
                previousTimeSecond = sessionUtcTimeByChannel.First();
            }

            // Equal neighbour keys come from clamping, and returning early also avoids dividing by
            // zero in the interpolation.
            if (previousTimeSecond.Key == nextTimeSecond.Key) { return previousTimeSecond.Value; }

            // Linear interpolation. Example: entries 100→10 and 200→30 with value 150 give 10 +
            // (30 − 10) × 50 / 100 = 20.
            return previousTimeSecond.Value + ((nextTimeSecond.Value - previousTimeSecond.Value) * (channelValue - previousTimeSecond.Key) / (nextTimeSecond.Key - previousTimeSecond.Key));
        }

        /// <summary>
        /// Distance version of the linear-channel lookup, with the same exact-hit, empty, clamping
        /// and interpolation rules and the same flags.
        /// </summary>
        private double GetUTCTimeFromDistance(Dictionary<DistanceMetres, TimeSeconds> utcTimeByDistance, double distanceValue, out bool minUtcTime, out bool maxUtcTime)
        {
            minUtcTime = false;
            maxUtcTime = false;
            // The cursor is in the user's distance units; the table's keys are in the default
            // unit, so the value is converted before any comparison.
            distanceValue = DistanceConstants.ConvertToDefaultDistanceUnit(distanceValue, UnitsCache.DistanceUnits);
            if (utcTimeByDistance.TryGetValue(distanceValue, out TimeSeconds timeSeconds))
            {
                return timeSeconds;
            }

            if (utcTimeByDistance.Count == 0)
            {
                return 0;
            }

            var nextDistancePacket = utcTimeByDistance.FirstOrDefault(c => c.Key >= distanceValue);
            if (nextDistancePacket.Equals(default(KeyValuePair<DistanceMetres, TimeSeconds>)))
            {
                maxUtcTime = true;
                nextDistancePacket = utcTimeByDistance.Last();
            }

            var previousDistancePacket = utcTimeByDistance.LastOrDefault(c => c.Key <= distanceValue);
            if (previousDistancePacket.Equals(default(KeyValuePair<DistanceMetres, TimeSeconds>)))
            {
                minUtcTime = true;
                previousDistancePacket = utcTimeByDistance.First();
            }

            if (previousDistancePacket.Key == nextDistancePacket.Key) { return previousDistancePacket.Value; }

            return previousDistancePacket.Value + ((nextDistancePacket.Value - previousDistancePacket.Value) * (distanceValue - previousDistancePacket.Key) / (nextDistancePacket.Key - previousDistancePacket.Key));
        }

        /// <summary>
        /// Scrolls the x-axis only when the cursor lies outside the first series' displayed range;
        /// an empty graph or a visible cursor leaves the view as it is.
        /// </summary>
        internal void SnapToCursor(bool checkBounds = true)
        {
            if (GraphData.Count == 0)
            {
                return;
            }

            var xAxisRange = GraphData[0].ActualDisplayedRangeX;
            if (CursorValue >= xAxisRange.Min && CursorValue <= xAxisRange.Max)
            {
                return;
            }

            double minX;
            double maxX;
            if (!checkBounds)
            {
                // Without bounds checking, the window keeps its width and is centred on the
                // cursor, even if that runs past the data's extent.
                minX = cursorValue - (xAxisRange.Width / 2);
                maxX = minX + xAxisRange.Width;
            }
            else
            {
                // A window wider than the full data extent (grandMinX to grandMaxX) simply shows
                // all the data.
                if (xAxisRange.Width > grandMaxX - grandMinX)
                {
                    minX = grandMinX;
                    maxX = grandMaxX;
                }
                else
                {
                    // The window is centred on the cursor unless that would start before
                    // grandMinX; then it starts at grandMinX.
                    if (grandMinX + (xAxisRange.Width / 2) < cursorValue)
                    {
                        minX = cursorValue - (xAxisRange.Width / 2);
                    }
                    else
                    {
                        minX = grandMinX;
                    }

                    // When the window would run past grandMaxX, it is pinned to the right edge
                    // instead. Example: extent 0–100, width 20, cursor 95 gives minX 85, and since
                    // 80 is not greater than 85 the result is 80–100.
                    if ((grandMaxX - xAxisRange.Width) > minX)
                    {
                        maxX = minX + xAxisRange.Width;
                    }
                    else
                    {
                        maxX = grandMaxX;
                        minX = maxX - xAxisRange.Width;
                    }
                }
            }

            GraphData[0].DisplayedRangeX = new Range<double>(minX, maxX);
            GraphData.ToList().ForEach(d => d.DisplayedRangeX = Range<double>.Empty);
        }

        /// <summary>
        /// Maps elapsed time to UTC from the first entry at or after it, going back one UTC second
        /// per elapsed second, so no second neighbour is needed. Callers pass only non-empty maps,
        /// so Last() always has an entry.
        /// </summary>
        private double GetUtcTimeFromElapsedTime(Dictionary<TimeSeconds, TimeSeconds> sessionUtcTimeByElapsedTime,
            double elapsedTime, out bool minUtcTime, out bool maxUtcTime)
        {
            // An elapsed time of exactly zero is reported as the session's minimum even when the
            // lookup later finds an exact entry.
            minUtcTime = elapsedTime == 0;
            maxUtcTime = false;
            if (sessionUtcTimeByElapsedTime.TryGetValue(elapsedTime, out TimeSeconds timeSeconds))
            {
                return timeSeconds;
            }

            bool lockTaken = false;
            KeyValuePair<TimeSeconds, TimeSeconds> elapsedTimePacket;
            try
            {
                // The search runs under the sample lock only while online and loading; as in
                // GraphPositionChanged, a 5000 ms timeout lets the search go ahead unlocked.
                if (parent != null && parent.IsInOnlineMode && parent.IsSessionLoading)
                {
                    lockTaken = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
                }
                elapsedTimePacket = sessionUtcTimeByElapsedTime.FirstOrDefault(c => c.Key >= elapsedTime);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                }
            }

            // No entry at or past the elapsed time means the cursor is beyond the data: maxUtcTime
            // is set and the last entry is used.
            if (elapsedTimePacket.Equals(default(KeyValuePair<TimeSeconds, TimeSeconds>)))
            {
                maxUtcTime = true;
                elapsedTimePacket = sessionUtcTimeByElapsedTime.Last();
            }
            // Example: entry 10→1000 with elapsed 9.5 gives 1000 − 0.5 = 999.5. Past the end, last
            // entry 60→1050 with elapsed 70 gives 1060, so the time is carried on past the last
            // entry.
            return elapsedTimePacket.Value - (elapsedTimePacket.Key - elapsedTime);
        }

        /// <summary>
        /// Chooses one of several session positions to move the cursor to. Calls from the replay
        /// driver prefer the session being played and otherwise use the first position; other calls
        /// always use the first one.
        /// </summary>
        internal void SetPositionAt(PositionsChangedEventArgs args, bool calledFromReplayDriver = false)
        {
            if (calledFromReplayDriver)
            {
                var cursorPostion = args.Positions.Find(c => c.SessionName == parent.TheReplayDriver.SessionPlayed);
                if (cursorPostion != null)
                {
                    SetPositionAt(cursorPostion, calledFromReplayDriver);
                }
                else
                {
                    if (args.Positions.Count != 0)
                    {
                        // This fallback call leaves out the flag, so it runs as a non-driver call
                        // and may re-sync the replay driver.
                        SetPositionAt(args.Positions[0]);
                    }
                }
            }
            else
            {
                if (args.Positions.Count != 0)
                {
                    SetPositionAt(args.Positions[0]);
                }
            }
        }

        internal void SetPositionAt(PositionChangedEventArgs args, bool calledFromReplayDriver = false)
        {
            // While the chart is hidden, only the latest position is kept in
            // positionSetWhenInvisible, and the cursor is left unchanged.
            if (!Visible)
            {
                positionSetWhenInvisible = args;
                return;
            }

            var curGraphChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
            if (curGraphChannel != null && curGraphChannel.Channel.StandardChannel == VBoxChannel.Time)
            {
                CursorValue = args.Time;
            }
            else if (curGraphChannel != null &&
                     curGraphChannel.Channel.ChannelName == "Elapsed time")
            {
                if (WholeSessionMode)
                {
                    var record = parent.GetRecordAt(args);
                    if (record != null)
                    {
                        var timestamp = record.GetChannelValue("Elapsed time");
                        // A record without an elapsed-time value sets the cursor to 0.
                        CursorValue = timestamp ?? 0;
                    }
                }
                else
                {
                    var firstSelectedRegion = GetMapReferenceRegion(parent.SessionInfos[args.SessionName]);
                    if (firstSelectedRegion != null)
                    {
                        var to = args.Time;
                        // In region mode the cursor is UTC time minus the reference region's
                        // start, which undoes the addition made in GraphPositionChanged.
                        CursorValue = to - (double)firstSelectedRegion.StartUtcTime!.Value;
                    }
                }
            }
            else if (curGraphChannel != null && curGraphChannel.Channel.ChannelName == "Distance")
            {
                if (WholeSessionMode)
                {
                    var record = parent.GetRecordAt(args);

                    if (record != null)
                    {
                        var distance = record.GetChannelValue("Distance");

                        // Record distances are in metres and are shown in the user's unit.
                        CursorValue = CommonFunctions.Instance.ConvertToUserUnit(distance!.Value, ParameterUnitType.meters);
                    }
                }
                else
                {
                    var firstSelectedRegion = GetMapReferenceRegion(parent.SessionInfos[args.SessionName]);
                    if (firstSelectedRegion != null)
                    {
                        var regionAtStartRecord = parent.GetRecordAt(new PositionChangedEventArgs(args.SessionName, firstSelectedRegion.StartUtcTime!.Value));
                        var record = parent.GetRecordAt(args);
                        // The distance shown is measured from the reference region's start: the
                        // record's distance minus the distance at the region-start record.
                        var regionDistance = record.GetChannelValue("Distance")!.Value - regionAtStartRecord.GetChannelValue("Distance")!.Value;
                        CursorValue = CommonFunctions.Instance.ConvertToUserUnit(regionDistance, ParameterUnitType.meters);
                    }
                }
            }
            else if (curGraphChannel != null && parent.IsPluginDefinedLinearChannel(curGraphChannel.Channel.ChannelName, out ParameterUnitType channelUnitType))
            {
                var record = parent.GetRecordAt(args);
                if (WholeSessionMode)
                {
                    if (record != null)
                    {
                        var channelValue = record.GetChannelValue(curGraphChannel.Channel.ChannelName, parent);

                        CursorValue = CommonFunctions.Instance.ConvertToUserUnit(channelValue!.Value, channelUnitType);
                    }
                }
                else
                {
                    var firstSelectedRegion = GetMapReferenceRegion(parent.SessionInfos[args.SessionName]);
                    if (firstSelectedRegion != null)
                    {
                        var regionAtStartRecord = parent.GetRecordAt(new PositionChangedEventArgs(args.SessionName, firstSelectedRegion.StartUtcTime!.Value));
                        // Like distance, the channel's region value is its value here minus its
                        // value at the region start, then converted to the channel's user unit.
                        var channelRegionValue = record.GetChannelValue(curGraphChannel.Channel.ChannelName, parent)!.Value - regionAtStartRecord.GetChannelValue(curGraphChannel.Channel.ChannelName, parent)!.Value;
                        CursorValue = CommonFunctions.Instance.ConvertToUserUnit(channelRegionValue, channelUnitType);
                    }
                }
            }
            // Calls that came from the replay driver don't push the time back to it; any other
            // change during playback moves the driver to the cursor's UTC time.
            if (IsPlaying && !calledFromReplayDriver)
            {
                parent.TheReplayDriver.AdjustPlayBackUtcTime(parent.TheReplayDriver.SessionPlayed, GetUtcTimeBasedOnCursor(parent.TheReplayDriver.SessionPlayed), false);
            }
        }

        internal void RightMouseDownOnMainWindowMain(MouseEventArgs args, bool mouseOnRibbon, bool mouseOnGraph, bool mouseOnMap, bool mouseOnGraphContextMenu, bool mouseOnMapContextMenu, Guid chartId)
        {
        }

        internal void LeftMouseDownOnMainWindowMain(MouseEventArgs args, bool mouseOnRibbon, bool mouseOnGraph, bool mouseOnMap, Guid chartId)
        {
            // lastMouseDownOnGraph is true only when the click landed on this particular chart.
            lastMouseDownOnGraph = mouseOnGraph && chartId.Equals(uniqueChartId);
            if (mouseOnGraph && chartId.Equals(uniqueChartId))
            {
                // The non-blocking Wait(0) skips the update when the locker is already held. That
                // return also skips the onMouseDownOnMainWindow callback at the end.
                if (!cursorMouseClickRecursiveLocker.Wait(0))
                {
                    return;
                }
                try
                {
                    // Other charts in the parent's collection have their click time reset to
                    // DateTime.MinValue, so this chart alone keeps a recent timestamp.
                    foreach (GraphAreaViewModel graphVM in parent.GraphVMCollection)
                    {
                        if (graphVM != this)
                        {
                            graphVM.lastMouseDownUtcTimeOnChart = DateTime.MinValue;
                        }
                    }

                    lastMouseDownUtcTimeOnChart = DateTime.UtcNow;
                }
                finally
                {
                    cursorMouseClickRecursiveLocker.Release();
                }
            }

            // The callback runs for every click that gets this far, whether or not it landed on a
            // graph.
            onMouseDownOnMainWindow?.Invoke(args, mouseOnRibbon);
        }
    }
}
