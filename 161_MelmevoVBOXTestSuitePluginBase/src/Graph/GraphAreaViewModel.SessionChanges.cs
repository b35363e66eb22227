/*
 * Keeps the graph's data series, regions, colours and notification flags in step with changes to
 * sessions, regions, colours and axis selection. Each handler chooses one of three routes: a full
 * rebuild through DrawInSeperateThread, targeted AddDataSeries/RemoveDataSeries calls, or a
 * background task. PreserveZoom is set before each drawing call, so the redraw either keeps or
 * resets the zoom. The handlers share graphDataUsed, the selection flags on ChannelsAvailableList,
 * the whole-session mode fields and the colour cache filled by PreserveDataSeriesColours.
 * SessionLoadedOrRemoved guards itself with a semaphore taken with a timeout, and RefreshChannels
 * retries when another chart holds the channel lock.
 */
using Polly;
using Melmevo.Charts;
using Melmevo.Charts.Controls;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.LapTiming;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Region = Melmevo.VBOXTestSuite.PluginBase.Region;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
        /// <summary>
        /// Axis redraw messages can come from any chart, so only messages whose sender carries this
        /// chart's uniqueChartId go on to change anything.
        /// </summary>
        private void chnl_RedrawRequired(object o, AxisRedrawRequiredMessage message)
        {
            if (!message.Sender.ChartId.Equals(uniqueChartId))
            {
                return;
            }
            ReDrawRequiredEventArgs eventArgs = message.EventArgs;
            if (eventArgs.XAxisChanged)
            {
                // An X axis change rebuilds the whole graph. The selected X channel is read back
                // from xAxisChannels, and First throws if no channel is flagged. Markers are
                // cleared, the zoom is reset, and custom series colours are saved into the cache
                // before the redraw starts.
                selectedXAxis = xAxisChannels.Cast<AxisChannel>().First(c => c.SelectedForXAxis).Channel.Channel;
                ClearMarkers();
                PreserveZoom = false;
                PreserveDataSeriesColours();
                DrawInSeperateThread();
                return;
            }
            // Any change other than an X axis change keeps the current zoom.
            PreserveZoom = true;
            bool mergeOrdersRenumbered = false;
            // When a channel is taken off the Y axis and had both a merge order and a last-used
            // order, every channel with a higher merge order moves down by one so the orders stay
            // contiguous. For example, removing order 2 from orders 1, 2, 3 and 4 turns 3 and 4
            // into 2 and 3.
            if (!eventArgs.IsSelected && eventArgs.YAxisChanged)
            {
                if (message.Sender.MergeOrder.HasValue && message.Sender.YAxisLastUsedOrder.HasValue)
                {
                    foreach (AxisChannel item in ChannelsAvailableList.Where(c => c.MergeOrder > message.Sender.MergeOrder))
                    {
                        mergeOrdersRenumbered = true;
                        item.MergeOrder -= 1;
                    }
                }
                // The removed channel's ordering state is cleared whether or not any renumbering
                // happened.
                message.Sender.YAxisLastUsedOrder = null;
                message.Sender.YAxisOriginalOrder = null;
                message.Sender.MergeOrder = null;
            }
            // Renumbering changes the merged layout, so it needs a full redraw. Otherwise only
            // GraphTransform_Applyed runs, on the thread pool, and it is not awaited.
            if (mergeOrdersRenumbered)
            {
                PreserveZoom = true;
                DrawInSeperateThread();
                return;
            }
            _ = Task.Run(delegate
            {
                GraphTransform_Applyed();
            });
        }

        /// <summary>
        /// A null session triggers a full redraw. A null graphDataUsed means nothing has been drawn
        /// yet, so there is nothing to update incrementally.
        /// </summary>
        internal void SessionSelectionChanged(PluginLevelSessionInfo session)
        {
            if (session == null)
            {
                DrawFull();
                return;
            }
            if (graphDataUsed == null)
            {
                return;
            }
            DoOnTestSelectOrUnselect();
            PreserveZoom = false;
            if (!session.IsSelected)
            {
                // The lookup runs again after each RemoveDataSeries call instead of enumerating
                // once, because each removal changes graphDataUsed. The loop ends when no series
                // with this session key is left, which covers a session drawn once per Y channel.
                GraphDataSeries graphDataSeries = graphDataUsed.Cast<GraphDataSeries>().FirstOrDefault(c => c.SeriesKey == session.SessionKey);
                while (graphDataSeries != null)
                {
                    RemoveDataSeries(graphDataSeries, true);
                    graphDataSeries = graphDataUsed.Cast<GraphDataSeries>().FirstOrDefault(c => c.SeriesKey == session.SessionKey);
                }
            }
            else
            {
                // If the graph holds exactly one non-legend series and its SeriesKey is empty,
                // that series is not tied to any session. The graph is then redrawn in full
                // instead of being extended.
                if (graphDataUsed.Count((IDataSeries c) => !c.UsedJustForlegend) == 1 && string.IsNullOrEmpty(graphDataUsed.First((IDataSeries c) => !c.UsedJustForlegend).SeriesKey))
                {
                    DrawInSeperateThread();
                    return;
                }
                // A whole-session Region is built with an empty Guid and the session's title,
                // colour and key. One series is added for each Y-selected channel against the
                // single X-selected channel. If no X channel is selected, nothing is added.
                Region region = new Region(Guid.Empty, 0, new ResourceMapper(session.SessionTitle), null, null, null, null, session.Colour, false, null, session.SessionKey, parent, null);
                AxisChannel axisChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
                if (axisChannel == null)
                {
                    return;
                }
                foreach (AxisChannel item in ChannelsAvailableList.Where(c => c.SelectedForYAxis))
                {
                    AddDataSeries(region, axisChannel, item, false);
                }
            }
        }

        /// <summary>
        /// Refreshes the derived selection flags. ShowAverageGraphOnly is switched off when no
        /// selected session has average regions. This also happens when there are no sessions at
        /// all, because All returns true on an empty set.
        /// </summary>
        private void DoOnTestSelectOrUnselect()
        {
            PropertyChanged.Raise(this, "HasMoreThanOneSessionSelected");
            PropertyChanged.Raise(this, "HasMoreThanOneRegionSelected");
            PropertyChanged.Raise(this, "HasMoreThanOneAverageRegionSelected");
            if (parent.SessionInfos.All(c => !c.Value.IsSelected || c.Value.AverageRegions.Count == 0))
            {
                ShowAverageGraphOnly = false;
            }
            PropertyChanged.Raise(this, "HasRegions");
            PropertyChanged.Raise(this, "HasAverageRegionInAnySession");
        }

        internal void ColourChanged(ColourChangedEventArgs e)
        {
            // A session colour that did not come from a custom choice is handed back to the
            // session colour provider through ColorGivenBack.
            if (e.SessionColourChange && !e.OldColourIsCustomColour)
            {
                parent.SessionColourProvider.ColorGivenBack = e.OldColor;
            }
            if (e.IsSessionOrRegionColourChange && graphDataUsed != null)
            {
                // Every series carrying the changed key receives the new colour through
                // SetColorIfNotGivenCustomColor. Threshold lines tied to the series then copy the
                // series' resulting Color, so they match whatever colour the series ends up with.
                foreach (GraphDataSeries dataSerie in graphDataUsed.Cast<GraphDataSeries>().Where(c => c.SeriesKey == e.SeriesKey))
                {
                    ((GraphDataSeries)dataSerie).SetColorIfNotGivenCustomColor(e.NewColor);
                    if (dataSerie.VerticalThresholdLines != null)
                    {
                        foreach (GraphThresholdLine item in ((GraphDataSeries)dataSerie).VerticalThresholdLines.Cast<GraphThresholdLine>().Where(c => c.ColorTiedToDataseries))
                        {
                            item.Color = ((GraphDataSeries)dataSerie).Color;
                        }
                    }
                }
                // Shaded graph regions take NewColorForRegion, a separate value from the series
                // colour.
                foreach (Melmevo.Charts.Region graphRegion in GraphRegions.Where(c => c.RegionKey == e.SeriesKey))
                {
                    graphRegion.Color = e.NewColorForRegion;
                }
                // For a session colour change, the average series of the session's first
                // Average-mode region are recoloured as well. They are matched by SessionName
                // equal to the session key and SeriesKey equal to the region id as a string.
                if (e.SessionColourChange)
                {
                    KeyValuePair<string, PluginLevelSessionInfo> keyValuePair = parent.SessionInfos.FirstOrDefault(c => c.Value.SessionKey == e.SeriesKey);
                    if (keyValuePair.Value != null)
                    {
                        Region region = keyValuePair.Value.Regions.FirstOrDefault(c => c.AggregateMode == RegionAggregate.Average);
                        if (region != null)
                        {
                            foreach (IDataSeries averageSeries in graphDataUsed.Cast<GraphDataSeries>().Where(c => c.SessionName == e.SeriesKey && c.SeriesKey == region.Id.ToString()))
                            {
                                ((GraphDataSeries)averageSeries).SetColorIfNotGivenCustomColor(e.NewColor);
                            }
                        }
                    }
                }
            }
            else if (e.IsDataSeriesColourChange && graphDataUsed != null)
            {
                // A single-series colour change is matched on both the series key and the Y axis
                // key. Its Color is assigned directly, with no custom-colour check.
                IDataSeries dataSeries = graphDataUsed.FirstOrDefault(c => c.SeriesKey == e.SeriesKey && c.YAxisKey == e.YAxisChannelKey);
                if (dataSeries != null)
                {
                    dataSeries.Color = e.NewColor;
                }
            }
            RefreshMeasurementWindowIfExists();
            // While the view is inactive, drawPending records that a redraw is still owed.
            if (!isActive)
            {
                drawPending = true;
            }
        }

        internal void RegionSelectionChanges(RegionSelectedEventArgs regionSelectionChangedEventArgs)
        {
            // Whole-session mode is switched off in two cases. The first is when regions appear
            // where there were none before and wholeSessionModeSetByUser is exactly false; a null
            // value does not satisfy that comparison. The second is online mode, unless the user
            // explicitly set the value to true.
            if ((previousRegionInAllSessionsCount == 0 && HasRegions && wholeSessionModeSetByUser == false) || (parent.IsInOnlineMode && !wholeSessionModeSetByUser.GetValueOrDefault()))
            {
                wholeSessionMode = false;
                PropertyChanged.Raise(this, "WholeSessionMode");
            }
            DoOnTestSelectOrUnselect();
            if (graphData != null)
            {
                // Whole-session mode keeps the zoom and non-whole-session mode resets it. In both
                // cases the drawing runs on the thread pool without being awaited.
                if (WholeSessionMode)
                {
                    PreserveZoom = true;
                    Task.Run(delegate
                    {
                        DrawRegionInWholeSessionMode(regionSelectionChangedEventArgs);
                    });
                }
                else
                {
                    PreserveZoom = false;
                    Task.Run(() => DrawRegionInNonWholeSessionMode(regionSelectionChangedEventArgs));
                }
            }
        }

        internal void ActiveSessionChanged()
        {
            // Gate markers are refreshed only when settings exist and contain at least one gate.
            // Audio markers and time events are always refreshed.
            if (parent.mySetting?.Gates != null && parent.mySetting.Gates.Count != 0)
            {
                RefreshGateMarkers();
            }
            DrawAudioMarkers();
            RefreshTimeEvents();
        }

        internal void SessionInitiated()
        {
            PropertyChanged.Raise(this, "SessionInfos");
            PropertyChanged.Raise(this, "HasMoreThanOneSessionSelected");
            PropertyChanged.Raise(this, "HasMoreThanOneRegionSelected");
            PropertyChanged.Raise(this, "HasMoreThanOneAverageRegionSelected");
        }

        /// <summary>
        /// Rebuilds the cache of custom series colours. Each entry is keyed by SeriesKey and
        /// YAxisKey joined together, so series "S1" on axis "Speed" is stored under "S1Speed". The
        /// cache is cleared first, so entries from an earlier load never survive, even when
        /// GraphData is null.
        /// </summary>
        private void PreserveDataSeriesColours()
        {
            customColoursUsedForDataseriesBeforeReload.Clear();
            if (GraphData == null)
            {
                return;
            }
            for (int i = 0; i < GraphData.Count; i++)
            {
                if (GraphData[i].CustomColorGivenForTheSeries)
                {
                    customColoursUsedForDataseriesBeforeReload.Add(GraphData[i].SeriesKey + GraphData[i].YAxisKey, GraphData[i].Color);
                }
            }
        }

        internal void SessionLoadedOrRemoved(bool loaded, string sessionName, bool rescanning, List<ChannelInfo> smoothLevelChangedChannels, bool reloadingAfterCut, bool calledForEmptyGraphRefresh = false)
        {
            // Waits at most 5000 ms for the semaphore and carries on even when the wait times out,
            // so the body can run without the lock held; lockTaken records whether it was taken so the
            // finally block releases only a lock this call owns.
            bool lockTaken = sessionLoadedOrRemovedsynclocker.Wait(5000);
            try
            {
                // On load, settings queued earlier in pendingSettingsToApply are applied before
                // anything is drawn.
                if (loaded)
                {
                    if (pendingSettingsToApply != null)
                    {
                        SetSettings(pendingSettingsToApply);
                    }
                }
                else
                {
                   // On removal or rescan, custom colours are saved only when rescanning, and the
                   // channel list is always refreshed.
                   if (rescanning)
                   {
                       PreserveDataSeriesColours();
                   }
                   RefreshChannels();
                   // Removing the last session, outside a rescan, resets the mode state.
                   // Whole-session mode becomes on unless the app is online, the user's explicit
                   // choice is forgotten, and the region count baseline goes back to zero.
                   if (parent.SessionInfos.Count == 0  &&  !rescanning)
                   {
                       wholeSessionMode = !parent.IsInOnlineMode;
                       PropertyChanged.Raise(this, "WholeSessionMode");
                       showAverageGraphOnly = false;
                       PropertyChanged.Raise(this, "ShowAverageGraphOnly");
                       previousRegionInAllSessionsCount = 0;
                       previousWholeSessionMode = true;
                       wholeSessionModeSetByUser = null;
                   }
                }
                PropertyChanged.Raise(this, "SessionInfos");
                PropertyChanged.Raise(this, "HasMoreThanOneSessionSelected");
                PropertyChanged.Raise(this, "HasMoreThanOneRegionSelected");
                PropertyChanged.Raise(this, "HasMoreThanOneAverageRegionSelected");
                PropertyChanged.Raise(this, "HasRegions");

                // A loaded rescan restores the default axes and redraws, then returns before the
                // marker refresh at the end. The single & works like && here because both operands
                // are plain bools.
                if (loaded & rescanning)
                {
                    bool hasXAxisSelected = ChannelsAvailableList.Any(c => c.SelectedForXAxis);
                    // True when there is no data, when any series is legend-only, when there are
                    // no real series, or when the only real series has an empty key.
                    bool graphEmptyOrLegendOnly = graphDataUsed == null || graphDataUsed.Cast<GraphDataSeries>().Any(c => c.UsedJustForlegend) || graphDataUsed.Count((IDataSeries c) => !c.UsedJustForlegend) == 0 || (graphDataUsed.Count((IDataSeries c) => !c.UsedJustForlegend) == 1 && string.IsNullOrEmpty(((GraphDataSeries)graphDataUsed.First((IDataSeries c) => !c.UsedJustForlegend)).SeriesKey));
                    // A default Y axis made up of yaw rate alone is not reapplied.
                    bool onlyYawRateDefaultYAxis = parent.GraphDefaultYAxis.Count() == 1 && parent.GraphDefaultYAxis.First().Channel?.StandardChannel2 == VBoxChannel2.YawRateImu;
                    bool defaultXAxisIsElapsedTime = parent.GraphDefaultXAxis.Name == "Elapsed time";
                    // Unless the default X axis is elapsed time, each channel is flagged or
                    // unflagged for X. Channels with a standard channel match on StandardChannel;
                    // channels without one match the default's name case-insensitively.
                    if (!defaultXAxisIsElapsedTime)
                    {
                        foreach (AxisChannel channel in ChannelsAvailableList)
                        {
                            if ((channel.Channel.StandardChannel != VBoxChannel.None && parent.GraphDefaultXAxis.StandardChannel == channel.Channel.StandardChannel) || (channel.Channel.StandardChannel == VBoxChannel.None && string.Compare(parent.GraphDefaultXAxis.Name, channel.Channel.ChannelName, ignoreCase: true) == 0))
                            {
                                channel.SetXAxisSelectedWithoutRedrawing();
                            }
                            else
                            {
                                channel.SetXAxisUnSelectedWithoutRedrawing();
                            }
                        }
                    }
                    // A fixed default Y channel selects the first available channel whose
                    // StandardChannel and IsStandardChannel both equal the default's. A one-of
                    // list is used only while no Y channel is selected yet, and the first entry in
                    // list order with a matching channel wins because of the break.
                    if (!onlyYawRateDefaultYAxis)
                    {
                        foreach (DefaultYAxisChannel chnl in parent.GraphDefaultYAxis)
                        {
                            if (chnl.Channel != null)
                            {
                                AxisChannel axisChannel = ChannelsAvailableList.FirstOrDefault(delegate (AxisChannel c)
                                {
                                    MelmevoChannel melmevoChannel = c.Channel.Channel;
                                    VBoxChannel? axisStandardChannel = melmevoChannel?.StandardChannel;
                                    VBoxChannel? defaultStandardChannel = chnl.Channel?.StandardChannel;
                                    // This spells out nullable equality: both values are null, or
                                    // both have the same value.
                                    if (!(axisStandardChannel.GetValueOrDefault() == defaultStandardChannel.GetValueOrDefault() && axisStandardChannel.HasValue == defaultStandardChannel.HasValue))
                                    {
                                        return false;
                                    }
                                    return c.Channel.Channel?.IsStandardChannel == chnl.Channel?.IsStandardChannel;
                                });
                                axisChannel?.SetYAxisSelectedWithoutRedrawing();
                            }
                            else if (chnl.OneOfTheChannels != null && !ChannelsAvailableList.Any((AxisChannel c) => c.SelectedForYAxis))
                            {
                                foreach (MelmevoChannel chnlOneByOne in chnl.OneOfTheChannels)
                                {
                                    AxisChannel matchingAxisChannel = ChannelsAvailableList.FirstOrDefault(delegate (AxisChannel c)
                                    {
                                        VBoxChannel? standardChannel = chnlOneByOne.StandardChannel;
                                        VBoxChannel? axisStandardChannel = c.Channel.Channel?.StandardChannel;
                                        if (!(standardChannel.GetValueOrDefault() == axisStandardChannel.GetValueOrDefault() && standardChannel.HasValue == axisStandardChannel.HasValue))
                                        {
                                            return false;
                                        }
                                        return chnlOneByOne.IsStandardChannel == c.Channel.Channel?.IsStandardChannel;
                                    });
                                    if (matchingAxisChannel != null)
                                    {
                                        matchingAxisChannel.SetYAxisSelectedWithoutRedrawing();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // When smoothing changed in whole-session mode, each series whose X axis
                    // channel was re-smoothed is added again with true as the last argument. The
                    // ToList snapshot keeps the enumeration separate from any change AddDataSeries
                    // makes to graphData.
                    bool smoothLevelChanged = smoothLevelChangedChannels != null && smoothLevelChangedChannels.Count > 0;
                    if (smoothLevelChanged && graphData != null && wholeSessionMode)
                    {
                        foreach (ChannelInfo smoothedChannel in smoothLevelChangedChannels)
                        {
                            foreach (GraphDataSeries sr in graphData.Cast<GraphDataSeries>().Where((GraphDataSeries c) => c.XAxis.Channel.Channel == smoothedChannel.Channel).ToList())
                            {
                                PluginLevelSessionInfo seriesSessionInfo = SessionInfos.Find((PluginLevelSessionInfo c) => c.SessionKey == sr.SessionName);
                                Region seriesRegion;
                                // An empty RegionID marks a whole-session series, so a session
                                // Region is rebuilt from parent.SessionInfos. Otherwise the
                                // matching region is looked up in the session.
                                if (sr.RegionID.Equals(Guid.Empty))
                                {
                                    seriesRegion = new Region(Guid.Empty, 0, new ResourceMapper(parent.SessionInfos[sr.SessionName].SessionTitle), null, null, null, null, parent.SessionInfos[sr.SessionName].Colour, false, null, sr.SessionName, parent, null);
                                }
                                else
                                {
                                    ObservableCollection<Region> sessionRegions = seriesSessionInfo?.Regions;
                                    // Only non-aggregate regions with the same id are matched.
                                    // seriesRegion may be null when the session or region is gone.
                                    seriesRegion = ((sessionRegions != null) ? sessionRegions.FirstOrDefault((Region c) => c.AggregateMode == null && c.Id == sr.RegionID) : null);
                                }
                                AddDataSeries(seriesRegion, sr.XAxis, sr.YAxis, true);
                            }
                        }
                    }
                    else if (hasXAxisSelected || graphEmptyOrLegendOnly || !defaultXAxisIsElapsedTime || !onlyYawRateDefaultYAxis || smoothLevelChanged || reloadingAfterCut)
                    {
                        // Zoom is kept only when the redraw comes from a smoothing change.
                        PreserveZoom = smoothLevelChanged;
                        DrawInSeperateThread();
                    }
                    return;
                }
                if (graphDataUsed == null)
                {
                    return;
                }
                // When no session holds any tests, the average-only view is turned off.
                if (parent.SessionInfos.All((KeyValuePair<string, PluginLevelSessionInfo> c) => c.Value.Tests.Count == 0))
                {
                    showAverageGraphOnly = false;
                    PropertyChanged.Raise(this, "ShowAverageGraphOnly");
                }
                if (!loaded)
                {
                    PreserveZoom = false;
                    // Removal works on a list snapshot ordered by ZIndex, because RemoveDataSeries
                    // changes graphDataUsed during the loop. Silent measurement-only series for
                    // the session are dropped too.
                    foreach (GraphDataSeries item in graphDataUsed.Cast<GraphDataSeries>().Where((GraphDataSeries c) => c.SessionName == sessionName).OrderBy(c => c.ZIndex).ToList())
                    {
                        RemoveDataSeries(item, true);
                    }
                    foreach (GraphDataSeries silentSeries in silentgraphDataUsedForMeasurementOnly.Cast<GraphDataSeries>().Where((GraphDataSeries c) => c.SessionName == sessionName).ToList())
                    {
                        silentgraphDataUsedForMeasurementOnly.Remove(silentSeries);
                    }
                    if (graphRegions != null)
                    {
                        // graphRegions is changed through the application dispatcher with a
                        // synchronous Invoke, so the regions are gone before this method
                        // continues.
                        Helper.ApplicationCurrentDispatcher.Invoke(delegate
                        {
                            foreach (Melmevo.Charts.Region graphRegion in graphRegions.Where((Melmevo.Charts.Region c) => c.RegionKey == sessionName).ToList())
                            {
                                graphRegions.Remove(graphRegion);
                            }
                        });
                    }
                    // If removal left no series at all, an empty graph is drawn and the marker
                    // refresh is skipped.
                    if (graphDataUsed.Count == 0)
                    {
                        DrawEmptyGraph();
                        return;
                    }
                }
                else
                {
                    if (graphDataUsed == null)
                    {
                        return;
                    }
                    // A full redraw is forced when the caller asks for an empty-graph refresh, or
                    // when the graph holds only a single real series with an empty key.
                    if (calledForEmptyGraphRefresh || (graphDataUsed.Count((IDataSeries c) => !c.UsedJustForlegend) == 1 && string.IsNullOrEmpty(graphDataUsed.First((IDataSeries c) => !c.UsedJustForlegend).SeriesKey)))
                    {
                        DrawInSeperateThread();
                        return;
                    }
                    // A session that already has a legend-only series gets no new series.
                    if (graphDataUsed.Cast<GraphDataSeries>().Any((GraphDataSeries c) => c.SessionName == sessionName && c.UsedJustForlegend))
                    {
                        return;
                    }
                    PreserveZoom = false;
                    // As in SessionSelectionChanged, one series per Y-selected channel is added
                    // for the loaded session, against the X-selected channel.
                    PluginLevelSessionInfo pluginLevelSessionInfo = parent.SessionInfos[sessionName];
                    if (pluginLevelSessionInfo != null)
                    {
                        Region sessionRegion = new Region(Guid.Empty, 0, new ResourceMapper(pluginLevelSessionInfo.SessionTitle), null, null, null, null, pluginLevelSessionInfo.Colour, false, null, sessionName, parent, null);
                        AxisChannel xAxisChannel = ChannelsAvailableList.FirstOrDefault((AxisChannel c) => c.SelectedForXAxis);
                        if (xAxisChannel != null)
                        {
                            foreach (AxisChannel yAxisChannel in ChannelsAvailableList.Where((AxisChannel c) => c.SelectedForYAxis))
                            {
                                AddDataSeries(sessionRegion, xAxisChannel, yAxisChannel, false);
                            }
                        }
                    }
                }
                // Markers and region flags are refreshed after both the add path and the remove
                // path, unless an earlier return skipped them.
                RefreshGateMarkers();
                DrawAudioMarkers();
                RefreshTimeEvents();
                PropertyChanged.Raise(this, "HasRegions");
                PropertyChanged.Raise(this, "HasAverageRegionInAnySession");
            }
            finally
            {
                // Only a semaphore actually taken by this call is released. A timed-out wait must
                // not release a lock held by another call.
                if (lockTaken)
                { 
                    sessionLoadedOrRemovedsynclocker.Release();
                }
            }
        }

        internal void RefreshChannels()
        {
            //We need to handle the on busy exception as we need to wait till the all charts refresh the channel list
            Polly.Policy.Handle<ChartRefreshChannelLockException>(exp => true)
                .WaitAndRetry(5, sleepDurationProvider: retrycount => new TimeSpan(0, 0, 0, 1)
                ).Execute(() =>
                {
                    // Polly retries RefreshChannelsThreadSafe up to 5 times, sleeping one second
                    // before each retry, so the calling thread can block for about 5 seconds in
                    // total. A sixth ChartRefreshChannelLockException is rethrown to the caller,
                    // and other exceptions are not retried.
                    this.RefreshChannelsThreadSafe();
                });
        }
    }
}
