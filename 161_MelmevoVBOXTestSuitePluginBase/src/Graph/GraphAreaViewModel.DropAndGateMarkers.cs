/*
 * Keeps this chart's Y channels in step with channels dragged in from other charts or dragged out
 * of this one, draws vertical gate marker lines and sets up a placeholder when the chart is empty.
 * A drop or drag-out changes channel selections without redrawing, then either starts one
 * background draw or, if no Y channel remains, asks the parent to delete the chart.
 * RefreshGateMarkers takes each gate crossing time, finds the matching data series and region,
 * turns the time into a position on the current X axis and swaps old gate lines for new ones on
 * the UI thread. DrawEmptyGraph sets the emptyGraph flag, which makes later gate refreshes do
 * nothing.
 */
using Melmevo.SessionManager;
using Melmevo.DataSource;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Melmevo.Charts;
using Melmevo.MathsChannel;
using Melmevo.DataTypes.Win;
using Melmevo.Core.Win;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.Maths;
using Melmevo.WPF.Controls;
using System.Runtime.CompilerServices;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System.Threading.Tasks;
using Melmevo.VBOXTestSuite.PluginBase.Global;
using Polly;
using Melmevo.VBOXTestSuite.PluginBase.Plugin;
using System.ComponentModel.Design;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// ViewModel for the Graph Area, holding all the details what data is displayed.
    /// </summary>
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
        /// <summary>
        /// Required by INotifyPropertyChanged; bindings listen to it for property changes on this
        /// view model.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a graph has been dropped onto this graph. Asks to add all dragged channels to this graph
        /// </summary>
        /// <param name="GraphKeys">The list of channel keys</param>
        public bool GraphFromOtherChartDropped(List<GraphInfo> GraphKeys, int index)
        {
            // Several dragged graphs can share one Y key, so Distinct leaves a single entry per
            // key; it is compared with each channel's UniqueChannelKeyIncludingGroupId.
            List<string> YKeys = GraphKeys.Select(c => c.YXisKey).Distinct().ToList();
            bool found = false;
            foreach (AxisChannel ch in ChannelsAvailableList)
            {
                // Only channels that are not yet on the Y axis are touched, so dropping channels
                // this chart already shows leaves found false and starts no draw.
                if (!ch.SelectedForYAxis && YKeys.Contains(ch.Channel.UniqueChannelKeyIncludingGroupId))
                {
                    // Selecting without a redraw lets several channels be switched on in the loop,
                    // with a single draw afterwards.
                    ch.SetYAxisSelectedWithoutRedrawing();
                    found = true;
                }
            }

            if (found)
            {
                // The drop index is set for the draw and is cleared by the draw callback once the
                // draw has run. That way it can't carry over into a later draw, and it is also
                // cleared when starting the draw throws.
                graphIndexToUseForChannelsDroppedFromOtherChart = index;
                try
                {
                    DrawInSeperateThread(() => graphIndexToUseForChannelsDroppedFromOtherChart = null);
                }
                catch
                {
                    graphIndexToUseForChannelsDroppedFromOtherChart = null;
                    throw;
                }
                // True tells the caller the drop was accepted, even though the background draw may
                // still be running.
                return true;
            }
            // False means none of the dropped keys matched a channel that was not already
            // selected, and nothing was changed.
            return false;
        }

        /// <summary>
        /// Does the opposite of a drop: every Y channel whose key is in the dragged set is
        /// deselected, and the chart is then redrawn or removed.
        /// </summary>
        public void GraphFromThisGraphTakenOut(List<GraphInfo> GraphKeys)
        {
            List<string> YKeys = GraphKeys.Select(c => c.YXisKey).Distinct().ToList();
            bool found = false;
            foreach (AxisChannel ch in ChannelsAvailableList)
            {
                // Only channels currently on the Y axis are deselected, so keys this chart does
                // not show leave found false and nothing happens.
                if (ch.SelectedForYAxis && YKeys.Contains(ch.Channel.UniqueChannelKeyIncludingGroupId))
                {
                    ch.SetYAxisUnSelectedWithoutRedrawing();
                    found = true;
                }
            }

            if (found)
            {
                // If the removal left no Y channel at all, the whole chart is deleted through the
                // parent's command, with this view model as the parameter, rather than redrawn
                // empty.
                if (ChannelsAvailableList.All(c => !c.SelectedForYAxis))
                {
                    Parent.DeleteChartCommand.Execute(this);
                }
                else
                {
                    // No callback is passed, so the drop index used by GraphFromOtherChartDropped
                    // is left untouched.
                    DrawInSeperateThread();
                }
            }
        }

        /// <summary>
        /// Sets Loading before queuing the work so the loading state shows at once; DrawChart then
        /// runs on the thread pool with the optional callback, and this method returns without
        /// waiting for it.
        /// </summary>
        private void DrawInSeperateThread(Action callback = null)
        {
            Loading = true;
            Task.Run(()=> DrawChart(callback)); 
        }

        /// <summary>
        /// With a series given, gate lines are rebuilt for that series only; with null, they are
        /// rebuilt for every series in graphDataUsed.
        /// </summary>
        internal void RefreshGateMarkers(GraphDataSeries dataseriesAdded = null)
        {
            // Wait(0) does not block: if another refresh holds the lock, this call returns at once
            // and does nothing.
            if (gateMarkerLock.Wait(0))
            {
                try
                {
                    // The X-axis channel decides how a gate's time is turned into an x position
                    // further down.
                    var channel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
                    // When no X channel is selected or the placeholder from DrawEmptyGraph is
                    // shown, no gate lines are touched.
                    if (channel != null && !emptyGraph)
                    {
                        if (graphDataUsed != null || dataseriesAdded != null)
                        {
                            if (parent != null && parent.MySetting != null && parent.MySetting.Gates != null)
                            {
                                List<PluginLevelSessionInfo> sessionKeysToUse = [];
                                // On a Timer axis gate times are set for every session; on Elapsed
                                // time, Distance or a plugin-defined linear channel, only the
                                // active session is used. With any other X channel, x is never set
                                // below, so old gate lines are removed and none are added.
                                if (channel.Channel.StandardChannel == VBoxChannel.Timer)
                                {
                                    sessionKeysToUse = parent.SessionInfos.Values.ToList();
                                }
                                else if (channel.Channel.ChannelName == "Elapsed time" || channel.Channel.ChannelName == "Distance" || parent.IsPluginDefinedLinearChannel(channel.Channel.ChannelName, out _))
                                {
                                    PluginLevelSessionInfo activeSession = parent.SessionInfos.Values.FirstOrDefault(c => c.IsActive);
                                    if (activeSession != null)
                                    {
                                        sessionKeysToUse.Add(activeSession);
                                    }
                                }
                                foreach (var item in sessionKeysToUse)
                                {
                                    // This runs before the gate loop below, which reads each
                                    // gate's UtcTimes.
                                    parent.SetUtcTimesOnTheGate(parent.MySetting.Gates, item.SessionKey);
                                }

                                // New lines are grouped by series here so they can all be added in
                                // one dispatcher call at the end instead of one call per line.
                                Dictionary<IDataSeries, List<GraphThresholdLine>> newLines = [];
                                var graphData = dataseriesAdded == null ? graphDataUsed.ToList() : [dataseriesAdded];

                                foreach (IDataSeries dataSeries in graphData)
                                {
                                    // Every line of type Gate is removed; other threshold line
                                    // types stay. The search runs again after each removal because
                                    // the collection has changed.
                                    GraphThresholdLine existingGate = dataSeries.VerticalThresholdLines.Cast<GraphThresholdLine>().
                                        FirstOrDefault(c => c.LineType == GraphThresholdLineType.Gate);
                                    while (existingGate != null)
                                    {
                                        // Invoke is synchronous, so each removal has finished on
                                        // the UI thread before the next search runs.
                                        Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                        {
                                            dataSeries.VerticalThresholdLines.Remove(existingGate);
                                        });
                                        existingGate = dataSeries.VerticalThresholdLines.Cast<GraphThresholdLine>().
                                        FirstOrDefault(c => c.LineType == GraphThresholdLineType.Gate);
                                    }
                                }
                                // Gates are visited from last to first, so the new lines for each
                                // series are added in reverse gate order.
                                for (int i = parent.MySetting.Gates.Count - 1; i >= 0; i--)
                                {
                                    GateSettings gate = parent.MySetting.Gates[i];
                                    if (!gate.IsEmpty)
                                    {
                                        // In whole-session mode every non-empty gate is drawn;
                                        // otherwise gates whose key is listed in
                                        // GatesToExcludeAtRunLevel are skipped.
                                        if (WholeSessionMode || parent.MySetting.GatesToExcludeAtRunLevel == null || !parent.MySetting.GatesToExcludeAtRunLevel.Contains(gate.Key))
                                        {
                                            // A gate can have several (session, time) entries, and
                                            // each one can give its own marker.
                                            List<(string sessionKey, TimeSeconds timeInSeconds)> times = gate.UtcTimes;
                                            if (times != null)
                                            {
                                                for (int timeIndex = times.Count - 1; timeIndex >= 0; timeIndex--)
                                                {
                                                    (string sessionKey, TimeSeconds timeInSeconds) timeForMarker = times[timeIndex];

                                                    List<Region> correspondingregions = [];

                                                    if (WholeSessionMode)
                                                    {
                                                        // A null region stands for the whole session;
                                                        // further down it means the series is matched by
                                                        // session name alone and x is not offset.
                                                        correspondingregions.Add(null);
                                                    }
                                                    else
                                                    {
                                                        PluginLevelSessionInfo correspondingSessionInfo = SessionInfos.Find(c => c.SessionKey == timeForMarker.sessionKey);
                                                        if (correspondingSessionInfo != null)
                                                        {
                                                            // Both region ends are inclusive, so a time on a
                                                            // shared boundary matches two regions. For example,
                                                            // regions 10–20 s and 20–30 s both contain a gate at
                                                            // 20 s, and each gets a marker.
                                                            correspondingregions.AddRange(correspondingSessionInfo.Regions.Where(c => c.StartUtcTime <= timeForMarker.timeInSeconds && c.EndUtcTime >= timeForMarker.timeInSeconds));
                                                        }
                                                    }

                                                    for (int regionIndex = correspondingregions.Count - 1; regionIndex >= 0; regionIndex--)
                                                    {
                                                        Region correspondingregion = correspondingregions[regionIndex];

                                                        IDataSeries correspondingdataSeries = null;

                                                        if (correspondingregion == null)
                                                        {
                                                            // In whole-session mode the first series whose
                                                            // SessionName equals the time's session key is used.
                                                            correspondingdataSeries = graphData.Cast<GraphDataSeries>().
                                                                FirstOrDefault(c => c.SessionName == timeForMarker.sessionKey);
                                                        }
                                                        else
                                                        {
                                                            // Per region, the series must match both the session
                                                            // key and that region's Id.
                                                            correspondingdataSeries = graphData.Cast<GraphDataSeries>().
                                                                FirstOrDefault(c => c.SessionName == timeForMarker.sessionKey && c.RegionID.Equals(correspondingregion.Id));
                                                        }

                                                        // A time with no matching series on this chart gets
                                                        // no marker.
                                                        if (correspondingdataSeries != null)
                                                        {
                                                            double? x = null;
                                                            if (channel.Channel.StandardChannel == VBoxChannel.Timer)
                                                            {
                                                                // On a Timer axis the marker sits at the raw UTC
                                                                // time in seconds.
                                                                x = timeForMarker.timeInSeconds;
                                                            }
                                                            else if (channel.Channel.ChannelName == "Elapsed time")
                                                            {
                                                                if (correspondingregion != null)
                                                                {
                                                                    // Elapsed time within a region is the gate time
                                                                    // minus the region start. For example, a region
                                                                    // starting at 100.0 s and a gate at 112.5 s give x =
                                                                    // 12.5.
                                                                    x = timeForMarker.timeInSeconds - correspondingregion.StartUtcTime;
                                                                }
                                                                else
                                                                {
                                                                    // For a whole session, the record at the gate time
                                                                    // supplies its own Elapsed time value; if there is
                                                                    // no record, no marker is drawn.
                                                                    var recordAtTime = parent.GetRecordAt(new PositionChangedEventArgs(timeForMarker.sessionKey, timeForMarker.timeInSeconds), false, VBoxChannel.None, null);
                                                                    if (recordAtTime != null)
                                                                    {
                                                                        x = recordAtTime.GetChannelValue("Elapsed time");
                                                                    }
                                                                }
                                                            }
                                                            else if (channel.Channel.ChannelName == "Distance")
                                                            {
                                                                var recordAtTime = parent.GetRecordAt(new PositionChangedEventArgs(timeForMarker.sessionKey, timeForMarker.timeInSeconds), false, VBoxChannel.None, null);
                                                                if (recordAtTime != null)
                                                                {
                                                                    double? distance = recordAtTime.GetChannelValue("Distance");
                                                                    if (distance != null)
                                                                    {
                                                                        if (correspondingregion != null)
                                                                        {
                                                                            // Distance is measured from the region start. For
                                                                            // example, 1500 at the gate with a region
                                                                            // StartDistance of 1200 gives 300 before the unit
                                                                            // conversion.
                                                                            x = distance.Value - correspondingregion.StartDistance;
                                                                        }
                                                                        else
                                                                        {
                                                                            x = distance;
                                                                        }
                                                                        // The conversion to the user's unit is applied after
                                                                        // any region offset, in the same unit as the plotted
                                                                        // distance axis.
                                                                        x = CommonFunctions.Instance.ConvertToUserUnit(x.Value, ParameterUnitType.Distance);
                                                                    }
                                                                }
                                                            }
                                                            else if (parent.IsPluginDefinedLinearChannel(channel.Channel.ChannelName, out ParameterUnitType unitType))
                                                            {
                                                                var recordAtTime = parent.GetRecordAt(new PositionChangedEventArgs(timeForMarker.sessionKey, timeForMarker.timeInSeconds), false, VBoxChannel.None, null);
                                                                if (recordAtTime != null)
                                                                {
                                                                    // A null channel value at the gate time leaves x
                                                                    // null, so no marker is drawn.
                                                                    double? channelValue = recordAtTime.GetChannelValue(channel.Channel.ChannelName, parent, false);
                                                                    if (channelValue != null)
                                                                    {
                                                                        if (correspondingregion != null)
                                                                        {
                                                                            // Within a region the value is made relative to the
                                                                            // same channel read from the record at the region's
                                                                            // StartUtcTime.
                                                                            x = channelValue.Value - parent.GetRecordAt(timeForMarker.sessionKey, correspondingregion.StartUtcTime.Value, VBoxChannel.None, null).
                                                                                GetChannelValue(channel.Channel.ChannelName, parent, false);
                                                                        }
                                                                        else
                                                                        {
                                                                            x = channelValue;
                                                                        }
                                                                        // If the value at the region start is null, the
                                                                        // lifted subtraction above gives null, and this
                                                                        // check skips the conversion.
                                                                        x = x.HasValue ? CommonFunctions.Instance.ConvertToUserUnit(x.Value, unitType) : null;
                                                                    } 
                                                                }
                                                            }

                                                            if (x != null)
                                                            {
                                                                // If the series already has a line with this gate's
                                                                // key, its value is moved rather than another line
                                                                // being added.
                                                                var correspondingLine = correspondingdataSeries.VerticalThresholdLines.FirstOrDefault(d => d.Key == GateVerticalLineKeyPrefix + gate.Key);
                                                                if (correspondingLine != null)
                                                                {
                                                                    correspondingLine.Value = x.Value;
                                                                }
                                                                else
                                                                {
                                                                    List<GraphThresholdLine> existingList;
                                                                    // A series gets its list of pending lines the first
                                                                    // time it needs one.
                                                                    if (newLines.ContainsKey(correspondingdataSeries))
                                                                    {
                                                                        existingList = newLines[correspondingdataSeries];
                                                                    }
                                                                    else
                                                                    {
                                                                        existingList = new List<GraphThresholdLine>();
                                                                        newLines.Add(correspondingdataSeries, existingList);
                                                                    }
                                                                    // The line colour is chosen in this order: the
                                                                    // selected gate's colour if this gate is the one
                                                                    // currently selected, otherwise the region's colour,
                                                                    // otherwise, for a whole session, the gate's own
                                                                    // colour.
                                                                    existingList.Add(new GraphThresholdLine(GateVerticalLineKeyPrefix + gate.Key,
                                                                        GraphThresholdLineType.Gate, x.Value,
                                                                        gate == parent.CurrentlySelectedGate ? PluginViewModelBase.SelectedGateColour : (correspondingregion != null ? correspondingregion.Colour : gate.GateColor),
                                                                        false, gate.Caption));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // All pending lines are added in a single synchronous dispatcher
                                // call, one AddRange per series.
                                if (newLines.Count > 0)
                                {
                                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                    {
                                        foreach (var item in newLines)
                                        {
                                            item.Key.VerticalThresholdLines.AddRange(item.Value);
                                        }
                                    });
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Released in finally so that an exception cannot leave the lock held;
                    // otherwise every later Wait(0) would fail and gate markers would stop
                    // refreshing.
                    gateMarkerLock.Release();
                }
            }
        }

        /// <summary>
        /// Shows an invisible placeholder series when no channel is selected, and sets the flag
        /// that stops RefreshGateMarkers from doing anything.
        /// </summary>
        private void DrawEmptyGraph()
        {
            // Checked by RefreshGateMarkers, which then skips all gate work while the placeholder
            // is shown.
            emptyGraph = true; 
            //Strange as it may look, need to draw dummy line for empty graph.
            //This will avoid the error in draw all area channel, after no chanels available is selected.
            List<GraphDataPoint> dataPoints = new List<GraphDataPoint>();
            // The two points (0,0) and (1,1) give the placeholder a line with a non-zero extent on
            // both axes.
            dataPoints.Add(new GraphDataPoint(0, 0));
            dataPoints.Add(new GraphDataPoint(1, 1));
            ObservableRangeCollection<IDataSeries> graphData = new ObservableRangeCollection<IDataSeries>();
            GraphDataSeries series = new GraphDataSeries(uniqueChartId, dataPoints);
            series.Color = (Color)ColorConverter.ConvertFromString("#00000000");    //Transparent
            graphData.Add(series);
            // The placeholder uses channel X-axis mode.
            series.XAxisMode = AxisMode.Channel;
            // With no real data, the legend and cursor are hidden so the placeholder has nothing
            // to show.
            IsLegendVisible = false;
            CursorVisible = false;
            // The new collection, holding only the placeholder series, takes the place of any data
            // the chart showed before.
            GraphData = graphData;
            // The overall X range is reset to zero while the chart is empty.
            grandMaxX = 0;
            grandMinX = 0;
        }

    }
}
