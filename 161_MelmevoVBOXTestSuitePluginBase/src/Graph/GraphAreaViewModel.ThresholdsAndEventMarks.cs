/*
 * Removes plotted data series and adds or removes threshold lines and x-axis event markers on the
 * graph, keeping per-series X extents and axis scaling in step with what remains. The key-based
 * RemoveDataSeries holds graphDrawConcurrecyController for its whole run and calls the
 * series-based overload with syncLock false, so the guard is not taken a second time while already
 * held. Changes to graphDataUsed, graphData and each series' line collections run inside
 * Helper.ApplicationCurrentDispatcher.Invoke. Threshold and event-marker lines are keyed by the
 * threshold or mark Id, which is how the remove methods find every line an add call created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
        /// <summary>
        /// Removes every series drawn for one session or region on the given X/Y channel pair, then
        /// refreshes any measurement window, all while holding the draw guard.
        /// </summary>
        private void RemoveDataSeries(Guid regionID, string sessionName, AxisChannel xAxisChannel, AxisChannel yAxisChannel)
        {
            graphDrawConcurrecyController.Wait();
            try
            {
                IDataSeries dataseriesToRemove = null;
                // Series are keyed by region when a region is given, otherwise by session:
                // Guid.Empty with session "Run1" gives "Run1"; any other region gives its Guid
                // string.
                string srKey = regionID.Equals(Guid.Empty) ? sessionName : regionID.ToString();
                string xaxiskey = xAxisChannel.Channel.UniqueChannelKeyIncludingGroupId;
                // The Y key gets the smoothed suffix when any smoothing entry for this Y channel
                // has a non-zero level, matching the key its series was stored under.
                var smoothed = parent.SmoothingInformation.Any(c => c.Channel.Equals(yAxisChannel.Channel) && c.SmoothLevel != 0);
                string yaxiskey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId + (smoothed ? YAxisSmoothedSuffixKey : string.Empty);
                // True when a series of another session or region, not used only for the legend,
                // still shares this exact Y key.
                var smoothedMatchingDataSeries = graphDataUsed.Any(c => !c.UsedJustForlegend && c.SeriesKey != srKey && c.YAxisKey == yaxiskey);
                // True only for a region removal where every series that is not legend-only
                // belongs to this same region.
                var persistedItemMatching = !Guid.Empty.Equals(regionID) && !graphDataUsed.Cast<GraphDataSeries>().Any(c => !c.UsedJustForlegend && c.RegionID != regionID);

                // Y-axis auto-scaling is switched back on only when neither check above holds.
                if (!smoothedMatchingDataSeries && !persistedItemMatching)
                {
                    // Unlink scaling to the channels in y-axis
                    yAxisChannel.AutoScale = true;
                }

                yAxisChannel.CommitMinMax();
                dataseriesToRemove = graphDataUsed.FirstOrDefault(c => c.SeriesKey == srKey && c.XAxisKey == xaxiskey && c.YAxisKey == yaxiskey);

                // If smoothing was switched on or off after the series was added, its stored key
                // differs from the one built above, so the other variant (plain or suffixed) is
                // tried once.
                if (dataseriesToRemove == null && smoothed)
                {
                    yaxiskey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId;
                    dataseriesToRemove = graphDataUsed.FirstOrDefault(c => c.SeriesKey == srKey && c.XAxisKey == xaxiskey && c.YAxisKey == yaxiskey);
                }
                else if (dataseriesToRemove == null && !smoothed)
                {
                    yaxiskey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId + YAxisSmoothedSuffixKey;
                    dataseriesToRemove = graphDataUsed.FirstOrDefault(c => c.SeriesKey == srKey && c.XAxisKey == xaxiskey && c.YAxisKey == yaxiskey);
                }

                // Removes all matches one at a time, re-querying after each removal. When the
                // current key has no more matches, the loop falls back to the other key variant,
                // so series stored under both keys are removed before it ends.
                while (dataseriesToRemove != null)
                {
                    // syncLock false because this method already holds the draw guard.
                    this.RemoveDataSeries(dataseriesToRemove, false);
                    dataseriesToRemove = graphDataUsed.FirstOrDefault(c => c.SeriesKey == srKey && c.XAxisKey == xaxiskey && c.YAxisKey == yaxiskey);

                    if (dataseriesToRemove == null && smoothed)
                    {
                        yaxiskey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId;
                        dataseriesToRemove = graphDataUsed.FirstOrDefault(c => c.SeriesKey == srKey && c.XAxisKey == xaxiskey && c.YAxisKey == yaxiskey);
                    }
                    else if (dataseriesToRemove == null && !smoothed)
                    {
                        yaxiskey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId + YAxisSmoothedSuffixKey;
                        dataseriesToRemove = graphDataUsed.FirstOrDefault(c => c.SeriesKey == srKey && c.XAxisKey == xaxiskey && c.YAxisKey == yaxiskey);
                    }
                }
                RefreshMeasurementWindowIfExists();
            }
            finally
            {
                graphDrawConcurrecyController.Release();
            }
        }

        /// <summary>
        /// Removes one series, disposes it, and recomputes the overall X range. Pass syncLock false
        /// only when the caller already holds graphDrawConcurrecyController.
        /// </summary>
        private void RemoveDataSeries(IDataSeries seriesToRemove, bool syncLock = true)
        {
            if (syncLock)
            {
                graphDrawConcurrecyController.Wait();
            }

            try
            {
                ZeroIndexSeriesCollection = null;
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    this.graphDataUsed.Remove(seriesToRemove);
                    seriesToRemove.Dispose();
                    // All is true on an empty collection, so removing the last series also lands
                    // here. When only legend-only series are left, they are disposed and the
                    // collection emptied, clearing the displayed graph.
                    if (this.graphDataUsed.All(c => c.UsedJustForlegend))
                    {
                        // If all of the remaining Data series items are not removable, all of the displayed graph has
                        // to be cleared out too.
                        this.graphDataUsed.ForEach(sr => sr.Dispose());
                        this.graphDataUsed.Clear();
                    }

                    // Assigning a new object to make the chart look right by making the previous known zindex values null
                    if (this.ShowAverageGraphOnly)
                    {
                        // In average-only mode graphData is rebuilt as a new collection holding
                        // just the remaining Average-aggregate series, and the change notification
                        // lets the binding pick up the new instance.
                        this.graphData = new ObservableRangeCollection<IDataSeries>(this.graphDataUsed.Cast<GraphDataSeries>().Where(c => c.AggregateMode == RegionAggregate.Average));
                        this.PropertyChanged.Raise(this, nameof(this.GraphData));
                    }
                });

                // Per-key X extents are dropped only once no remaining series carries this key;
                // series with an empty key never touch the extents.
                if (!string.IsNullOrEmpty(seriesToRemove.SeriesKey) && this.graphDataUsed.All(c => c.SeriesKey != seriesToRemove.SeriesKey))
                {
                    if (dataseriesMinValue.ContainsKey(seriesToRemove.SeriesKey))
                    {
                        dataseriesMinValue.Remove(seriesToRemove.SeriesKey);
                    }

                    if (dataseriesMaxValue.ContainsKey(seriesToRemove.SeriesKey))
                    {
                        dataseriesMaxValue.Remove(seriesToRemove.SeriesKey);
                    }

                    // The overall X range is recomputed from the surviving entries, or set to 0
                    // when none remain. Example: minima {A: 2, B: 5}, removing A's last series
                    // gives grandMinX 5.
                    grandMinX = dataseriesMinValue.Count > 0 ? dataseriesMinValue.Min(c => c.Value) : 0;
                    grandMaxX = dataseriesMaxValue.Count > 0 ? dataseriesMaxValue.Max(c => c.Value) : 0;
                }
            }
            finally
            {
                if (syncLock)
                {
                    graphDrawConcurrecyController.Release();
                }
            }
        }

        /// <summary>
        /// Removes all horizontal lines of one threshold from the series plotted on its channel;
        /// does nothing when there is no graph data or the graph is empty.
        /// </summary>
        internal void RemoveThreshold(ChannelThreshold threshold)
        {
            if (this.graphData != null && !emptyGraph)
            {
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    for (int iter = 0; iter < this.graphData.Count; iter++)
                    {
                        var series = (GraphDataSeries)this.graphData[iter];
                        // Series are matched on the channel key without the smoothed suffix.
                        if (series.YAxisKey == threshold.Channel.UniqueChannelKeyIncludingGroupId)
                        {
                            if (series.ThresholdLines.Any(c => c.Key == threshold.Id.ToString()))
                            {
                                // A threshold that pinned the Y range to both bounds leaves that
                                // range set on the series, so it is replaced by a default range to
                                // let the Y axis scale itself again.
                                if (threshold.MinRange.HasValue && threshold.MaxRange.HasValue)
                                {
                                    // Reset display range and allow for Autorefresh of the Y axis
                                    series.DisplayedRangeY = new DataTypes.Range<double>();
                                }

                                // The low and high lines of one threshold share the same Id key,
                                // so this loop runs until every line with that key is gone.
                                var markerToRemove = series.ThresholdLines.FirstOrDefault(c => c.Key == threshold.Id.ToString());
                                while (markerToRemove != null)
                                {
                                    series.ThresholdLines.Remove(markerToRemove);
                                    markerToRemove = series.ThresholdLines.FirstOrDefault(c => c.Key == threshold.Id.ToString());
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Removes an event marker from every series, whatever session it was added for, by
        /// deleting all vertical lines keyed by the mark's Id.
        /// </summary>
        internal void RemoveXAxisEventMark(XAxisEventMark eventMark)
        {
            if (this.graphData != null && !emptyGraph)
            {
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    for (int iter = 0; iter < this.graphData.Count; iter++)
                    {
                        var series = (GraphDataSeries)this.graphData[iter];
                        var markerToRemove = series.VerticalThresholdLines.FirstOrDefault(c => c.Key == eventMark.Id.ToString());
                        while (markerToRemove != null)
                        {
                            series.VerticalThresholdLines.Remove(markerToRemove);
                            markerToRemove = series.VerticalThresholdLines.FirstOrDefault(c => c.Key == eventMark.Id.ToString());
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Places an event marker on each series it applies to, converting the mark into a position
        /// on the current X-axis channel. Series for which no position can be worked out get no
        /// marker.
        /// </summary>
        internal void AddXAxisEventMark(XAxisEventMark eventMark)
        {
            if (this.graphData != null && !emptyGraph)
            {
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    // The X channel is the first available channel flagged as selected for the X
                    // axis.
                    AxisChannel xAxisChannel = this.ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
                    for (int iter = 0; iter < this.graphData.Count; iter++)
                    {
                        // Reset for each series; stays NaN when no mapping rule applies, and the
                        // marker is then skipped for that series.
                        double markPosition = double.NaN;
                        var dataSeries = (GraphDataSeries)this.graphData[iter];
                        // A mark with no session key applies to every session; otherwise only to
                        // series of that session.
                        if (string.IsNullOrEmpty(eventMark.SessionKey) || dataSeries.SessionName == eventMark.SessionKey)
                        {
                            // Map the eventtime to toSeries x value
                            if (this.WholeSessionMode)
                            {
                                // A mark that stores its X value in base units for the very
                                // channel now on the X axis is used as is, converted to the
                                // channel's current unit; this takes priority over the time-based
                                // mapping.
                                if (eventMark.XAxisValueInBaseUnit.HasValue && eventMark.XAxisChannel != null && eventMark.XAxisChannel.Equals(xAxisChannel.Channel.Channel))
                                {
                                    markPosition = xAxisChannel.Channel.ConvertValueToCurrentUnit(eventMark.XAxisValueInBaseUnit.Value);
                                }
                                else
                                {
                                    // For linear channels (elapsed time, distance or a
                                    // plugin-defined linear channel) the record at the event time
                                    // is looked up and the X channel's value in that record
                                    // becomes the position.
                                    if (xAxisChannel.Channel.ChannelName == "Elapsed time" ||
                                    xAxisChannel.Channel.ChannelName == "Distance" ||
                                    this.parent.IsPluginDefinedLinearChannel(xAxisChannel.Channel.ChannelName, out var _))
                                    {
                                        PositionChangedEventArgs args = new PositionChangedEventArgs(dataSeries.SessionName, eventMark.EventTime, false, false);
                                        var record = parent.GetRecordAt(args, false);
                                        var channelRecord = xAxisChannel.Channel.GetChannelValue(record, xAxisChannel.Channel.DefinedByPlugin ? parent : null);
                                        markPosition = channelRecord;
                                    }
                                    else if (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time)
                                    {
                                        // GPS time
                                        markPosition = eventMark.EventTime;
                                    }
                                }
                            }
                            else if (!this.WholeSessionMode)
                            {
                                // FirstOrDefault on key/value pairs yields a default pair with a
                                // null key when the session is absent, which the key check below
                                // catches.
                                var sessionInfo = parent.SessionInfos.FirstOrDefault(c => c.Key == dataSeries.SessionName);
                                if (!string.IsNullOrEmpty(sessionInfo.Key))
                                {
                                    var selectedSessionRegion = sessionInfo.Value.Regions.FirstOrDefault(c => c.Id.Equals(dataSeries.RegionID));
                                    if (selectedSessionRegion != null)
                                    {
                                        if (eventMark.XAxisValueInBaseUnit.HasValue && eventMark.XAxisChannel != null && eventMark.XAxisChannel.Equals(xAxisChannel.Channel.Channel))
                                        {
                                            markPosition = xAxisChannel.Channel.ConvertValueToCurrentUnit(eventMark.XAxisValueInBaseUnit.Value);
                                        }

                                        else if (eventMark.EventTime >= selectedSessionRegion.StartUtcTime && eventMark.EventTime <= selectedSessionRegion.EndUtcTime)
                                        {
                                            // Region plots start their X axis at the region start,
                                            // so positions are measured from there: an event at
                                            // 130 with a region start of 100 is placed at 30.
                                            if (xAxisChannel.Channel.ChannelName == "Elapsed time")
                                            {
                                                markPosition = eventMark.EventTime - selectedSessionRegion.StartUtcTime.Value;
                                            }
                                            else if (xAxisChannel.Channel.ChannelName == "Distance")
                                            {
                                                PositionChangedEventArgs args = new PositionChangedEventArgs(selectedSessionRegion.SessionName, eventMark.EventTime, false, false);
                                                var record = parent.GetRecordAt(args, false);
                                                var channelRecord = xAxisChannel.Channel.GetChannelValue(record, null);
                                                // Distance is made relative to the region's start
                                                // distance and then converted to the user's distance
                                                // unit. Example: value 1500 with start distance 1200
                                                // gives 300 in base units before conversion.
                                                markPosition = channelRecord - selectedSessionRegion.StartDistance.Value;
                                                markPosition = CommonFunctions.Instance.ConvertToUserUnit(markPosition, ParameterUnitType.Distance);
                                            }
                                            else if (this.parent.IsPluginDefinedLinearChannel(xAxisChannel.Channel.ChannelName, out ParameterUnitType unitType) && selectedSessionRegion.StartUtcTime.HasValue)
                                            {
                                                PositionChangedEventArgs args = new PositionChangedEventArgs(selectedSessionRegion.SessionName, eventMark.EventTime, false, false);
                                                var record = parent.GetRecordAt(args, false);
                                                var regionStartRecord = parent.GetRecordAt(selectedSessionRegion.SessionName, selectedSessionRegion.StartUtcTime.Value);
                                                var endValue = xAxisChannel.Channel.GetChannelValue(record, this.parent);
                                                markPosition = endValue - xAxisChannel.Channel.GetChannelValue(regionStartRecord, this.parent);
                                                markPosition = CommonFunctions.Instance.ConvertToUserUnit(markPosition, unitType);
                                            }
                                            else if (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time)
                                            {
                                                // GPS time; no need to transform channelvalue
                                                markPosition = eventMark.EventTime;
                                            }
                                        }
                                    }
                                }
                            }

                            // Marker labels are shown only when exactly one session is loaded,
                            // unless the mark asks to always show its label.
                            bool canShowThresholdLabel = this.parent.SessionInfos.Count == 1;

                            // NaN means none of the mapping rules applied, so the series is
                            // skipped.
                            if (double.IsNaN(markPosition))
                            {
                                continue;
                            }

                            Helper.ApplicationCurrentDispatcher.Invoke(() =>
                            {
                                // The marker is keyed by the mark's Id so RemoveXAxisEventMark can
                                // find it. markPosition is declared inside the loop, so each
                                // closure captures its own series' value.
                                dataSeries.VerticalThresholdLines.Add(
                                    new GraphThresholdLine(
                                        eventMark.Id.ToString(),
                                        GraphThresholdLineType.EventMarker,
                                        markPosition,
                                        Colors.Orange,
                                        canShowThresholdLabel || eventMark.AlwaysShowLabel,
                                        eventMark.Label,
                                        false,
                                        eventMark.ImageInsteadOfLabel,
                                        eventMark.ImageClickCallBack)
                                    {
                                        Thickness = 2
                                    });
                            });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Adds a threshold's low and high lines to every series plotted on its channel and, when
        /// the threshold carries both range bounds, pins the Y axis to that range.
        /// </summary>
        internal void AddThresholdLineToRelevantDataSeries(ChannelThreshold threshold)
        {
            if (this.graphData == null || emptyGraph)
            {
                return;
            }

            // Update chart min/max on threshold entry
            if (threshold.MinRange.HasValue && threshold.MaxRange.HasValue)
            {
                AxisChannel chnl = this.ChannelsAvailableList.FirstOrDefault(c => c.Channel.Equals(threshold.Channel));
                if (chnl != null && chnl.BaseGraph)
                {
                    chnl.Min = threshold.MinRange.Value;
                    chnl.Max = threshold.MaxRange.Value;

                    // Channels sharing the base channel's Y axis (same last-used order) receive
                    // the same limits so the overlaid series stay aligned; each is committed
                    // before the base channel itself.
                    foreach (var channel in ChannelsAvailableList.Where(c => c.YAxisLastUsedOrder == chnl.YAxisLastUsedOrder && !c.BaseGraph))
                    {
                        channel.Min = chnl.Min;
                        channel.Max = chnl.Max;
                        channel.CommitMinMax();
                    }

                    chnl.CommitMinMax();
                }
            }

            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                for (int iter = 0; iter < this.graphData.Count; iter++)
                {
                    var series = this.graphData[iter];
                    // Series are matched on the channel key without the smoothed suffix, the same
                    // match RemoveThreshold uses.
                    if (series.YAxisKey == threshold.Channel.UniqueChannelKeyIncludingGroupId)
                    {
                        if (threshold.MinRange.HasValue && threshold.MaxRange.HasValue)
                        {
                            series.DisplayedRangeY = new DataTypes.Range<double>(
                                threshold.MinRange.Value,
                                threshold.MaxRange.Value);
                        }

                        if (threshold.ThresholdLow.HasValue)
                        {
                            // Low and high lines both use the threshold Id as key, so
                            // RemoveThreshold removes them together.
                            series.ThresholdLines.Add(
                                new GraphThresholdLine(
                                    threshold.Id.ToString(),
                                    GraphThresholdLineType.MinRange,
                                    threshold.ThresholdLow.Value,
                                    Colors.Black,
                                    true,
                                    null,
                                    false,
                                    null,
                                    null));
                        }

                        if (threshold.ThresholdHigh.HasValue)
                        {
                            series.ThresholdLines.Add(
                                new GraphThresholdLine(
                                    threshold.Id.ToString(),
                                    GraphThresholdLineType.MaxRange,
                                    threshold.ThresholdHigh.Value,
                                    Colors.Black,
                                    true,
                                    null,
                                    false,
                                    null,
                                    null));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Collects the underlying channels of the two axes, Y first then X, skipping a null axis;
        /// returns an empty list when both are null.
        /// </summary>
        private List<MelmevoChannel> GetXYAxisChannels(AxisChannel xAxisChannel, AxisChannel yAxisChannel)
        {
            List<MelmevoChannel> channels = new List<MelmevoChannel>();
            if (yAxisChannel != null)
            {
                channels.Add(yAxisChannel.Channel.Channel);
            }

            if (xAxisChannel != null)
            {
                channels.Add(xAxisChannel.Channel.Channel);
            }

            return channels;
        }
    }
}
