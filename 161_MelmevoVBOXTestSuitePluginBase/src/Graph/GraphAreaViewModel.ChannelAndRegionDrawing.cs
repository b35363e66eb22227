/*
 * Updates chart series when a Y-axis channel is toggled or a region is selected or deselected, and
 * picks a reference session for the current X axis. A channel message goes through
 * DrawYAxisChannel, which adds or removes that channel's series for every selected session. A
 * region event goes through DrawRegionInNonWholeSessionMode, which moves the chart in and out of
 * whole-session mode and redraws average regions after the region changes. Both paths read and
 * write the shared flags chartLoaded, isActive, drawPending, wholeSessionMode and Loading, and the
 * graphDataUsed series list. Each path holds its own Wait/Release controller for the whole update.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Graph;

#region Using Directives

using QuaneniaSoftware.UI.Xaml.Charting.Markers;
using CommunityToolkit.Mvvm.Collections;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Polly;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Threading;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Region = Melmevo.VBOXTestSuite.PluginBase.Region;

#endregion

/// <summary>
/// Graph area view model.
/// </summary>
public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
{
    /// <summary>
    /// Receiver method for axis change events.
    /// </summary>
    /// <param name="message"></param>
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Local", Justification = "Reviewed")]
    [SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Reviewed")]
    [SuppressMessage("Roslynator", "RCS1163:Unused parameter", Justification = "Reviewed")]
    private void DrawYAxisChannel(AxisRedrawRequiredMessage message)
    {
        // The sender is the channel whose Y selection changed; its series is the one added or
        // removed across sessions.
        AxisChannel sender = message.Sender;
        ReDrawRequiredEventArgs eventArgs = message.EventArgs;
        // Non-WPF hosts and charts that have not loaded return without setting drawPending; only
        // an inactive view records that a draw was skipped.
        if (Helper.IsNotWpfApplication) return;
        if (!chartLoaded)
            return;
        // This check comes before the controller is taken, so an inactive view never blocks on it
        // or toggles Loading.
        if (!isActive)
        {
            drawPending = true;
            return;
        }
        // Nothing can return between Wait and the try, so the finally always resets Loading and
        // releases the controller, even if a series update throws.
        ChannelAddRemoveConcurrecyController.Wait();
        Loading = true;
        try
        {
            drawPending = false;

            // Only Y-axis changes update series; any other event args go straight to the
            // dispatcher pump below.
            if (eventArgs.YAxisChanged)
            {
                // The list is copied with ToList before searching, and the first channel flagged
                // for the X axis is used; with no X channel nothing is drawn.
                AxisChannel xAxisChannel = ChannelsAvailableList.ToList().FirstOrDefault(c => c.SelectedForXAxis);
                AxisChannel channelToModifyForGraphLine = sender;
                if (xAxisChannel != null && parent.HasSessions && channelToModifyForGraphLine != null)
                {
                    //If the graph is in not whole session mode and no region (aggregate or otherwise) is selected, then just add/remove selection of channels as per the eventArgs.IsSelected
                    var sessionInfos = parent.SessionInfos.Values.ToList();
                    // True only in online mode when no session has any region. For example, two
                    // online sessions with zero regions each force the whole-session branch even
                    // when wholeSessionMode is false.
                    bool onlySessionPresentNoOtherRegions = parent != null && parent.IsInOnlineMode && sessionInfos.All(c => c.Regions.Count == 0);

                    foreach (var sessionInfo in sessionInfos)
                    {
                        string sessionKey = sessionInfo.SessionKey;
                        // Unselected sessions get no series changes at all.
                        if (sessionInfo.IsSelected)
                        {
                            if (wholeSessionMode || onlySessionPresentNoOtherRegions)
                            {
                                bool sessionLocked = false;
                                // While an online session is still loading, the code tries for up
                                // to 5000 ms to take the sample lock. sessionLocked records
                                // whether it got the lock, so Monitor.Exit runs only when the lock
                                // was actually entered.
                                if (parent != null && parent.IsInOnlineMode && parent.IsSessionLoading)
                                {
                                    sessionLocked = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
                                }
                                try
                                {
                                    // A Region with Guid.Empty, the session title and the session
                                    // colour represents the whole session. It is rebuilt on every
                                    // call, and the same shape is used for both add and remove.
                                    Region wholeRegion = new(Guid.Empty, 0, new ResourceMapper(parent.SessionInfos[sessionKey].SessionTitle), null, null, null, null, parent.SessionInfos[sessionKey].Colour, false, null, sessionKey, parent, null);

                                    // The whole-session series and every region series of the
                                    // session are changed together, so in this mode they stay in
                                    // step.
                                    if (eventArgs.IsSelected)
                                    {
                                        AddDataSeries(wholeRegion, xAxisChannel, channelToModifyForGraphLine, false);
                                        foreach (Region region in sessionInfo.Regions)
                                        {
                                            AddDataSeries(region, xAxisChannel, channelToModifyForGraphLine, false);
                                        }
                                    }
                                    else
                                    {
                                        RemoveDataSeries(wholeRegion, xAxisChannel, channelToModifyForGraphLine);
                                        foreach (Region region in sessionInfo.Regions)
                                        {
                                            RemoveDataSeries(region, xAxisChannel, channelToModifyForGraphLine);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (sessionLocked)
                                        Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                                }
                            }
                            else //There are aggregates. So this event only has to redraw the regions of the session.
                            {
                                {
                                    // When regions or aggregates exist outside whole-session mode,
                                    // only the session's own regions gain or lose the channel; no
                                    // whole-session series is touched.
                                    foreach (Region region in sessionInfo.Regions)
                                    {
                                        if (eventArgs.IsSelected)
                                        {
                                            AddDataSeries(region, xAxisChannel, channelToModifyForGraphLine, false);
                                        }
                                        else
                                        {
                                            RemoveDataSeries(region, xAxisChannel, channelToModifyForGraphLine);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }

            CommandHelper.DoEvents(DispatcherPriority.Background);
        }
        finally
        {
            Loading = false;
            ChannelAddRemoveConcurrecyController.Release();
        }
    }

    /// <summary>
    /// Handles one region selection change outside whole-session mode. Deselecting the last plotted
    /// region returns the chart to whole-session mode. Selecting the first counted region clears
    /// the chart and leaves whole-session mode. Other selections add the region's series for each Y
    /// channel. Average regions of the same category that had to be removed are collected in
    /// avgOlds and re-added after the controller is released.
    /// </summary>
    private async Task DrawRegionInNonWholeSessionMode(RegionSelectedEventArgs regionSelectionChangedEventArgs)
    {
        // This controller is separate from the one used for channel changes, so region events are
        // serialized among themselves only.
        RegionAddRemoveNonWholeSessionConcurrecyController.Wait();
        Loading = true;

        List<Region> avgOlds = new List<Region>();
        // The session name must be a key of SessionInfos. Otherwise the default pair has a null
        // Value, and the IsSelected check below fails.
        var concernedSession = parent.SessionInfos.FirstOrDefault(c => c.Key == regionSelectionChangedEventArgs.SessionName);
        try
        {
            if (concernedSession.Value.IsSelected)
            {
                string sessionKey = concernedSession.Value.SessionKey;
                AxisChannel xAxisChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
                // Returning here still runs the outer finally, which resets Loading and releases
                // the controller.
                if (xAxisChannel == null)
                    return;
                Region classRegion = concernedSession.Value.Regions.FirstOrDefault(c => c.Id == regionSelectionChangedEventArgs.RegionKey);
              
                if (!Helper.IsNotWpfApplication)
                {
                    if (!chartLoaded)
                        return;
                    // This return sits outside the inner try, so drawPending stays true; the inner
                    // finally clears it only for draws that actually ran.
                    if (!isActive)
                    {
                        drawPending = true;
                        return;
                    }
                    try
                    {

                        string sessionFilter = null;
                        string categoryFilter = null;

                        // A multiple-runs parent can limit counting to its grid-selected session,
                        // or to that session and its selected category. For example, with filter
                        // session A and category X, where A has two X regions and session B has
                        // one X region, the count below is 2.
                        if (parent is MultipleRunsTestViewModel)
                        {
                            if (((MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSessionAndCategory || ((MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSession)
                            {
                                sessionFilter = ((MultipleRunsTestViewModel)parent).SelectedGridSession?.SessionKey;
                                if (((MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSessionAndCategory)
                                {
                                    categoryFilter = ((MultipleRunsTestViewModel)parent).SelectedGridSession?.SelectedCategory;
                                }
                            }
                        }

                        //The count of regions in relevant session across selected session that need to considered for being used on a graph.
                        int regionCountAfterFilter = parent.SessionInfos != null ? parent.SessionInfos.Values.Where(c => (sessionFilter == null || c.SessionKey == sessionFilter)).Sum(c => c.Regions.Count(d => categoryFilter == null || d.Category == categoryFilter)) : 0;

                        // Deselection path: a removed region that is not itself an average also
                        // takes plotted averages of its category off the chart, so they can be
                        // redrawn afterwards.
                        if (!regionSelectionChangedEventArgs.Selected)
                        {
                            //If the removed region is not itself an average, then remove the avg regions of the same category from the chart too.
                            if (!concernedSession.Value.Regions.Any(c => c.AggregateMode != null && c.AggregateMode == RegionAggregate.Average && c.Id.Equals(regionSelectionChangedEventArgs.RegionKey)))
                            {
                                //To remove the avg region.
                                Region avgOld = concernedSession.Value.Regions.FirstOrDefault(c => c.AggregateMode != null && c.AggregateMode == RegionAggregate.Average && c.Category == regionSelectionChangedEventArgs.RegionCategory && graphDataUsed.Any(d => d.SeriesKey == c.Id.ToString()));
                                // Each pass finds an Average region of the category that still has
                                // a series in graphDataUsed, removes that series and records the
                                // region. The loop ends once no such average is still plotted.
                                while (avgOld != null)
                                {
                                    var datasseries = graphDataUsed.FirstOrDefault(c => c.SeriesKey == avgOld.Id.ToString());
                                    if (datasseries != null)
                                    {
                                        RemoveDataSeries(datasseries, true);
                                        avgOlds.Add(avgOld);
                                    }
                                    avgOld = concernedSession.Value.Regions.FirstOrDefault(c => c.AggregateMode == RegionAggregate.Average && c.Category == regionSelectionChangedEventArgs.RegionCategory && graphDataUsed.Any(d => d.SeriesKey == c.Id.ToString()));
                                }
                            }
                            // Negating YAxisLastUsedOrder sorts the channels in descending order,
                            // so the most recently used Y channel's series is removed first.
                            foreach (var axisChannel in ChannelsAvailableList.Where(d => d.SelectedForYAxis).OrderBy(d => -d.YAxisLastUsedOrder))
                            {
                                RemoveDataSeries(regionSelectionChangedEventArgs.RegionKey, regionSelectionChangedEventArgs.SessionName, xAxisChannel, axisChannel);
                            }
                            // When only legend-only series remain, markers are cleared and the
                            // chart goes back to whole-session mode with a full redraw.
                            if (graphDataUsed.Count(c => c.UsedJustForlegend == false) == 0)
                            {
                                ClearMarkers();
                                wholeSessionMode = true;
                                PropertyChanged.Raise(this, "WholeSessionMode", false);
                                DrawInSeperateThread(null);
                            }
                            previousWholeSessionMode = wholeSessionMode;
                            // The region count is computed again with the same filters as
                            // regionCountAfterFilter, so the stored count matches the state after
                            // this removal.
                            previousRegionInAllSessionsCount = parent.SessionInfos != null ? parent.SessionInfos.Values.Where(c => (sessionFilter == null || c.SessionKey == sessionFilter)).Sum(c => c.Regions.Count(d => categoryFilter == null || d.Category == categoryFilter)) : 0;
                            return;
                        }
                        else
                        {
                            // A null region means the selected id is not yet in the session's
                            // region list, so nothing is drawn.
                            if (classRegion == null)
                            {
                                //This will happen when is see some aggregate session being added to the list. The region is not yet in the classes list.
                                return;
                            }
                            previousRegionInAllSessionsCount = regionCountAfterFilter;
                            // Case of the first region: when exactly one region counts after
                            // filtering and it is selected, every series is disposed and cleared
                            // and markers are removed. The chart then leaves whole-session mode
                            // and a full redraw draws that region, instead of adding it next to
                            // whole-session lines.
                            if (regionCountAfterFilter == 1 && classRegion.IsSelected)
                            {
                                // Invoke runs synchronously on the dispatcher, so the series lists
                                // and the mode are already updated before previousWholeSessionMode
                                // is stored.
                                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                {
                                    graphDataUsed.ForEach(sr => sr.Dispose());
                                    graphDataUsed.Clear();
                                    silentgraphDataUsedForMeasurementOnly.Clear();
                                    ClearMarkers();
                                    wholeSessionMode = false;
                                    PropertyChanged.Raise(this, "WholeSessionMode", false);
                                });
                                previousWholeSessionMode = wholeSessionMode;
                                DrawInSeperateThread(null);
                                return;
                            }
                            // Only a non-aggregate region removes plotted averages of its
                            // category. An average region itself skips this, so avgOlds stays
                            // empty for it.
                            if (classRegion.AggregateMode == null)
                            {
                                Region avgOld = concernedSession.Value.Regions.FirstOrDefault(c => c.AggregateMode != null && c.AggregateMode == RegionAggregate.Average && c.Category == regionSelectionChangedEventArgs.RegionCategory && graphDataUsed.Any(d => d.SeriesKey == c.Id.ToString()));
                                while (avgOld != null)
                                {
                                    var datasseries = graphDataUsed.FirstOrDefault(c => c.SeriesKey == avgOld.Id.ToString());
                                    if (datasseries != null)
                                    {
                                        RemoveDataSeries(datasseries, true);
                                        avgOlds.Add(avgOld);
                                    }
                                    avgOld = concernedSession.Value.Regions.FirstOrDefault(c => c.AggregateMode == RegionAggregate.Average && c.Category == regionSelectionChangedEventArgs.RegionCategory && graphDataUsed.Any(d => d.SeriesKey == c.Id.ToString()));
                                }
                            }
                            if (parent.HasSessions)
                            {
                                string channelKey = xAxisChannel.Channel.UniqueChannelKeyIncludingGroupId;
                                bool sessionLocked = false;
                                // This uses the same bounded sample-lock attempt as the channel
                                // path; series are added whether or not the lock was obtained.
                                if (parent != null && parent.IsInOnlineMode && parent.IsSessionLoading)
                                {
                                    sessionLocked = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
                                }
                                try
                                {

                                    // The Y-selected channels are copied and sorted by
                                    // AxisChannel's own ordering, so series are added in that
                                    // order rather than in list order.
                                    List<AxisChannel> col = ChannelsAvailableList.Where(d => d.SelectedForYAxis).ToList();
                                    col.Sort();
                                    foreach (AxisChannel ychanel in col)
                                    {
                                        AddDataSeries(classRegion, xAxisChannel, ychanel, false);
                                    }
                                }
                                finally
                                {
                                    if (sessionLocked)
                                        Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                                }
                            }
                            return;
                        }

                    }
                    finally
                    {
                        // Runs on every path that reached the inner try, including the early
                        // returns, so a completed attempt clears the pending flag.
                        drawPending = false;
                    }
                }
            }

        }
        finally
        {
            Loading = false;
            // The controller is released before averages are re-added, because each recursive call
            // below waits on the same controller again.
            RegionAddRemoveNonWholeSessionConcurrecyController.Release();
            foreach (var avgOld in avgOlds)
            {
                // Each removed average is sent back in as a selection of itself. Its AggregateMode
                // is not null, so the recursive call adds its series without collecting more
                // averages, and the recursion stops after one level.
                await DrawRegionInNonWholeSessionMode(new RegionSelectedEventArgs(concernedSession.Value.SessionKey, avgOld.Id, avgOld.Category, true));
            }
        }
    }

    /// <summary>
    /// Draws all data.
    /// </summary>
    internal void DrawFull()
    {
        // Test selection handling runs first, then PreserveZoom is cleared before the redraw is
        // started, so the redraw sees it as false.
        DoOnTestSelectOrUnselect();
        PreserveZoom = false;
        DrawInSeperateThread(null);
    }

    /// <summary>
    /// Returns the key of the selected session that is longest on the current X axis, or null if no
    /// session is selected. Elapsed time compares total seconds and distance compares total metres.
    /// Any other axis compares end times among sessions that span CursorValue. Ties go to the first
    /// match in SessionInfos order.
    /// </summary>
    private string GetLargestSession()
    {
        //Prerequisites: 1. cursor event time has been already set

        var selectedSessions = this.SessionInfos.Where(c => c.IsSelected).ToList();

        if (selectedSessions.Count == 0)
        {
            return null;
        }

        // The axis is chosen by exact display name; any other name, or a null selectedXAxis, falls
        // through to the cursor-based rule.
        if (this.selectedXAxis?.Name == "Elapsed time")
        {
            var maxSessionTime = selectedSessions.Max(c => c.Session.TotalElapsedTimeInSeconds);
            var longestSession = selectedSessions.FirstOrDefault(c => c.Session.TotalElapsedTimeInSeconds == maxSessionTime);

            return longestSession?.SessionKey;
        }

        if (this.selectedXAxis?.Name == "Distance")
        {
            var maxSessionDistance = selectedSessions.Max(c => c.Session.TotalDistanceTravelledInMetres);
            var longestSession = selectedSessions.FirstOrDefault(c => c.Session.TotalDistanceTravelledInMetres == maxSessionDistance);

            return longestSession?.SessionKey;
        }

        // A session spans the cursor when StartTime <= CursorValue < EndTime. If no session spans
        // it, all selected sessions are considered. For example, with A at 10:00–10:30, B at
        // 10:20–11:00 and the cursor at 10:10, only A spans the cursor, so A is returned even
        // though B ends later.
        List<PluginLevelSessionInfo> selectedSessionsAtCursorPosition = selectedSessions.Where(c => c.Session.StartTime <= CursorValue && c.Session.EndTime > CursorValue).ToList();
        if (selectedSessionsAtCursorPosition.Count == 0)
        {
            selectedSessionsAtCursorPosition = selectedSessions;
        }

        var maxEldTime = selectedSessionsAtCursorPosition.Max(c => c.Session.EndTime);
        var longestSessionAtTime = selectedSessionsAtCursorPosition.FirstOrDefault(c => c.Session.EndTime == maxEldTime);
        return longestSessionAtTime?.SessionKey;
    }

    /// <summary>
    /// Redraws the specified Y axis channels. This is used when the data for a channel is replaced (e.g. when a channel is smoothed).
    /// </summary>
    /// <param name="channels">The channels to redraw.</param>
    internal void RedrawYAxisChannels(IEnumerable<ChannelInfo> channels)
    {
        // Channels are matched by group-qualified key, and only among channels currently selected
        // for the Y axis; channels that are not plotted are skipped.
        foreach (ChannelInfo chnl in channels)
        {
            AxisChannel ychnl = this.ChannelsAvailableList.FirstOrDefault(c => c.SelectedForYAxis && c.Channel.UniqueChannelKeyIncludingGroupId == chnl.UniqueChannelKeyIncludingGroupId);
            if (ychnl != null)
            {
                // The two messages differ only in their first constructor argument and are sent in
                // this fixed order for each matched channel.
                this.chnl_RedrawRequired(null, new AxisRedrawRequiredMessage { Sender = ychnl, EventArgs = new ReDrawRequiredEventArgs(false, false, true) });
                this.chnl_RedrawRequired(null, new AxisRedrawRequiredMessage { Sender = ychnl, EventArgs = new ReDrawRequiredEventArgs(true, false, true) });
            }
        }
    }

    /// <summary>
    /// Forwards to the full overload with fresh local scratch values. Only prevXVal is shared with
    /// the caller by ref, so it carries the previous X value from one sample to the next; the other
    /// outputs are discarded after each call.
    /// </summary>
    private void AddDataPoint(string sessionKey, List<GraphDataPoint> datapoints, ChannelsRecord sample, double utcTimeOfSample, AxisChannel xAxisChannel, AxisChannel yAxisChannel, bool currentDrawingRegionIsSession, double? regionStartTimeIncludingDay, double? regionStartDistanceInMetre, double MinimumTimeIntervalOfSession, bool yAxisSmoothed, ref double prevXVal)
    {
        bool valueChanged = false, forceAddAsRawPoint = false, forceAddAsSmoothedPoint = false, isLastAddedPointSmoothed = false;
        double x1 = 0, y1 = 0, x2 = 0, y2 = 0;
        double newXVal = 0;
        AddDataPoint(sessionKey, datapoints, sample, utcTimeOfSample, xAxisChannel, yAxisChannel, currentDrawingRegionIsSession, regionStartTimeIncludingDay, regionStartDistanceInMetre, MinimumTimeIntervalOfSession, yAxisSmoothed, ref prevXVal, ref newXVal, ref forceAddAsRawPoint, ref forceAddAsSmoothedPoint, ref isLastAddedPointSmoothed, ref valueChanged, ref x1, ref y1, ref x2, ref y2);
    }
}
