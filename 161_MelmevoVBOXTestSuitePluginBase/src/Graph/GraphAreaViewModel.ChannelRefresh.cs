/*
 * Rebuilds the chart's channel lists from the parent's available channels, and keeps drawn regions
 * and their legend series in step with region selection. RefreshChannelsThreadSafe holds a
 * non-blocking write lock while it rebuilds channelsAvailable and xAxisChannels on the dispatcher.
 * It collects default X and Y selections in local lists and applies them only after the lock is
 * released. RefreshUnits pushes unit changes into the channels and disposes cached graph data so a
 * redraw recomputes it. DrawRegionInWholeSessionMode runs one at a time with drawing through
 * graphDrawConcurrecyController, maps region start and end times to X-axis values, and adds or
 * removes shaded regions, calling AddEmptySeriesForLegend so each region gets empty legend-only
 * series keyed by its region Id.
 */
using Melmevo.Charts;
using Melmevo.Chnl;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.FileRoutines;
using Melmevo.Licensing;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using Melmevo.MathsChannel;
using Melmevo.VBOXTestSuite.PluginBase.Graph.GraphControls;
using Melmevo.VBOXTestSuite.PluginBase.Graph.GraphControls.GraphControlColumns;
using Melmevo.VBOXTestSuite.PluginBase.Graph.HelperClass;
using System.Runtime.InteropServices;
using Melmevo.Core.Resources;
using Melmevo.VBOXTestSuite.PluginBase;
using static Melmevo.Core.Win.Helper;
using Region = Melmevo.VBOXTestSuite.PluginBase.Region;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
        #region Internal Methods

        /// <summary>
        /// This function calculates the list of available channels bases on the information in the session
        /// </summary>
        private void RefreshChannelsThreadSafe()
        {
            // Selection changes found during the rebuild are gathered in these four lists and
            // applied on the dispatcher only at the end, after the write lock is released;
            // unselect lists are applied before select lists, so an item in both ends up selected.
            List<AxisChannel> yaxisUnselectedChannels = new List<AxisChannel>();
            List<AxisChannel> yaxisSelectedChannels = new List<AxisChannel>();
            List<AxisChannel> xaxisUnselectedChannels = new List<AxisChannel>();
            List<AxisChannel> xaxisSelectedChannels = new List<AxisChannel>();

            // A timeout of 0 makes this a non-blocking attempt. If the lock is held while
            // chartAlreadyRefreshing is true, a rebuild is already running and this call is
            // dropped; if it is held without that flag, ChartRefreshChannelLockException is
            // thrown. Neither path enters the try, so the finally never exits a lock it did not
            // take.
            if (!RefreshChannelsReadWriteLock.TryEnterWriteLock(0))
            {
                // a task has locked it
                if (chartAlreadyRefreshing == true)
                {
                    // already locked by this function application is refreshing this chart
                    return;
                }
                else
                {
                    throw new ChartRefreshChannelLockException();
                }
            }
            try
            {
                // Set only after the lock is won; the finally clears it before releasing, so the
                // flag is true exactly while this method holds the write lock.
                chartAlreadyRefreshing = true;
                channelsAvailableList = null;
                // Invoke runs the rebuild synchronously on the UI thread while this thread still
                // holds the write lock, so ChannelsAvailable and XAxisChannels are replaced on the
                // UI thread and the code after this call sees the finished collections.
                ApplicationCurrentDispatcher.Invoke(new Action(() =>
                {
                    // Remove channels which are no longer available.
                    var channelsRemaining = channelsAvailable.ToList();
                    // Works on a copy of the current items. Each pass finds the first item whose
                    // channel is no longer in parent.AvailableChannels and removes it, looping
                    // until none is left; e.g. with items A, B, C and only B gone, one pass
                    // removes B and the next finds nothing.
                    AxisChannel channelToBeRemoved = (AxisChannel)channelsRemaining.FirstOrDefault(c => parent.AvailableChannels.Contains(((AxisChannel)c).Channel) == false);
                    while (channelToBeRemoved != null)
                    {
                        // A removed channel that was plotted on Y is queued for deselection, so
                        // its flag is cleared on the dispatcher at the end even though it is left
                        // out of the rebuilt collection.
                        if (channelToBeRemoved.SelectedForYAxis == true)
                        {
                            //Remove only if unselected first and add later to be used for selected list
                            yaxisUnselectedChannels.Add(channelToBeRemoved);
                        }
                        channelsRemaining.Remove(channelToBeRemoved);
                        channelToBeRemoved = (AxisChannel)channelsRemaining.FirstOrDefault(c => parent.AvailableChannels.Contains(((AxisChannel)c).Channel) == false);
                    }

                    // When a kept channel already carries the X selection, the default X-axis
                    // lookup below is skipped for every new channel, so an existing X choice
                    // survives a refresh.
                    bool defaultXFound = channelsRemaining.Any(c => ((AxisChannel)c).SelectedForXAxis == true);

                    // Underlying channel values already selected for Y; a new channel whose value
                    // is in this list is not matched against the default Y channels and is not
                    // queued for any Y selection change.
                    var validChannels = channelsRemaining.Where(c => ((AxisChannel)c).SelectedForYAxis == true)
                        .Select(d => ((AxisChannel)d).Channel.Channel).ToList();

                    // Add new channels to the Y-axis channel list.
                    foreach (ChannelInfo channel in parent.AvailableChannels)
                    {
                        // Matching uses ChannelInfo equality; an existing item is updated in place
                        // rather than replaced, which keeps its selection flags.
                        IChannelOrganiserItem existingChannel = channelsRemaining.FirstOrDefault(c => ((AxisChannel)c).Channel.Equals(channel));

                        if (existingChannel == null)
                        {
                            var newChannel = new AxisChannel(channel);

                            // XAxis is not found still then go for another check(There is a chance that the XAxis has been setup from older settings)
                            if (!defaultXFound)
                            {
                                // A standard channel matches the default X by its nonzero
                                // StandardChannel number; a non-standard channel (StandardChannel
                                // 0) matches by exact, case-sensitive name. Once one new channel
                                // matches, defaultXFound stays true and later new channels are no
                                // longer checked.
                                defaultXFound = (parent.GraphDefaultXAxis.StandardChannel != 0 && channel.StandardChannel == parent.GraphDefaultXAxis.StandardChannel)
                                                    || (channel.StandardChannel == 0 && channel.ChannelName == parent.GraphDefaultXAxis.Name);

                                if (defaultXFound)
                                {
                                    xaxisSelectedChannels.Add(newChannel);
                                }
                                else
                                {
                                    // Since at this point, we do not have any idea about whether default x axis will be found or not
                                    xaxisUnselectedChannels.Add(newChannel);
                                }
                            }

                            if (!validChannels.Contains(channel.Channel))
                            {
                                bool found = false;
                                // Default Y entries are tried in order and the scan stops at the
                                // first match. An entry with a Channel matches on equal nonzero
                                // StandardChannel, or, when both are 0, on names compared
                                // case-insensitively with null taken as empty. Each non-matching
                                // entry queues the channel as unselected again, which has no
                                // effect on the outcome because selected items are applied last.
                                foreach (var chnl in parent.GraphDefaultYAxis)
                                {
                                    if (chnl.Channel != null)
                                    {
                                        found = (channel.StandardChannel != 0 && chnl.Channel.StandardChannel == channel.StandardChannel)
                                                    || (channel.StandardChannel == 0 && chnl.Channel.StandardChannel == 0 && string.Compare(chnl.Channel.Name ?? string.Empty, channel.ChannelName ?? string.Empty, true) == 0);
                                        if (found)
                                        {
                                            yaxisSelectedChannels.Add(newChannel);
                                        }
                                        else
                                        {
                                            yaxisUnselectedChannels.Add(newChannel);
                                        }
                                    }
                                    // For OneOfTheChannels, check for those channels only if none of them is already selected for the Y axis
                                    else if (chnl.OneOfTheChannels != null && !channelsRemaining.Any(c => (((AxisChannel)c).SelectedForYAxis || yaxisSelectedChannels.Contains<IChannelOrganiserItem>(c))
                                                    && chnl.OneOfTheChannels.Any(d => d.StandardChannel == ((AxisChannel)c).Channel.StandardChannel && string.Compare(d.Name, ((AxisChannel)c).Channel.ChannelName, true) == 0)))
                                    {
                                        // Alternatives are tried in order and only the first match
                                        // selects the channel. The guard above searches
                                        // channelsRemaining, which already holds new channels
                                        // added earlier in this loop, so once one alternative of a
                                        // group is selected, before or during this refresh, later
                                        // alternatives of that group are not selected.
                                        foreach (var d in chnl.OneOfTheChannels)
                                        {
                                            found = (channel.StandardChannel != 0 && d.StandardChannel == channel.StandardChannel)
                                                        || (channel.StandardChannel == 0 && d.StandardChannel == 0 && string.Compare(d.Name ?? string.Empty, channel.ChannelName ?? string.Empty, true) == 0);

                                            if (found)
                                            {
                                                yaxisSelectedChannels.Add(newChannel);
                                            }
                                            else
                                            {
                                                yaxisUnselectedChannels.Add(newChannel);
                                            }
                                            if (found)
                                            {
                                                break;   // Only first time, we want to make selection
                                            }
                                        }
                                    }
                                    // A match from either kind of default entry ends the scan of
                                    // GraphDefaultYAxis for this channel.
                                    if (found)
                                    {
                                        break;
                                    }
                                }
                            }
                            // Each new item is tagged with this chart's id and joins
                            // channelsRemaining, so later iterations and the OneOfTheChannels
                            // guard can see it.
                            newChannel.ChartId = uniqueChartId;
                            channelsRemaining.Add(newChannel);
                        }
                        else
                        {
                            // An existing item keeps its ChannelInfo object and has fields copied
                            // onto it, so anything holding that object sees the updates.
                            ChannelInfo availableChannel = ((AxisChannel)existingChannel).Channel;
                            //Update the alreay available channels testChannel object with newly found gruop ids
                            if (channel.GroupId.HasValue)
                            {
                                if (availableChannel.GroupId.HasValue == false)
                                {
                                    // This is mainly for the scenario where the channel was available as a standard channel but now it's available 
                                    // as a chassis or vbb channel
                                    availableChannel.Channel = channel.Channel;
                                }
                            }
                            // Captions are synced so a renamed channel shows its new text;
                            // OriginalOrder is copied on every refresh whether or not it changed.
                            if (channel.CaptionWithoutUnits != availableChannel.CaptionWithoutUnits)
                            {
                                availableChannel.CaptionWithoutUnits = channel.CaptionWithoutUnits;
                            }
                            availableChannel.OriginalOrder = channel.OriginalOrder;
                        }
                    }


                    // Ordering comes from ChannelInfo.CompareTo. A new ObservableCollection
                    // replaces the old one instead of editing it, and ChannelsAvailable is raised
                    // once for the whole change.
                    channelsRemaining.Sort((a, b) => ((AxisChannel)a).Channel.CompareTo(((AxisChannel)b).Channel));
                    this.channelsAvailable = new ObservableCollection<IChannelOrganiserItem>(channelsRemaining);
                    PropertyChanged.Raise(this, "ChannelsAvailable", false);
                    // The X-axis list is rebuilt from scratch: the 'Elapsed time', standard Time
                    // and 'Distance' channels come first, in that order, when present, followed by
                    // every other available channel in sorted order.
                    this.xAxisChannels = new ObservableCollection<IChannelOrganiserItem>();

                    // Finding TimeTest Channel
                    var tc = channelsAvailable.FirstOrDefault(c => ((AxisChannel)c).Channel.ChannelName == "Elapsed time");
                    if (tc != null)
                    {
                        xAxisChannels.Add(tc);
                    }

                    // Finding TimeUtc Channel
                    var tUTCChnl = channelsAvailable.FirstOrDefault(c => ((AxisChannel)c).Channel.StandardChannel == VBoxChannel.Time);
                    if (tUTCChnl != null)
                    {
                        xAxisChannels.Add(tUTCChnl);
                    }

                    // Finding DistInterpolatedCorrected Channel
                    var dcdChnl = channelsAvailable.FirstOrDefault(c => ((AxisChannel)c).Channel.ChannelName == "Distance");
                    if (dcdChnl != null)
                    {
                        xAxisChannels.Add(dcdChnl);
                    }

                    // Add remaining channels to plotable chnanels list to drawing engine.
                    for (int i = 0; i < channelsAvailable.Count; i++)
                    {
                        IChannelOrganiserItem chnl = channelsAvailable[i];
                        // Skips any channel already in xAxisChannels with the same StandardChannel
                        // and ChannelName, so the leading channels are not listed twice; e.g. if
                        // 'Distance' sorts fifth it appears only once, near the front. Entries
                        // with a null or empty Channel never count as a match.
                        if (xAxisChannels.Any(c => ((AxisChannel)c).Channel != null && ((AxisChannel)c).Channel.IsEmpty == false && ((AxisChannel)c).Channel.StandardChannel == ((AxisChannel)chnl).Channel.StandardChannel &&
                            ((AxisChannel)c).Channel.ChannelName == ((AxisChannel)chnl).Channel.ChannelName) == false)
                        {
                            xAxisChannels.Add(chnl);
                        }
                    }
                    PropertyChanged.Raise(this, "XAxisChannels", false);
                }));
                // Asked once, after the dispatcher block has returned, for parent.HostId; every
                // channel whose IsVbbAscChannel returns true is marked as still loading until all
                // ASC files are loaded.
                bool ascChannelsLoaded = SessionsMaster.Instance.HasAllAscFilesLoaded(parent.HostId);
                ChannelsAvailableList.ForEach((c) =>
                {
                    if (c.Channel?.IsVbbAscChannel() == true)
                    {
                        c.IsAscChanneldataLoading = !ascChannelsLoaded;
                    }
                });
            }
            finally
            {
                // Runs even if the rebuild throws, so a failed refresh does not leave later calls
                // hitting a held lock and a stale flag.
                chartAlreadyRefreshing = false;
                RefreshChannelsReadWriteLock.ExitWriteLock();
            }
            // Tell UI to update.
            PropertyChanged.Raise(this, "HasChannels", false);
            // Selections are applied in a second synchronous dispatcher call, after the lock is
            // released and HasChannels is raised. Unselect lists run before select lists, so a
            // channel queued in both ends up selected; e.g. a new channel that missed one default
            // Y entry and matched the next is selected.
            ApplicationCurrentDispatcher.Invoke(new Action(() =>
            {
                xaxisUnselectedChannels.ForEach(delegate (AxisChannel c) { c.SelectedForXAxis = false; });
                xaxisSelectedChannels.ForEach(delegate (AxisChannel c) { c.SelectedForXAxis = true; });
                yaxisUnselectedChannels.ForEach(delegate (AxisChannel c) { c.SelectedForYAxis = false; });
                yaxisSelectedChannels.ForEach(delegate (AxisChannel c) { c.SelectedForYAxis = true; });
            }));
        }


        /// <summary>
        /// Refreshes the units per channel
        /// </summary>
        /// <param name="redraw"></param>
        internal void RefreshUnits(bool redraw)
        {
            // Every X-axis item and every available item has its channel's units refreshed; items
            // without a Channel are skipped, and a null collection is passed over.
            if (XAxisChannels != null)
            {
                foreach (AxisChannel item in XAxisChannels)
                {
                    if (item.Channel != null)
                    {
                        item.Channel.RefreshUnits();
                    }
                }
            }

            if (ChannelsAvailableList != null)
            {
                foreach (AxisChannel item in ChannelsAvailableList)
                {
                    if (item.Channel != null)
                    {
                        item.Channel.RefreshUnits();
                    }
                }
            }

            // Cached series are disposed and cleared so the next draw builds them in the new
            // units. Each item must implement IDisposable or the cast throws; the measurement-only
            // list is cleared without disposing. Nothing is dropped while EmptyGraph is true.
            if (!EmptyGraph && graphDataUsed != null)
            {
                graphDataUsed.ForEach(sr => ((IDisposable)sr).Dispose());
                graphDataUsed.Clear();
                silentgraphDataUsedForMeasurementOnly.Clear();

            }

            // Redraw is optional so a caller can refresh units without starting a draw.
            if (redraw)
            {
                DrawInSeperateThread(null);
            }
        }
        #endregion

        /// <summary>
        /// This function Returns the best fit curve for plotted data
        /// </summary>
        /// <param name="scatteredPoints">The List of scattered points</param>
        /// <returns>List of GraphDataPoints</returns>
        private List<GraphDataPoint> GetBestFitCurvePoints(List<GraphDataPoint> scatteredPoints)
        {
            // Returns the list it was given, the same instance with the same points.
            return scatteredPoints;
        }

        /// <summary>
        /// Draws the regions in whole session mode.
        /// </summary>
        /// <param name="regionSelectionChangedEventArgs"></param>
        private void DrawRegionInWholeSessionMode(RegionSelectedEventArgs regionSelectionChangedEventArgs)
        {
            // Without a channel selected for X there is no axis to place regions on, so the call
            // returns before taking the draw semaphore.
            AxisChannel xAxisChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
            if (xAxisChannel == null)
            {
                return;
            }

            // Waits on graphDrawConcurrecyController so region changes do not overlap a draw;
            // every return after this point goes through the finally, which clears Loading and
            // releases it.
            graphDrawConcurrecyController.Wait();
            Loading = true;
            try
            {
                string xaxiskey = xAxisChannel.Channel.UniqueChannelKeyIncludingGroupId;
                // No region is drawn for a non-Time X axis when any series on that axis key is
                // calculated and non-linear; AddEmptySeriesForLegend repeats the same test.
                if (xAxisChannel.Channel.StandardChannel != VBoxChannel.Time
                    && GraphData.Any(c => c.XAxisKey == xaxiskey && c.DataQuality == DataQuality.Calculated && !((GraphDataSeries)c).Linear))
                {
                    return;
                }

                // Created on first use and announced through GraphRegions so the view picks up the
                // new collection.
                if (graphRegions == null)
                {
                    graphRegions = new ObservableRangeCollection<Melmevo.Charts.Region>();
                    PropertyChanged.Raise(this, "GraphRegions", false);
                }

                // A null argument or an empty SessionName skips both branches; only the region
                // count below is updated.
                if (!string.IsNullOrEmpty(regionSelectionChangedEventArgs?.SessionName))
                {
                    if (!regionSelectionChangedEventArgs.Selected)
                    {
                        // Removal runs on the UI thread and walks GraphRegions backwards, so
                        // RemoveAt does not shift regions still to be visited.
                        ApplicationCurrentDispatcher.Invoke(
                                                    new Action(() =>
                                                    {
                                                        // If regionKey is Guid.Empty then remove all the regions of the session, otherwise only the matching region
                                                        for (int i = GraphRegions.Count - 1; i >= 0; i--)
                                                        {
                                                            // && binds tighter than ||: a region is removed when
                                                            // the key is Guid.Empty and it belongs to the
                                                            // session, or when its key equals the event's key in
                                                            // any session. A removed region's legend series
                                                            // share its key, set in AddEmptySeriesForLegend, so
                                                            // every series with that SeriesKey goes with it.
                                                            if (regionSelectionChangedEventArgs.RegionKey.Equals(Guid.Empty) && GraphRegions[i].SessionKey == regionSelectionChangedEventArgs.SessionName ||
                                                                GraphRegions[i].RegionKey == regionSelectionChangedEventArgs.RegionKey.ToString())
                                                            {
                                                                string removedRegionKey = GraphRegions[i].RegionKey;
                                                                GraphRegions.RemoveAt(i);
                                                                var removedRegionSeries = GraphData.FirstOrDefault(c => c.SeriesKey == removedRegionKey);
                                                                while (removedRegionSeries != null)
                                                                {
                                                                    GraphData.Remove(removedRegionSeries);
                                                                    removedRegionSeries = GraphData.FirstOrDefault(c => c.SeriesKey == removedRegionKey);
                                                                }
                                                            }
                                                            //Remove datapoints in the region's for the Graph.
                                                            var matchingSeries = GraphData.FirstOrDefault(c => c.SeriesKey == regionSelectionChangedEventArgs.RegionKey.ToString());
                                                            // This sweep for series keyed by the event's
                                                            // RegionKey sits inside the loop, so it runs once
                                                            // per region index examined; after the first pass it
                                                            // finds nothing more.
                                                            while (matchingSeries != null)
                                                            {
                                                                GraphData.Remove(matchingSeries);
                                                                matchingSeries = GraphData.FirstOrDefault(c => c.SeriesKey == regionSelectionChangedEventArgs.RegionKey.ToString());
                                                            }
                                                        }
                                                    }));
                    }

                    if (regionSelectionChangedEventArgs.Selected)
                    {
                        // Guid.Empty asks for every region of the session; only non-aggregate
                        // regions not already in graphRegions are added.
                        if (regionSelectionChangedEventArgs.RegionKey.Equals(Guid.Empty))
                        {
                            foreach (var region in parent.SessionInfos[regionSelectionChangedEventArgs.SessionName].Regions)
                            {
                                if (region.AggregateMode == null && !graphRegions.Any(c => c.RegionKey == region.Id.ToString()))
                                {
                                    // Region start and end UTC times, which must have values, are
                                    // turned into records and then into X-axis values;
                                    // plugin-defined channels are evaluated with the parent passed
                                    // in.
                                    ChannelsRecord firstRec = parent.GetRecordAt(
                                                                                regionSelectionChangedEventArgs.SessionName,
                                                                                region.StartUtcTime.Value);
                                    ChannelsRecord lastRec = parent.GetRecordAt(
                                                                                regionSelectionChangedEventArgs.SessionName,
                                                                                region.EndUtcTime.Value);
                                    double xchannelValueStart = xAxisChannel.Channel.GetChannelValue(
                                                                                                firstRec,
                                                                                                xAxisChannel.Channel.DefinedByPlugin ? this.parent : null,
                                                                                                false);
                                    double xchannelValueEnd = xAxisChannel.Channel.GetChannelValue(
                                                                                                lastRec,
                                                                                                xAxisChannel.Channel.DefinedByPlugin ? this.parent : null,
                                                                                                false);

                                    // Only a span that increases along X is drawn; e.g. start 10.0
                                    // and end 10.0, or start 12.0 and end 8.0, adds nothing. The
                                    // region is shaded with opacity 0.3.
                                    if (xchannelValueEnd > xchannelValueStart)
                                    {
                                        Melmevo.Charts.Region ourRegion = new Melmevo.Charts.Region(regionSelectionChangedEventArgs.SessionName, region.Id.ToString(), xchannelValueStart, xchannelValueEnd, region.ColourForRegion, 0.3);
                                        // The region and its legend series are added together in
                                        // one UI-thread call, so a region does not appear without
                                        // its legend entries.
                                        ApplicationCurrentDispatcher.Invoke(
                                                                                new Action(() =>
                                                                                {
                                                                                    graphRegions.Add(ourRegion);
                                                                                    AddEmptySeriesForLegend(region, regionSelectionChangedEventArgs.SessionName);
                                                                                }));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Add the region for the selected marker.
                            Region reg = parent.SessionInfos[regionSelectionChangedEventArgs.SessionName].Regions.First(c => c.Id.Equals(regionSelectionChangedEventArgs.RegionKey));                            
                            //We dont want to cover the aggregate scenario region here
                            if (reg.AggregateMode != null)
                                return;
                            // First throws if the session has no region with this key. The
                            // aggregate check above returns through the finally, which still
                            // releases the semaphore.
                            ChannelsRecord firstRec = parent.GetRecordAt(
                                                                        regionSelectionChangedEventArgs.SessionName,
                                                                        reg.StartUtcTime.Value);
                            ChannelsRecord lastRec = parent.GetRecordAt(
                                                                        regionSelectionChangedEventArgs.SessionName,
                                                                        reg.EndUtcTime.Value);
                            double xchannelValueStart = xAxisChannel.Channel.GetChannelValue(
                                                                                            firstRec,
                                                                                            xAxisChannel.Channel.DefinedByPlugin ? this.parent : null,
                                                                                            false);
                            double xchannelValueEnd = xAxisChannel.Channel.GetChannelValue(
                                                                                            lastRec,
                                                                                            xAxisChannel.Channel.DefinedByPlugin ? this.parent : null,
                                                                                            false);

                            // Same rule as above: nothing is drawn unless the end X exceeds the
                            // start X; the region keeps the event's key so deselection can find
                            // it.
                            if (xchannelValueEnd > xchannelValueStart)
                            {
                                Melmevo.Charts.Region ourRegion = new Melmevo.Charts.Region(regionSelectionChangedEventArgs.SessionName, regionSelectionChangedEventArgs.RegionKey.ToString(), xchannelValueStart, xchannelValueEnd, reg.ColourForRegion, 0.3);
                                ApplicationCurrentDispatcher.Invoke(
                                                                        new Action(() =>
                                                                        {
                                                                            graphRegions.Add(ourRegion);
                                                                            AddEmptySeriesForLegend(reg, regionSelectionChangedEventArgs.SessionName);
                                                                        }));
                            }
                        }
                    }
                }
                // Counted on every call, including when nothing changed; regions keyed
                // MarkerRegionKey are left out of the count.
                this.previousRegionInAllSessionsCount = GraphRegions.Count(c => c.RegionKey != MarkerRegionKey);
            }
            finally
            {
                Loading = false;
                graphDrawConcurrecyController.Release();
            }
        }

        /// <summary>
        /// This method is supposed to be called only from DrawRegionInWholeSessionMode 
        /// This adds empty series in GraphData for legend
        /// </summary>
        /// <param name="reg"></param>
        /// <param name="SessionName"></param>
        private void AddEmptySeriesForLegend(Region reg, string SessionName)
        {
            // Every channel currently selected for Y gets its own legend series, in the order from
            // AxisChannel's own comparison; Sort with no comparer throws if AxisChannel has none.
            List<AxisChannel> yaxisSelectedChannels = ChannelsAvailableList.Where(d => d.SelectedForYAxis).ToList();
            yaxisSelectedChannels.Sort();
            foreach (var ychannel in yaxisSelectedChannels)
            {
                AddEmptySeriesForLegend(reg, SessionName, ychannel);
            }
        }

        /// <summary>
        /// This method is supposed to be called only from DrawRegionInWholeSessionMode 
        /// This adds empty series in GraphData for legend
        /// </summary>
        /// <param name="reg"></param>
        /// <param name="SessionName"></param>
        /// <param name="yAxisChannel"></param>
        private void AddEmptySeriesForLegend(
                                                Region reg,
                                                string SessionName,
                                                AxisChannel yAxisChannel)
        {
            // Assumes a channel is selected for X, as the caller has already returned when there
            // is none. The same calculated, non-linear guard as in DrawRegionInWholeSessionMode is
            // repeated here.
            AxisChannel xAxisChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
            string xaxiskey = xAxisChannel.Channel.UniqueChannelKeyIncludingGroupId;
            if (xAxisChannel.Channel.StandardChannel != VBoxChannel.Time
                && GraphData.Any(c => c.XAxisKey == xaxiskey && c.DataQuality == DataQuality.Calculated && !((GraphDataSeries)c).Linear))
            {
                return;
            }

            // When smoothing is set with a nonzero level for this Y channel,
            // YAxisSmoothedSuffixKey is appended to the Y key; e.g. level 2 adds the suffix, level
            // 0 or no entry leaves the plain key. The lookup below compares this key with existing
            // series.
            bool yAxisShouldUseSmoothed = parent.SmoothingInformation.Any(c => c.Channel.Equals(yAxisChannel.Channel) && c.SmoothLevel != 0);
            string yAxisSmoothedKey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId + (yAxisShouldUseSmoothed ? YAxisSmoothedSuffixKey : string.Empty);

            // An empty series flagged UsedJustForlegend, keyed by the region Id so region
            // deselection removes it by SeriesKey. Axis modes are Time for the standard Time or
            // 'Elapsed time' channel and Numeric otherwise; GraphIndex falls back to 0 when the
            // channel has no last-used order.
            GraphDataSeries dataSeries = new GraphDataSeries(uniqueChartId, new List<GraphDataPoint>())
            {
                Sharp = chartSharpness,
                LineMode = LineMode.Markers,
                DataQuality = DataQuality.Smoothed,
                Linear = true,
                SeriesKey = reg.Id.ToString(),
                IsHiddenFromLegend = true,
                SeriesName = reg.Caption,
                SessionName = SessionName,
                RegionID = reg.Id,
                RegionCategory = reg.Category,
                XAxis = xAxisChannel,
                YAxis = yAxisChannel,
                YAxisSmoothed = yAxisShouldUseSmoothed,
                XAxisName = string.Empty,
                XAxisKey = xaxiskey,
                YAxisName = string.Empty,
                YAxisKey = yAxisSmoothedKey,
                XAxisMode = xAxisChannel.Channel.StandardChannel == VBoxChannel.Time || xAxisChannel.Channel.ChannelName == "Elapsed time" ? AxisMode.Time : AxisMode.Numeric,
                YAxisMode = yAxisChannel.Channel.StandardChannel == VBoxChannel.Time || yAxisChannel.Channel.ChannelName == "Elapsed time" ? AxisMode.Time : AxisMode.Numeric,
                GraphIndex = yAxisChannel.YAxisLastUsedOrder ?? 0,
                MergeOrder = yAxisChannel.MergeOrder,
                OriginalGraphIndex = yAxisChannel.YAxisOriginalOrder,
                Color = reg.ColourForRegion,
                EmptyDataPoints = true,
                UsedJustForlegend = true,
                LegendText = yAxisChannel.Channel.GetChannelValueAsString(null),
                AggregateMode = reg.AggregateMode,
            };

            // Finds the first series that is not legend-only for the same session and Y key. The
            // legend series is inserted at that index, so it lands just before it; e.g. found at
            // 4, the new series takes 4 and the existing one moves to 5. With none found it is
            // appended.
            var chrtPoints = GraphData.Cast<GraphDataSeries>().FirstOrDefault(c => !c.UsedJustForlegend && c.SessionName == dataSeries.SessionName && c.YAxisKey == dataSeries.YAxisKey);
            int indexIfQualityGraphAlreadyExists = -1;
            if (chrtPoints != null)
            {
                indexIfQualityGraphAlreadyExists = GraphData.IndexOf(chrtPoints);
            }
            //Since index in added in description, if graph is not found then it will work perfectly fine for add and insert both
            if (indexIfQualityGraphAlreadyExists == -1)
                GraphData.Add(dataSeries);
            else
                GraphData.Insert(indexIfQualityGraphAlreadyExists, dataSeries);
        }

        /// <summary>
        /// Removes the series for one region and Y channel, then queues an axis reset. BeginInvoke
        /// at ContextIdle returns at once and runs the block later, after higher-priority
        /// dispatcher work, so the range and zoom commands act after the removal.
        /// </summary>
        private void RemoveDataSeries(Region region, AxisChannel xAxisChannel, AxisChannel yAxisChannel)
        {
            RemoveDataSeries(region.Id, region.SessionName, xAxisChannel, yAxisChannel);

            ApplicationCurrentDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                // ApplyYAxisDefaultRangeCommand may be null and is then skipped, while
                // ZoomInCommand and ZoomOutCommand are called without a null check and must be
                // set.
                ApplyYAxisDefaultRangeCommand?.Execute(null);
                ZoomInCommand.Execute(null);
                ZoomOutCommand.Execute(null);
            }));
        }
    }
}
