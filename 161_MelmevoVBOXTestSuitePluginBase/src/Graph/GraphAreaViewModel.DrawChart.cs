/*
 * Builds the chart's data series from the loaded sessions and publishes them. For each selected
 * Y-axis channel it walks every selected session, and within it each region or a title-only
 * placeholder for the whole session. For each one it reads records against the X-axis channel into
 * a GraphDataSeries, setting its colour, graph index, data quality and line mode, and attaches
 * threshold and event-marker lines. A draw gate is held for the whole call, the shared sample lock
 * is tried while an online session is loading, and each session's close lock is held as a read
 * lock while that session is read. State kept between draws (previous region count and mode,
 * previous series for colours, per-series X extents) shapes the next draw, and an inactive view
 * only sets drawPending so the draw can be repeated later.
 */
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.FileRoutines;
using Melmevo.MathsChannel;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Defines the <see cref="GraphAreaViewModel" />
    /// </summary>
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
        /// <summary>
        /// The DrawChart
        /// </summary>
        /// <param name="callback">The callback<see cref="Action"/></param>
        public async Task DrawChart(Action callback = null, bool isCalledFromTimer = false)
        {
            // Entered synchronously and released only in the finally block at the end, so every
            // exit path lets the next draw in, including the early returns and exceptions below.
            graphDrawConcurrecyController.Wait();
            try
            {
                // Outside a WPF application, or before the chart has loaded, nothing is drawn and
                // drawPending is left as it was.
                if (Helper.IsNotWpfApplication || !chartLoaded)
                {
                    return;
                }
                if (!isActive)
                {
                    // An inactive view records that a draw is owed instead of drawing, so the
                    // caller can redraw once it becomes active; an active draw clears the flag.
                    drawPending = true;
                    return;
                }
                else
                {
                    drawPending = false;
                }

                // The first series' currently displayed X range stands for the chart's zoom; it
                // stays null for an empty graph or when there is no series, and later decides
                // whether displayed ranges are reset.
                Melmevo.DataTypes.Range<double>? chartXRange = null;
                if (!emptyGraph)
                {
                    if (graphData != null && graphData.Count > 0)
                    {
                        chartXRange = graphData[0].ActualDisplayedRangeX;
                    }
                }

                // Set inverted so that the first real series extent replaces both values; if no
                // series contributes, grandMaxX stays below grandMinX and the displayed-range
                // reset further down is skipped.
                grandMaxX = double.MinValue;
                grandMinX = double.MaxValue;

                // Smallest and largest X seen for each series key across all Y channels; they are
                // stored as dataseriesMinValue and dataseriesMaxValue when the draw finishes.
                Dictionary<string, double> maxXBySeries = new Dictionary<string, double>();
                Dictionary<string, double> minXBySeries = new Dictionary<string, double>();
                // Created lazily on the first event mark, so it stays null when there are no
                // events and the marker pass after the loops is skipped.
                Dictionary<string, List<XAxisEventPosition>> eventPositionsBySeries = null;
                // The first channel flagged for the X axis is used; with none, the graph is drawn
                // empty further down.
                AxisChannel xAxisChannel = ChannelsAvailableList.FirstOrDefault(ax => ax.SelectedForXAxis);
                // Shaded chart regions collected during this draw; they replace graphRegions only
                // when the draw completes.
                ObservableRangeCollection<Melmevo.Charts.Region> newGraphRegions = new ObservableRangeCollection<Melmevo.Charts.Region>();
                string sessionFilter = null;
                string categoryFilter = null;
                // Filters apply only under a MultipleRunsTestViewModel parent with one of its
                // "only selected" options on; if no grid session is selected, the filter stays
                // null and every session is drawn.
                if (parent is MultipleRunsTestViewModel && (((MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSessionAndCategory || ((MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSession))
                {
                    sessionFilter = ((MultipleRunsTestViewModel)parent).SelectedGridSession?.SessionKey;
                    if (((MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSessionAndCategory)
                    {
                        // The category filter is added only in the session-and-category mode; in
                        // session-only mode every category of the selected session is drawn.
                        categoryFilter = ((MultipleRunsTestViewModel)parent).SelectedGridSession?.SelectedCategory;
                    }
                }
                // Counts the regions that will be drawn: each selected, not manually unchecked
                // session that matches the region filter adds 1 if SelectRegion is set, otherwise
                // its region count. For example, a SelectRegion session plus a session with 3
                // regions gives 4. With no session infos the count is 0.
                int regionInAllSessionsCount = parent.SessionInfos?.Values.Where(sessionInfo => sessionInfo.IsSelected && !sessionInfo.ManuallyUnchecked && sessionInfo.IsMatchFilterRegionCriteria).Sum(sessionInfo => sessionInfo.SelectRegion ? 1 : sessionInfo.Regions.Count) ?? 0;
                // When regions first appear (count moving from 0 to non-zero) and the graph was
                // not drawn in whole-session mode without runs, the view leaves whole-session mode
                // automatically, but only if the user has not chosen the mode.
                if (this.previousRegionInAllSessionsCount == 0 && regionInAllSessionsCount != 0 && !graphDrawnInWholeSessionModeWithoutRuns)
                {
                    if (this.wholeSessionModeSetByUser == false)
                    {
                        // Stored here as well as after the branch, so a later draw with the same
                        // count does not repeat the switch.
                        this.previousRegionInAllSessionsCount = regionInAllSessionsCount;
                        // Markers and highlights from the whole-session view are cleared because
                        // their positions belong to the previous X layout.
                        ClearMarkers();
                        wholeSessionMode = false;
                        PropertyChanged.Raise(this, "WholeSessionMode");
                        if (parent is MultipleRunsTestViewModel)
                        {
                            ((MultipleRunsTestViewModel)parent).ClearHighlights(false);
                        }
                    }
                }
                else if (this.previousRegionInAllSessionsCount != 0 && regionInAllSessionsCount == 0)
                {
                    //Run was probably removed and there is no sessions selected
                    //we want to be able to show the regions that have Select Region as true so set wholeSessionMode to true even if Always Show Whole Session Selected is unchecked
                    ClearMarkers();
                    // The switch is raised as a property change so bound controls see the new mode
                    // before the series are rebuilt.
                    wholeSessionMode = true;
                    PropertyChanged.Raise(this, "WholeSessionMode");
                }

                // Any change of mode since the last draw discards the preserved zoom, since the X
                // range of whole-session and region series differs.
                if (this.wholeSessionMode != previousWholeSessionMode)
                {
                    PreserveZoom = false;
                }
                previousWholeSessionMode = wholeSessionMode;
                // Remembered for the next draw's comparison, whichever branch ran above.
                this.previousRegionInAllSessionsCount = regionInAllSessionsCount;

                //chart should be drawn only if x axis is assigned to any channel..
                if (xAxisChannel != null && parent.HasSessions)
                {
                    // The X key is stored on each series so series built against another X channel
                    // can be told apart.
                    string xaxiskey = xAxisChannel.Channel.UniqueChannelKeyIncludingGroupId;
                    // Collects every series of this draw; it becomes graphDataUsed and normally
                    // graphData at the end.
                    ObservableRangeCollection<IDataSeries> currentDataSer = new ObservableRangeCollection<IDataSeries>();
                    // Next free graph index; recomputed after each Y channel from the highest
                    // GraphIndex used so far.
                    int index = 0;
                    IsLegendVisible = true;
                    CursorVisible = true;
                    bool lockTaken = false;
                    // The shared sample lock is only tried while an online session is still
                    // loading; if it is not obtained within 5000 ms the draw continues without it,
                    // and lockTaken keeps the finally block from releasing a lock it does not
                    // hold.
                    if (parent != null && parent.IsInOnlineMode && parent.IsSessionLoading)
                    {
                        lockTaken = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
                    }
                    try
                    {
                        // Only Y-selected channels are drawn, in the order given by AxisChannel's
                        // own comparison, so indexes and colours are assigned in a stable order.
                        List<AxisChannel> availableChannelsList = ChannelsAvailableList.Where(ch => ch.SelectedForYAxis).ToList();
                        availableChannelsList.Sort();
                        // Per-draw cache of records keyed by Y key, smoothing suffix, session and
                        // region, so channels in the same group reuse one record fetch.
                        Dictionary<string, List<ChannelsRecord>> xAxisAvailableData = new Dictionary<string, List<ChannelsRecord>>();
                        //This loop is to check each and every Y channel.    
                        foreach (AxisChannel yAxisChannel in availableChannelsList)
                        {

                            // A channel counts as smoothed if any smoothing entry targets it; the
                            // suffix keeps smoothed and raw keys of the same channel apart.
                            bool isSmoothed = parent.SmoothingInformation.Any(info => info.YAxisChannel == yAxisChannel.Channel);
                            string yaxiskey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId + (isSmoothed ? YAxisSmoothedSuffixKey : string.Empty);
                            //This loop is to get samples in a regions based on the X channel. 
                            foreach (PluginLevelSessionInfo sessionInfo in parent.SessionInfoList)
                            {
                                string sessionKey = sessionInfo.SessionKey;
                                // Unselected sessions are skipped entirely for this Y channel.
                                if (!sessionInfo.IsSelected)
                                {
                                    continue;
                                }
                                // In whole-session mode a session without a loaded Session object
                                // is skipped.
                                if (wholeSessionMode && (sessionInfo.Session == null || sessionInfo.Session.IsLoaded == false))
                                {
                                    //prebuilt session case.
                                    continue;
                                }
                                var session = sessionInfo.Session;
                                // A missing session object or a session that does not provide this
                                // Y channel yields no series for this channel.
                                if (session?.GetSessionChannelInfo(yAxisChannel.Channel.Channel, parent) == null) //channel not supported in this session.
                                {
                                    continue;
                                }
                                // With a session filter set, only the selected grid session is
                                // drawn; without one every session passes.
                                if (sessionFilter == null || sessionKey == sessionFilter)
                                {
                                    // A zero timeout means the draw never waits: if the read lock
                                    // is not free at once, this session is left out of this draw.
                                    // The check sits before the try block so ExitReadLock is only
                                    // called for a lock that was taken.
                                    var locked = session.SessionCloseLock.TryEnterReadLock(0);
                                    if (!locked)
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        // This continue is inside the try block, so the finally
                                        // block still releases the read lock.
                                        if (SessionsMaster.Instance.GetSession(parent?.HostId, sessionKey) == null) continue; // Session removed previously, and now this new thread drawing the channels
                                        // Position in sessionInfo.Regions; the loop below advances
                                        // it after each region.
                                        int index2 = 0;
                                        bool regionToUseOnlyHasTitle = false;
                                        Region regionToUse;
                                        // With no regions in any session, each session is drawn as
                                        // a single placeholder region with an empty id, the
                                        // session title and colour, and srKey becomes the session
                                        // key.
                                        if (regionInAllSessionsCount == 0)
                                        {
                                            // Add dummy region for graph draw.
                                            regionToUse = new Region(Guid.Empty, 0, new ResourceMapper(sessionInfo.SessionTitle), null, null, null, null, sessionInfo.Colour, false, null, sessionKey, this.parent, null);
                                            regionToUseOnlyHasTitle = true;
                                        }
                                        else if (sessionInfo.Regions.Count > 0)
                                        {
                                            // Otherwise drawing starts with the session's first
                                            // region; later regions are taken at the end of the
                                            // loop body.
                                            regionToUse = sessionInfo.Regions[index2];
                                        }
                                        else if (WholeSessionMode)
                                        {
                                            // Add dummy region for graph draw.
                                            regionToUse = new Region(Guid.Empty, 0, new ResourceMapper(sessionInfo.SessionTitle), null, null, null, null, sessionInfo.Colour, false, null, sessionKey, this.parent, null);
                                            regionToUseOnlyHasTitle = true;
                                        }
                                        else
                                        {
                                            // Without regions and outside whole-session mode, this
                                            // session adds nothing for this channel.
                                            regionToUse = null;
                                        }
                                        // Visits each region of the session in order; in
                                        // whole-session mode one placeholder is appended after the
                                        // last region. For example, a session with 2 regions in
                                        // whole-session mode makes 3 passes: region 0, region 1,
                                        // then the placeholder.
                                        while (regionToUse != null)
                                        {
                                            // Unselected regions are skipped, and aggregate
                                            // regions are skipped in whole-session mode; the index
                                            // still advances below.
                                            if (regionToUse.IsSelected && (regionToUse.AggregateMode == null || !wholeSessionMode))
                                            {
                                                //For the Empty region that is created in whole session mode the Category is not set, session.RegionItemList would be 0 in this case.
                                                if (categoryFilter == null || regionToUseOnlyHasTitle || regionToUse.Category == categoryFilter)
                                                {
                                                    // Real regions are keyed by their id and
                                                    // placeholders by the session key, so series from
                                                    // the same region share a key across Y channels.
                                                    string srKey = regionToUse.Id.Equals(Guid.Empty) ? sessionKey : regionToUse.Id.ToString();
                                                    // Real regions in whole-session mode use the region
                                                    // colour; placeholders and regions outside that mode
                                                    // use the region's Colour.
                                                    Color colourToUse = !regionToUseOnlyHasTitle && wholeSessionMode ? regionToUse.ColourForRegion : regionToUse.Colour;
                                                    Color? customColour = null;
                                                    // Finds the previous draw's series with the same
                                                    // series key and Y key so a colour the user set can
                                                    // carry over; real regions in whole-session mode
                                                    // never look one up.
                                                    GraphDataSeries exitingDataSeriesWithSameColour = graphDataUsed != null && !(!regionToUseOnlyHasTitle && wholeSessionMode) ?
                                                       graphDataUsed.Cast<GraphDataSeries>().FirstOrDefault(d => d.SeriesKey == srKey && d.YAxis.Channel.UniqueChannelKeyIncludingGroupId == yaxiskey) : null;

                                                    // Only a colour flagged as custom is carried over;
                                                    // default colours are recomputed.
                                                    if (exitingDataSeriesWithSameColour != null && exitingDataSeriesWithSameColour.CustomColorGivenForTheSeries)
                                                    {
                                                        customColour = exitingDataSeriesWithSameColour.Color;
                                                    }

                                                    List<GraphDataPoint> temp = null;
                                                    // Starts as linear and is passed by reference to
                                                    // AddDataPoint, so the sample pass can change it
                                                    // along with the other flags and extents.
                                                    bool isLinear = true;
                                                    bool intervalLogRateStartedFromZero = false;
                                                    // May also be changed by AddDataPoint; together with
                                                    // the flags above it decides the data quality.
                                                    bool isGPS = yAxisChannel.Channel.IsInGpsChannelGroup(SessionsMaster.Instance.GetSession(parent?.HostId, regionToUse.SessionName), parent);
                                                    bool timeGotJumped = false;
                                                    double minX = double.MaxValue;
                                                    double maxX = double.MinValue;
                                                    double minY = double.MaxValue;
                                                    double maxY = double.MinValue;
                                                    // Default values for a series that gets no points;
                                                    // the decision after the data is gathered overrides
                                                    // them.
                                                    DataQuality dataQuality = DataQuality.Ceiled;
                                                    // Point markers on the chart select the Normal line
                                                    // mode, otherwise Straight; a non-linear series may
                                                    // switch this to Steps below.
                                                    LineMode lineMode = showPointsOnChart ? LineMode.Normal : LineMode.Straight;
                                                    // True means the series received points; it later
                                                    // separates series emptied on purpose from series
                                                    // that never had data.
                                                    bool doYValuesExceedMaxAndMinValue = true;
                                                    bool hasTestRegionDataSeries = false;

                                                    // Aggregate regions have no samples of their own;
                                                    // their points are derived from the series already
                                                    // built.
                                                    if (regionToUse.AggregateMode != null)
                                                    {
                                                        // An average is only built when earlier series
                                                        // exist, outside whole-session mode and when X is
                                                        // not Time; otherwise the aggregate series stays
                                                        // empty.
                                                        if (currentDataSer.Count != 0 && !wholeSessionMode && xAxisChannel.Channel.StandardChannel != VBoxChannel.Time)
                                                        {
                                                            //all dataseries should have same pset.. and they have already gone through linear check..
                                                            //override datapoint calculation...
                                                            if (regionToUse.AggregateMode == RegionAggregate.Average)
                                                            {
                                                                // Averages the points of the earlier linear series
                                                                // that share this Y key, passing whether all of them
                                                                // are linear.
                                                                List<List<GraphDataPoint>> smoothedAverageCandidates = currentDataSer.Cast<GraphDataSeries>().Where(s => s != null && s.YAxisKey == yaxiskey && s.Linear).Select(s => s.AllDataPoints).ToList();
                                                                bool isAllDataSeriesLinear = currentDataSer.Cast<GraphDataSeries>().Where(s => s != null && s.YAxisKey == yaxiskey).All(s => s.Linear);
                                                                temp = GetAverageGraph(smoothedAverageCandidates, isAllDataSeriesLinear);
                                                                // The average's X extent is read from its first and
                                                                // last points, which assumes points in X order.
                                                                if (temp.Count > 0)
                                                                {
                                                                    minX = temp[0].X;
                                                                    maxX = temp[temp.Count - 1].X;
                                                                    isLinear = true;
                                                                }
                                                            }
                                                        }
                                                        // An aggregate region that produced no average still
                                                        // gets an empty list, so it appears only in the
                                                        // legend.
                                                        temp ??= new List<GraphDataPoint>();
                                                        doYValuesExceedMaxAndMinValue = temp.Count != 0;
                                                    }
                                                    else
                                                    {
                                                        temp = new List<GraphDataPoint>();
                                                        // In whole-session mode a real region is drawn as a
                                                        // shaded area rather than a line, so it needs no
                                                        // samples if that area already exists.
                                                        if (!regionToUseOnlyHasTitle && wholeSessionMode)
                                                        {
                                                            // The area is matched by region id; one built for an
                                                            // earlier Y channel makes this series skip reading
                                                            // samples.
                                                            hasTestRegionDataSeries = newGraphRegions.Any(testRegion => testRegion.RegionKey == regionToUse.Id.ToString());
                                                            if (hasTestRegionDataSeries)
                                                            {
                                                                isLinear = true;
                                                                //when wholeSessionMode == true we always display number of ticks from the beginning of the session. So it seems that we can't effect on the region magnification level 
                                                                //of the dataseries that have user defined regions so we will not adjust these data series.
                                                            }
                                                        }
                                                        if (!hasTestRegionDataSeries)
                                                        {
                                                            // Running state for AddDataPoint across the samples
                                                            // of this one series.
                                                            double lastXValue = Double.MinValue;
                                                            double timeShift = 0;
                                                            // Region bounds limit the record fetch; a
                                                            // placeholder region passes null bounds.
                                                            TimeSeconds? start = regionToUse.StartUtcTime;
                                                            TimeSeconds? end = regionToUse.EndUtcTime;

                                                            // Same format as the keys stored for same-group
                                                            // channels below, so a cached fetch is found for any
                                                            // channel of the group.
                                                            string availableDataKey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId + (isSmoothed ? YAxisSmoothedSuffixKey : string.Empty) + "_" + sessionKey + "_" + regionToUse.Id.ToString();
                                                            IEnumerable<ChannelsRecord> samples = null;
                                                            if (xAxisAvailableData.ContainsKey(availableDataKey))
                                                            {
                                                                samples = xAxisAvailableData[availableDataKey];
                                                            }
                                                            else
                                                            {
                                                                SessionsMaster.Instance.GetSession(parent?.HostId, regionToUse.SessionName);

                                                                //chart channel y id
                                                                int yaxisChannelGroupId = yAxisChannel.Channel.GetGroupId(session, parent);

                                                                // Other Y channels in the same group as this one in
                                                                // this session; their records are fetched together
                                                                // so each gets a cache entry.
                                                                List<ChannelInfo> sameGroupChannels = availableChannelsList.Where(c => c.Channel != yAxisChannel.Channel && c.Channel.GetGroupId(session, parent) == yaxisChannelGroupId).Select(c => c.Channel).ToList();
                                                                List<ChannelInfo> xAndYchannels = new List<ChannelInfo>(sameGroupChannels);
                                                                // The X channel is added if missing so each record
                                                                // carries the X value needed to place the point.
                                                                if (!xAndYchannels.Any(c => c == xAxisChannel.Channel))
                                                                {
                                                                    xAndYchannels.Add(xAxisChannel.Channel);
                                                                }
                                                                //get session samples within the range for current session, yaxis, xaxis..
                                                                samples = session.GetRecordsInRangeAgainstPrimaryChannel(yAxisChannel.Channel, xAndYchannels, parent, (double?)start, (double?)end).ToList();
                                                                // A separate copy is stored as this key's cache
                                                                // entry.
                                                                xAxisAvailableData.Add(availableDataKey, samples.ToList()); //ToList is used as this is a cache for performance.


                                                                //smoothed channels..
                                                                foreach (ChannelInfo ychannel in sameGroupChannels)
                                                                {
                                                                    bool isChannelSmoothed = parent.SmoothingInformation.Any(info => info.YAxisChannel == ychannel);
                                                                    string yaxiskeynew = ychannel.UniqueChannelKeyIncludingGroupId + (isChannelSmoothed ? YAxisSmoothedSuffixKey : string.Empty);
                                                                    string availableDataKeyNew = yaxiskeynew + "_" + sessionKey + "_" + regionToUse.Id.ToString();
                                                                    // Each same-group channel gets its own copy under
                                                                    // its own key, including its smoothing suffix.
                                                                    xAxisAvailableData.Add(availableDataKeyNew, samples.ToList()); //ToList is used as this is a cache for performance.
                                                                }
                                                            }

                                                            //at x axis.. add data points to chart data..
                                                            foreach (ChannelsRecord sample in samples)
                                                            {
                                                                // Each record becomes a point in temp. A session
                                                                // with a variable GPS log rate passes NaN instead of
                                                                // its minimum time interval, and the region's start
                                                                // time and distance act as offsets. The by-reference
                                                                // values carry X/Y extents and the linear, time-jump
                                                                // and GPS flags.
                                                                AddDataPoint(regionToUse.SessionName, temp, sample, sample.GetUtcTimeIncludingDay(), xAxisChannel, yAxisChannel, regionToUseOnlyHasTitle, (double?)start, (double?)regionToUse.StartDistance, session.HasVariableGPSLogRate ? double.NaN : session.MinimumTimeInterval, isSmoothed, ref lastXValue, ref timeShift, ref isLinear, ref intervalLogRateStartedFromZero, ref timeGotJumped, ref isGPS, ref minX, ref maxX, ref minY, ref maxY);
                                                            }
                                                        }
                                                    }

                                                    // Recomputed after either path so an aggregate,
                                                    // skipped or gathered series is judged the same way.
                                                    doYValuesExceedMaxAndMinValue = temp != null && temp.Count != 0;

                                                    // Floored quality needs all of these: whole-session
                                                    // mode, a GPS channel, no time jump, a log rate that
                                                    // did not start from zero, and an X of either linear
                                                    // Time without uneven UTC jumps or "Elapsed time".
                                                    if ((WholeSessionMode && !timeGotJumped && !intervalLogRateStartedFromZero && ((xAxisChannel.Channel.StandardChannel == VBoxChannel.Time && isLinear && !session.HasUnevenUTCTimeJumps) ||
                                                        xAxisChannel.Channel.ChannelName == "Elapsed time")) && isGPS)
                                                    {
                                                        dataQuality = DataQuality.Floored;
                                                    }
                                                    else if (isLinear)
                                                    {
                                                        // Any other linear series is Calculated.
                                                        dataQuality = DataQuality.Calculated;
                                                    }
                                                    else
                                                    {
                                                        // Non-linear series are Ceiled and drawn as steps,
                                                        // except against Time where the line mode is kept.
                                                        if (xAxisChannel.Channel.StandardChannel != VBoxChannel.Time)
                                                        {
                                                            lineMode = LineMode.Steps;
                                                        }
                                                        dataQuality = DataQuality.Ceiled;
                                                    }

                                                    // Only real regions with data in whole-session mode,
                                                    // whose area does not yet exist, become shaded
                                                    // areas.
                                                    if (doYValuesExceedMaxAndMinValue && !regionToUseOnlyHasTitle && wholeSessionMode && !hasTestRegionDataSeries)
                                                    {
                                                        if (isLinear)
                                                        {
                                                            // Region start and end are converted to X values by
                                                            // reading the records at those times; the X channel
                                                            // gets the parent only when the plugin defines it.
                                                            ChannelsRecord recordAtStart = parent.GetRecordAt(regionToUse.SessionName, regionToUse.StartUtcTime.Value);
                                                            ChannelsRecord recordAtEnd = parent.GetRecordAt(regionToUse.SessionName, regionToUse.EndUtcTime.Value);
                                                            double startX = xAxisChannel.Channel.GetChannelValue(recordAtStart, xAxisChannel.Channel.DefinedByPlugin ? parent : null);
                                                            double endX = xAxisChannel.Channel.GetChannelValue(recordAtEnd, xAxisChannel.Channel.DefinedByPlugin ? parent : null);
                                                            // The area is keyed by session and region id with
                                                            // the region colour and 0.3, and its key lets the
                                                            // next Y channel skip this region.
                                                            Melmevo.Charts.Region testRegion = new Melmevo.Charts.Region(sessionKey, regionToUse.Id.ToString(), startX, endX, regionToUse.ColourForRegion, 0.3);
                                                            newGraphRegions.Add(testRegion);
                                                            // Emptying the points here is the only way a series
                                                            // has data but no points, which the checks below use
                                                            // to spot it.
                                                            temp.Clear(); //don't draw actual graph.. draw this test region instead..
                                                        }
                                                    }

                                                    int indexToUse;
                                                    int? newDataSeriesmergeOrder = yAxisChannel.MergeOrder;
                                                    // A series turned into a shaded area keeps the index
                                                    // it last used, or 0, and takes no new slot.
                                                    if (doYValuesExceedMaxAndMinValue && temp.Count == 0)
                                                    {
                                                        indexToUse = yAxisChannel.YAxisLastUsedOrder ?? 0;
                                                    }
                                                    else
                                                    {
                                                        int? yAxisOriginalOrder = yAxisChannel.YAxisOriginalOrder;
                                                        // A channel dropped in from another chart, with no
                                                        // original order, takes the index given for dropped
                                                        // channels; its original order is recorded and its
                                                        // merge order dropped.
                                                        if (yAxisOriginalOrder == null && graphIndexToUseForChannelsDroppedFromOtherChart != null)
                                                        {
                                                            yAxisChannel.YAxisOriginalOrder = index;
                                                            indexToUse = graphIndexToUseForChannelsDroppedFromOtherChart.Value;
                                                            //after usage of merge order remember this..
                                                            newDataSeriesmergeOrder = null;
                                                        }
                                                        else if (yAxisChannel.YAxisLastUsedOrder.HasValue)
                                                        {
                                                            // A channel that was already placed keeps its last
                                                            // index across redraws.
                                                            indexToUse = yAxisChannel.YAxisLastUsedOrder.Value;
                                                        }
                                                        else
                                                        {
                                                            // A new channel takes the next free index, and every
                                                            // Y channel at or above it moves up one. For
                                                            // example, with index 2 and channels last at 1, 2
                                                            // and 3, these become 1, 3 and 4.
                                                            indexToUse = index;
                                                            foreach (AxisChannel channel in ChannelsAvailableList.Where(p => p.SelectedForYAxis && p.YAxisLastUsedOrder >= indexToUse))
                                                            {
                                                                channel.YAxisLastUsedOrder = channel.YAxisLastUsedOrder.Value + 1;
                                                            }
                                                        }

                                                    }
                                                    string yaxisname;
                                                    string xAxisname;
                                                    // Series drawn as shaded areas get blank axis names
                                                    // so they add no axis captions.
                                                    if (doYValuesExceedMaxAndMinValue && temp.Count == 0)
                                                    {
                                                        yaxisname = string.Empty;
                                                        xAxisname = string.Empty;
                                                    }
                                                    else
                                                    {
                                                        // Smoothed series have a suffix added to the caption
                                                        // so they differ from the raw channel on the axis.
                                                        yaxisname = yAxisChannel.Channel.GraphCaption + (isSmoothed ? YAxisSmoothedSuffixCaption : string.Empty);
                                                        xAxisname = xAxisChannel.Channel.GraphCaption;
                                                    }
                                                    // A series with a single point is emptied, so it
                                                    // only appears in the legend.
                                                    if (doYValuesExceedMaxAndMinValue && temp.Count == 1)
                                                    {
                                                        temp.Clear();
                                                    }
                                                    // Time and "Elapsed time" channels use the time axis
                                                    // mode; a Y axis with autoscale gets an empty
                                                    // default range, otherwise its Min and Max.
                                                    GraphDataSeries dataseries = new GraphDataSeries(uniqueChartId, temp)
                                                    {
                                                        Sharp = chartSharpness,
                                                        LineMode = lineMode,
                                                        DataQuality = dataQuality,
                                                        Linear = isLinear,
                                                        SeriesKey = srKey,
                                                        SeriesName = regionToUse.Caption,
                                                        SessionName = sessionKey,
                                                        SessionOrder = parent.SessionInfoList.IndexOf(row => row.SessionKey == sessionKey),
                                                        RegionID = regionToUse.Id,
                                                        RegionOrder = regionToUse.Order,
                                                        RegionCategory = regionToUse.Category,
                                                        XAxis = xAxisChannel, //this should not be changed without changing yAxisName
                                                        YAxis = yAxisChannel, //smoothing can change YAxis.name
                                                        YAxisSmoothed = isSmoothed, //based on the values in YAxis
                                                        XAxisName = xAxisname,
                                                        XAxisKey = xaxiskey,
                                                        YAxisName = yaxisname,
                                                        YAxisKey = yaxiskey,
                                                        XAxisMode = xAxisChannel.Channel.StandardChannel == VBoxChannel.Time || xAxisChannel.Channel.ChannelName == "Elapsed time" ? AxisMode.Time : AxisMode.Linear,
                                                        YAxisMode = yAxisChannel.Channel.StandardChannel == VBoxChannel.Time || yAxisChannel.Channel.ChannelName == "Elapsed time" ? AxisMode.Time : AxisMode.Linear,
                                                        GraphIndex = indexToUse,
                                                        OriginalGraphIndex = yAxisChannel.YAxisOriginalOrder,
                                                        Color = colourToUse,
                                                        EmptyDataPoints = temp.Count == 0,
                                                        UsedJustForlegend = temp.Count == 0,
                                                        LegendText = yAxisChannel.Channel.GetChannelValueAsString((Sample)null),
                                                        AggregateMode = regionToUse.AggregateMode,
                                                        DefaultRangeY = yAxisChannel.AutoScale ? new Melmevo.DataTypes.Range<double>() : new Melmevo.DataTypes.Range<double>(yAxisChannel.Min, yAxisChannel.Max),
                                                        MergeOrder = newDataSeriesmergeOrder
                                                    };
                                                    // A series counts as merged if it carries a merge
                                                    // order or if an earlier series already sits on the
                                                    // same graph index.
                                                    dataseries.IsMergedWithOtherIndex = newDataSeriesmergeOrder != null || currentDataSer.Any(m => m != null && m.GraphIndex == indexToUse);

                                                    // Custom colours saved before a reload are keyed by
                                                    // the series key followed by the Y key, and override
                                                    // the colour found on the previous series.
                                                    string customColourKey = srKey + yaxiskey;
                                                    if (customColoursUsedForDataseriesBeforeReload.ContainsKey(customColourKey))
                                                    {
                                                        customColour = customColoursUsedForDataseriesBeforeReload[customColourKey];
                                                    }

                                                    if (customColour != null)
                                                    {
                                                        // Whatever the source, a custom colour replaces the
                                                        // computed one.
                                                        dataseries.Color = (Color)customColour;
                                                    }

                                                    {
                                                        // Add threshold lines
                                                        ChannelThreshold threshold = parent.ChannelThresholds.FirstOrDefault(t => t.Channel == yAxisChannel.Channel);

                                                        // The grand X extent takes this series' own extent
                                                        // before the test-region adjustment below; it guards
                                                        // the displayed-range reset at the end of each
                                                        // region pass.
                                                        if (this.grandMaxX < maxX) grandMaxX = maxX;
                                                        if (this.grandMinX > minX) grandMinX = minX;

                                                        // Low and high thresholds of the channel become
                                                        // separate black range lines; a threshold with
                                                        // neither adds nothing.
                                                        if (threshold != null && threshold.ThresholdLow != null)
                                                        {
                                                            dataseries.ThresholdLines.Add(new GraphThresholdLine(threshold.Id.ToString(), GraphThresholdLineType.MinRange, threshold.ThresholdLow.Value, Colors.Black));
                                                        }

                                                        if (threshold != null && threshold.ThresholdHigh != null)
                                                        {
                                                            dataseries.ThresholdLines.Add(new GraphThresholdLine(threshold.Id.ToString(), GraphThresholdLineType.MaxRange, threshold.ThresholdHigh.Value, Colors.Black));
                                                        }
                                                    }


                                                    // Event positions are worked out once per series
                                                    // key; later Y channels with the same key reuse the
                                                    // list that is attached after the loops.
                                                    if (eventPositionsBySeries == null || !eventPositionsBySeries.ContainsKey(dataseries.SeriesKey))
                                                    {
                                                        //Add events for the graphs..
                                                        foreach (XAxisEventMark events in parent.XAxisEventMarks)
                                                        {
                                                            // An event tied to another session is skipped; an
                                                            // event with no session key applies to every
                                                            // session.
                                                            if (!string.IsNullOrEmpty(events.SessionKey) && events.SessionKey != sessionKey)
                                                            {
                                                                continue;
                                                            }

                                                            // Stays -1 when no case below applies, and the event
                                                            // is still added with that position.
                                                            double position = -1;
                                                            // A whole-session placeholder uses the absolute X of
                                                            // the event in the session.
                                                            if (regionToUseOnlyHasTitle && WholeSessionMode)
                                                            {
                                                                // An event stored with an X value for this same X
                                                                // channel is placed by converting that value to the
                                                                // current unit.
                                                                if (events.XAxisValueInBaseUnit != null && events.XAxisChannel?.Equals(dataseries.XAxis.Channel.Channel) == true)
                                                                {
                                                                    position = dataseries.XAxis.Channel.ConvertValueToCurrentUnit(events.XAxisValueInBaseUnit.Value);
                                                                }
                                                                else if (dataseries.XAxis.Channel.ChannelName == "Elapsed time" || dataseries.XAxis.Channel.ChannelName == "Distance" ||
                                                                         parent.IsPluginDefinedLinearChannel(dataseries.XAxis.Channel.ChannelName, out _))
                                                                {
                                                                    // For elapsed time, distance or a plugin-defined
                                                                    // linear X, the record at the event time is read and
                                                                    // its X value used.
                                                                    PositionChangedEventArgs positionargs = new PositionChangedEventArgs(sessionKey, (double)events.EventTime, false);
                                                                    ChannelsRecord sample = parent.GetRecordAt(positionargs);
                                                                    position = dataseries.XAxis.Channel.GetChannelValue(sample, dataseries.XAxis.Channel.DefinedByPlugin ? parent : null);
                                                                }
                                                                else if (dataseries.XAxis.Channel.StandardChannel == VBoxChannel.Time)
                                                                {
                                                                    // Against Time the event time itself is the
                                                                    // position.
                                                                    position = events.EventTime;
                                                                }
                                                            }
                                                            else if (!regionToUseOnlyHasTitle && !WholeSessionMode)
                                                            {
                                                                // A real region outside whole-session mode places
                                                                // events relative to the region start, and only for
                                                                // events inside the region's time span.
                                                                if (events.XAxisValueInBaseUnit != null && events.XAxisChannel?.Equals(dataseries.XAxis.Channel.Channel) == true)
                                                                {
                                                                    position = dataseries.XAxis.Channel.ConvertValueToCurrentUnit(events.XAxisValueInBaseUnit.Value);
                                                                }
                                                                else
                                                                {
                                                                    //for case all other datapoint case.
                                                                    if (regionToUse.StartUtcTime != null && regionToUse.EndUtcTime != null && events.EventTime >= regionToUse.StartUtcTime &&
                                                                                                                                                 events.EventTime <= regionToUse.EndUtcTime)
                                                                    {
                                                                        if (dataseries.XAxis.Channel.ChannelName == "Elapsed time")
                                                                        {
                                                                            //time should be presented.. in reference to the seesion start..
                                                                            position = events.EventTime - regionToUse.StartUtcTime.Value;
                                                                        }
                                                                        else if (dataseries.XAxis.Channel.ChannelName == "Distance" && regionToUse.StartDistance != null)
                                                                        {
                                                                            // Distance is the record's distance at the event
                                                                            // time minus the region's start distance; 1520 at
                                                                            // the event and 1500 at the start give 20.
                                                                            PositionChangedEventArgs positionargs = new PositionChangedEventArgs(regionToUse.SessionName, (double)events.EventTime, false);
                                                                            ChannelsRecord sample = parent.GetRecordAt(positionargs);
                                                                            double sampleVal = dataseries.XAxis.Channel.GetChannelValue(sample, dataseries.XAxis.Channel.DefinedByPlugin ? parent : null);
                                                                            {
                                                                                position = sampleVal - regionToUse.StartDistance.Value;
                                                                            }
                                                                        }
                                                                        else if (parent.IsPluginDefinedLinearChannel(dataseries.XAxis.Channel.ChannelName, out _) && regionToUse.StartUtcTime != null)
                                                                        {
                                                                            // For a plugin-defined linear X the value at the
                                                                            // event minus the value at the region start gives
                                                                            // the offset.
                                                                            PositionChangedEventArgs positionargs = new PositionChangedEventArgs(regionToUse.SessionName, (double)events.EventTime, false);
                                                                            ChannelsRecord sample = parent.GetRecordAt(positionargs);
                                                                            ChannelsRecord sampleStart = parent.GetRecordAt(regionToUse.SessionName, regionToUse.StartUtcTime.Value);
                                                                            position = dataseries.XAxis.Channel.GetChannelValue(sample, parent) - dataseries.XAxis.Channel.GetChannelValue(sampleStart, parent);
                                                                        }
                                                                        else if (dataseries.XAxis.Channel.StandardChannel == VBoxChannel.Time)
                                                                        {
                                                                            // Against Time the event keeps its absolute time,
                                                                            // matching the absolute X used for time series.
                                                                            position = events.EventTime;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            if (eventPositionsBySeries == null)
                                                            {
                                                                eventPositionsBySeries = new Dictionary<string, List<XAxisEventPosition>>();
                                                            }

                                                            List<XAxisEventPosition> data;
                                                            // Events collect per series key, so all events of
                                                            // one series end up in one list.
                                                            if (!eventPositionsBySeries.ContainsKey(dataseries.SeriesKey))
                                                            {
                                                                data = new List<XAxisEventPosition>();
                                                                eventPositionsBySeries.Add(dataseries.SeriesKey, data);
                                                            }
                                                            else
                                                            {
                                                                data = eventPositionsBySeries[dataseries.SeriesKey];
                                                            }


                                                            // The entry keeps the mark's id, label, image and
                                                            // callback along with the computed position for
                                                            // building the marker line later.
                                                            data.Add(new XAxisEventPosition()
                                                            {
                                                                EventMarkID = events.Id,
                                                                TieWithDataSeriesColour = events.BindItWithSessionOrRegionColour,
                                                                Label = events.Label,
                                                                Position = position,
                                                                AlwaysShowLabel = events.AlwaysShowLabel,
                                                                ImageInsteadOfLabel = events.ImageInsteadOfLabel,
                                                                ImageClickCallBack = events.ImageClickCallBack
                                                            });
                                                        }
                                                    }

                                                    // Extra series for test regions come from the new
                                                    // series; when test regions exist the new series
                                                    // itself is not added, and only the extra series
                                                    // are.
                                                    List<GraphDataSeries> additionalSeriesForTestRegion = GetAdditionalDataSeriesForTestRegion(dataseries, out bool hasTestRegions);
                                                    if (!hasTestRegions)
                                                    {
                                                        currentDataSer.Add(dataseries);
                                                    }
                                                    List<GraphDataSeries> allRegionDataSeries = additionalSeriesForTestRegion.Where(ser => ser != null).ToList(); //Handle average regions..
                                                    if (allRegionDataSeries.Count > 0)
                                                    {
                                                        // Extents over the extra series; an empty series
                                                        // gives MinValue for the maximum and MaxValue for
                                                        // the minimum, so it only decides when every series
                                                        // is empty.
                                                        double max = allRegionDataSeries.Max(dr => dr.Data.Cast<GraphDataPoint>().Select(p => p.X).DefaultIfEmpty(double.MinValue).Max());
                                                        double min = allRegionDataSeries.Min(dr => dr.Data.Cast<GraphDataPoint>().Select(p => p.X).DefaultIfEmpty(double.MaxValue).Min());
                                                        // With test regions the extra series set the extent
                                                        // outright; otherwise they can only widen it.
                                                        if (hasTestRegions || min < minX)
                                                        {
                                                            minX = min;
                                                        }
                                                        if (hasTestRegions || max > maxX)
                                                        {
                                                            maxX = max;
                                                        }
                                                    }
                                                    // Keeps the smallest minimum and largest maximum per
                                                    // series key across all Y channels.
                                                    if (!minXBySeries.ContainsKey(dataseries.SeriesKey))
                                                    {
                                                        minXBySeries.Add(dataseries.SeriesKey, minX);
                                                    }
                                                    else
                                                    {
                                                        if (minX < minXBySeries[dataseries.SeriesKey])
                                                        {
                                                            minXBySeries[dataseries.SeriesKey] = minX;
                                                        }
                                                    }

                                                    if (!maxXBySeries.ContainsKey(dataseries.SeriesKey))
                                                    {
                                                        maxXBySeries.Add(dataseries.SeriesKey, maxX);
                                                    }
                                                    else
                                                    {
                                                        if (maxX > maxXBySeries[dataseries.SeriesKey])
                                                        {
                                                            maxXBySeries[dataseries.SeriesKey] = maxX;
                                                        }
                                                    }

                                                    // Null extra series are skipped for the extents but
                                                    // are still added to the collection here.
                                                    foreach (GraphDataSeries otherDataSeries in additionalSeriesForTestRegion)
                                                    {
                                                        currentDataSer.Add(otherDataSeries);
                                                    }
                                                }
                                            }
                                            // Moves to the next region; after the last one,
                                            // whole-session mode appends the placeholder once, and
                                            // after that the loop ends.
                                            index2++;
                                            if (index2 < sessionInfo.Regions.Count)
                                            {
                                                regionToUse = sessionInfo.Regions[index2];
                                            }
                                            else if (index2 == sessionInfo.Regions.Count && WholeSessionMode)
                                            {
                                                regionToUse = new Region(Guid.Empty, 0, new ResourceMapper(sessionInfo.SessionTitle), null, null, null, null, sessionInfo.Colour, false, null, sessionKey, this.parent, null);
                                                regionToUseOnlyHasTitle = true;
                                            }
                                            else
                                            {
                                                regionToUse = null;
                                            }

                                            // When the zoom is not kept, or nothing was displayed
                                            // before, every series built so far has its displayed
                                            // X range cleared, but only once a valid grand range
                                            // exists; this runs after each region pass.
                                            if (chartXRange == null || !preserveZoom)
                                            {
                                                if (currentDataSer.Count != 0 && grandMaxX > grandMinX)
                                                {
                                                    foreach (IDataSeries series in currentDataSer)
                                                    {
                                                        series.DisplayedRangeX = Melmevo.DataTypes.Range<double>.Empty;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        // Releases the read lock taken for this session, also when
                                        // the body exits early with continue.
                                        session.SessionCloseLock.ExitReadLock();
                                    }
                                }
                            }

                            // The next Y channel starts one past the highest graph index in use,
                            // or at 0 if there is none; for example, indexes 0, 1 and 2 give 3.
                            index = currentDataSer.Where(m => m != null).Count() != 0 ? currentDataSer.Where(m => m != null).Max(m => m.GraphIndex) + 1 : 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Wrapped with the same message; the finally block still releases the
                        // sample lock first.
                        throw new Exception(ex.Message, ex);
                    }
                    finally
                    {
                        // Released only if the timed TryEnter above succeeded.
                        if (lockTaken)
                        {
                            Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                        }
                    }
                    if (eventPositionsBySeries != null)
                    {
                        // When exactly one event exists across all series keys, its label is
                        // always shown; otherwise only events marked AlwaysShowLabel show their
                        // label.
                        bool onlyOneCombinationOfXYPerGraph = eventPositionsBySeries.Sum(g => g.Value.Count) == 1;
                        foreach (IDataSeries ser in currentDataSer)
                        {
                            // Every series with a key that gathered events gets the same marker
                            // list, so Y channels sharing a region share markers.
                            if (eventPositionsBySeries.ContainsKey(((DataSeries<GraphDataPoint>)ser).SeriesKey))
                            {
                                List<XAxisEventPosition> events = eventPositionsBySeries[((DataSeries<GraphDataPoint>)ser).SeriesKey];
                                List<ThresholdLine> thresholdlines = new List<ThresholdLine>(events.Count);
                                foreach (XAxisEventPosition element in events)
                                {
                                    // Markers are vertical lines of thickness 2, in the series
                                    // colour when tied to it, otherwise orange.
                                    thresholdlines.Add(new GraphThresholdLine(element.EventMarkID.ToString(), GraphThresholdLineType.EventMarker,
                                        element.Position, element.TieWithDataSeriesColour ? ser.Color : Colors.Orange, onlyOneCombinationOfXYPerGraph || element.AlwaysShowLabel, element.Label,
                                        false, element.ImageInsteadOfLabel, element.ImageClickCallBack)
                                    {
                                        Thickness = 2,
                                        ColorTiedToDataseries = element.TieWithDataSeriesColour
                                    });
                                }

                                ser.VerticalThresholdLines.AddRange(thresholdlines);
                            }
                        }
                    }

                    //Remove old dataseries from stream.. previously created for drawing chart..
                    if (graphDataUsed != null)
                    {
                        // The previous draw's series are disposed before being replaced, once
                        // their colours have been read in the loops above.
                        graphDataUsed.ForEach(dser => dser.Dispose());
                    }

                    //Save for future usage
                    graphDataUsed = currentDataSer;
                    dataseriesMinValue = minXBySeries;
                    dataseriesMaxValue = maxXBySeries;
                    // With ShowAverageGraphOnly set, only Average aggregate series are published;
                    // the others stay in graphDataUsed.
                    if (ShowAverageGraphOnly)
                    {
                        graphData = new ObservableRangeCollection<IDataSeries>(currentDataSer.Cast<GraphDataSeries>().Where(ser => ser.AggregateMode == RegionAggregate.Average));
                    }
                    else
                    {
                        graphData = currentDataSer;
                    }
                    graphRegions = newGraphRegions;
                    emptyGraph = false;
                    // Gate, audio and time-event markers are refreshed after graphData is replaced
                    // so they are placed against the new series.
                    RefreshGateMarkers();
                    DrawAudioMarkers();
                    RefreshTimeEvents();
                    // Both notifications are raised after the fields are set, so bindings read the
                    // complete new state.
                    PropertyChanged.Raise(this, "GraphData");
                    PropertyChanged.Raise(this, "GraphRegions");


                    // Saved colours apply to one draw only; after this they are forgotten.
                    customColoursUsedForDataseriesBeforeReload.Clear();
                }
                else
                {
                    // Without an X channel or without sessions the graph is cleared instead.
                    DrawEmptyGraph();
                }

                // The marker region and trigger channel magnification are refreshed after both the
                // normal and the empty draw.
                RefreshMarkerRegion();
                RefreshTriggerChannelMagnification();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown wrapped with the same message, after the finally block
                // below has run.
                throw new Exception(ex.Message, ex);
            }
            finally
            {
                // The callback is called even after an early return or an exception, and the
                // loading flag is reset before the draw gate is released.
                callback?.Invoke();
                Loading = false;
                graphDrawConcurrecyController.Release();
            }
        }
    }
}
