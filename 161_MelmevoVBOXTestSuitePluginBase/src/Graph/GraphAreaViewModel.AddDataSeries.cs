using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Melmevo.Charts;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.SessionManager;
using Region = Melmevo.VBOXTestSuite.PluginBase.Region;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Class GraphAreaViewModel.
    /// Implements the <see cref="Melmevo.Charts.IChartVM" />
    /// Implements the <see cref="System.ComponentModel.INotifyPropertyChanged" />
    /// Implements the <see cref="Melmevo.VBOXTestSuite.PluginBase.IDynamicDetailedLegendSupportingChart" />
    /// Implements the <see cref="System.IDisposable" />
    /// </summary>
    /// <seealso cref="Melmevo.Charts.IChartVM" />
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    /// <seealso cref="Melmevo.VBOXTestSuite.PluginBase.IDynamicDetailedLegendSupportingChart" />
    /// <seealso cref="System.IDisposable" />
    public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
    {
        #region Methods

        private void AddDataSeries(Region regionToUse, AxisChannel xAxisChannel, AxisChannel yAxisChannel, bool replaceExistingSeriesAsSmoothLevelChanged = false)
        {
            string sessionInPluginToBeFocused = null;
            string categoryInPluginToBeFocused = null;
            if (parent is MultipleRunsTest.MultipleRunsTestViewModel)
            {
                if (((MultipleRunsTest.MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSessionAndCategory || ((MultipleRunsTest.MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSession)
                {
                    sessionInPluginToBeFocused = ((MultipleRunsTest.MultipleRunsTestViewModel)parent).SelectedGridSession?.SessionKey;
                    if (((MultipleRunsTest.MultipleRunsTestViewModel)parent).DrawChartAndMapOnlyForSelectedSessionAndCategory)
                    {
                        categoryInPluginToBeFocused = ((MultipleRunsTest.MultipleRunsTestViewModel)parent).SelectedGridSession?.SelectedCategory;
                    }
                }
            }

            var isTheDeltaRegion = regionToUse.Id.Equals(Guid.Empty);
            if (sessionInPluginToBeFocused != null && regionToUse.SessionName != sessionInPluginToBeFocused)
            {
                return;
            }
            if (categoryInPluginToBeFocused != null && !isTheDeltaRegion && categoryInPluginToBeFocused != regionToUse.Category)
            {
                return;
            }

            graphDrawConcurrecyController.Wait();
            Loading = true;
            try
            {
                if (graphDataUsed == null)
                {
                    return;
                }
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    lock (graphData)
                    {
                        lock (graphRegions)
                        {
                            lock (graphDataUsed)
                            {
                                // The chart reads the same collection again; the used series
                                // stay as they are (the setter would dispose them).
                                var data = graphData;
                                graphData = null;
                                Melmevo.Utilities.Extensions.Raise(this.PropertyChanged, this, nameof(GraphData), false);
                                graphData = data;
                                Melmevo.Utilities.Extensions.Raise(this.PropertyChanged, this, nameof(GraphData), false);
                            }
                        }
                    }
                });
                var xaxiskey = xAxisChannel.Channel.UniqueChannelKeyIncludingGroupId;
                var yAxisSmoothing = parent.SmoothingInformation.Any(c => c.ChannelKey == yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId && c.ApplySmoothing && (!GraphController.IsRGraph || c.ApplySmoothingAsPanelHasR));
                var yaxiskey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId + (yAxisSmoothing ? YAxisSmoothedSuffixKey : string.Empty);
                var channelsCount = graphDataUsed.Where(c => !c.UsedJustForlegend).Count() != 0
                    ? graphDataUsed.Where(d => !d.UsedJustForlegend).Max(c => Math.Max(c.OriginalGraphIndex ?? 0, c.GraphIndex)) + 1
                    : 0;

                if (regionToUse.IsSelected)
                {
                    var srKey = regionToUse.Id.Equals(Guid.Empty) ? regionToUse.SessionName : regionToUse.Id.ToString();
                    var singleSelectedDataSeries = !isTheDeltaRegion && wholeSessionMode;
                    var color = !singleSelectedDataSeries ? regionToUse.Colour : regionToUse.ColourForRegion;

                    GraphDataSeries dataSeriesAlreadyStored = null;
                    if (graphDataUsed != null && !singleSelectedDataSeries)
                    {

                        dataSeriesAlreadyStored = graphDataUsed.Cast<GraphDataSeries>().FirstOrDefault(c => c.SessionName == regionToUse.SessionName
                            && c.SeriesKey == srKey && c.XAxisKey == xaxiskey && c.YAxisKey == yaxiskey);
                    }
                    if ((dataSeriesAlreadyStored == null) && replaceExistingSeriesAsSmoothLevelChanged)
                    {

                        dataSeriesAlreadyStored = graphDataUsed != null && !singleSelectedDataSeries
                            ? graphDataUsed.Cast<GraphDataSeries>().FirstOrDefault(c => c.SessionName == regionToUse.SessionName
                            && c.SeriesKey == srKey && c.XAxisKey == xaxiskey && c.YAxisKey == yaxiskey.Replace(YAxisSmoothedSuffixKey, string.Empty))
                            : null;
                    }

                    if (dataSeriesAlreadyStored != null && !replaceExistingSeriesAsSmoothLevelChanged)
                    {
                        return;
                    }

                    List<GraphDataPoint> datapoints = null;

                    bool xValAwaysRises = true;


                    bool xSessionHasDistanceLog = false;
                    bool isGpsSession = Extensions.IsInGpsChannelGroup(yAxisChannel.Channel, SessionManager.SessionsMaster.Instance.GetSession(parent?.HostId, regionToUse.SessionName), parent);
                    bool originalSessionHasDuplicateSamples = false;
                    double minXVal = double.MaxValue;
                    double maxXVal = double.MinValue;
                    double minOriginalTime = double.MaxValue;
                    double maxOriginalTime = double.MinValue;
                    DataQuality quality = DataQuality.Good;
                    LineMode lineMode = showPointsOnChart ? LineMode.LinearWithMarker : LineMode.Linear;

                    bool datapointEmpty = true;
                    bool isRegionFromDeltaCalculation = false;
                    if (regionToUse.AggregateMode != null)
                    {
                        if (graphDataUsed.Count(c => !c.UsedJustForlegend) != 0 && !wholeSessionMode && xAxisChannel.Channel.StandardChannel != VBoxChannel.Time)
                        {
                            switch (regionToUse.AggregateMode.Value)
                            {
                                case RegionAggregate.Average:
                                    var dataPointsLists = graphDataUsed.Cast<GraphDataSeries>().Where(c => CurrentDeltaRegions.Contains(c.RegionID)).Select(c => c.Data.Cast<GraphDataPoint>().ToList()).ToList();
                                    var linear = graphDataUsed.Cast<GraphDataSeries>().All(c => c.Linear);
                                    datapoints = GetAverageGraph(dataPointsLists, linear);
                                    if (datapoints.Count != 0)
                                    {
                                        minXVal = datapoints[0].X;
                                        maxXVal = datapoints[datapoints.Count - 1].X;
                                        xValAwaysRises = true;
                                    }
                                    break;
                            }
                        }

                        if (datapoints == null)
                        {
                            datapoints = new List<GraphDataPoint>();
                        }
                        datapointEmpty = datapoints.Count != 0;
                    }
                    else
                    {
                        
                        datapoints = new List<GraphDataPoint>();
                        if (!isTheDeltaRegion && wholeSessionMode)
                        {
                            isRegionFromDeltaCalculation = graphRegions.Any(c => c.RegionKey == regionToUse.Id.ToString()); 
                            if (isRegionFromDeltaCalculation)
                            {
                                xValAwaysRises = true;
                            }
                        }
                        
                        if (!isRegionFromDeltaCalculation)
                        {
                            var regionStartDistanceIsBeyondLogStartDistance = false;
                            var previousSampleTime = double.MinValue;
                            var previousSampleDistance = (double)0;
                            var startTime = regionToUse.StartUtcTime;
                            var endTime = regionToUse.EndUtcTime;
                            var lockTaken = false;
                            if (parent != null && parent.IsInOnlineMode && parent.IsSessionLoading)
                            {
                                lockTaken = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
                            }

                            var session = SessionManager.SessionsMaster.Instance.GetSession(parent?.HostId, regionToUse.SessionName);
                            if (session == null)
                            {
                                // the session could have been closed.
                                if (lockTaken)
                                {
                                    Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                                }
                                return;
                            }

                            if (session.GetSessionChannelInfo(yAxisChannel.Channel.Channel, parent) == null)
                            {
                                if (lockTaken)
                                {
                                    Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                                }
                                return;
                            }

                            if (!session.SessionCloseLock.TryEnterReadLock(0))
                            {
                                // the session is scheduled to close
                                if (lockTaken)
                                {
                                    Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                                }
                                return;
                            }

                            try
                            {
                                foreach (var record in session.GetRecordsInRangeAgainstPrimaryChannel(yAxisChannel.Channel, new List<ChannelInfo> { xAxisChannel.Channel }, parent, (double?)startTime, (double?)endTime))
                                {
                                    AddDataPoint(regionToUse.SessionName, datapoints, record, record.GetUtcTimeIncludingDay(), xAxisChannel, yAxisChannel, isTheDeltaRegion, (double?)startTime, (double?)regionToUse.StartDistance,
                                        parent.SessionInfos[regionToUse.SessionName].Session.HasVariableGPSLogRate ? double.NaN : parent.SessionInfos[regionToUse.SessionName].Session.MinimumTimeInterval,
                                        yAxisSmoothing, ref previousSampleTime, ref previousSampleDistance, ref xValAwaysRises, ref xSessionHasDistanceLog, ref originalSessionHasDuplicateSamples,
                                        ref isGpsSession, ref minXVal, ref maxXVal, ref minOriginalTime, ref maxOriginalTime);
                                }
                            }
                            finally
                            {
                                if (lockTaken)
                                {
                                    Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                                }
                                session.SessionCloseLock.ExitReadLock();
                            }
                        }

                        datapointEmpty = datapoints != null && datapoints.Count != 0;
                        var session1 = SessionManager.SessionsMaster.Instance.GetSession(parent?.HostId, regionToUse.SessionName);

                        if (WholeSessionMode && !originalSessionHasDuplicateSamples && !xSessionHasDistanceLog
                            && (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time && xValAwaysRises && !session1.HasUnevenUTCTimeJumps
                                || xAxisChannel.Channel.ChannelName == "Elapsed time")
                            && isGpsSession)
                        {
                            quality = DataQuality.PerfectWithFrequentExtremePeaks;
                        }
                        else if (xValAwaysRises)
                        {
                            quality = DataQuality.Perfect;
                        }
                        else
                        {
                            if (xAxisChannel.Channel.StandardChannel != VBoxChannel.Time)
                            {
                                lineMode = LineMode.LinearWithDistinctLine;
                            }

                            quality = DataQuality.Good;
                        }

                        if (datapointEmpty && !isTheDeltaRegion && wholeSessionMode && !isRegionFromDeltaCalculation && xValAwaysRises)
                        {
                            if (!graphRegions.Any(c => c.RegionKey == regionToUse.Id.ToString()))
                            {
                                var xValMax = xAxisChannel.Channel.GetChannelValue(parent.GetRecordAt(regionToUse.SessionName, regionToUse.StartUtcTime.Value), xAxisChannel.Channel.DefinedByPlugin ? parent : null, false);
                                var xValMin = xAxisChannel.Channel.GetChannelValue(parent.GetRecordAt(regionToUse.SessionName, regionToUse.EndUtcTime.Value), xAxisChannel.Channel.DefinedByPlugin ? parent : null, false);
                                var ourRegion = new Melmevo.Charts.Region(regionToUse.SessionName, regionToUse.Id.ToString(), xValMax, xValMin, regionToUse.ColourForRegion, 0.3);
                                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                {
                                    lock (graphRegions) // required as another  BW might be updating this collection
                                    {
                                        if (!graphRegions.Any(c => c.RegionKey == ourRegion.RegionKey))
                                        {
                                            graphRegions.Add(ourRegion);
                                        }
                                    }
                                });
                            }
                            datapoints.Clear();
                        }
                    }

                    var mergeOrder = yAxisChannel.MergeOrder;
                    int indexToUse;
                    if (datapointEmpty && datapoints.Count == 0)
                    {
                        indexToUse = yAxisChannel.YAxisLastUsedOrder.HasValue ? yAxisChannel.YAxisLastUsedOrder.Value : 0;
                    }
                    else if (!yAxisChannel.YAxisOriginalOrder.HasValue && graphIndexToUseForChannelsDroppedFromOtherChart.HasValue)
                    {
                        yAxisChannel.YAxisOriginalOrder = channelsCount;
                        indexToUse = graphIndexToUseForChannelsDroppedFromOtherChart.Value;
                        mergeOrder = null;
                    }
                    else if (yAxisChannel.YAxisLastUsedOrder.HasValue) //The channels that are not in the mix but also not empty. 
                    {
                        indexToUse = yAxisChannel.YAxisLastUsedOrder.Value;
                    }
                    else
                    {
                        indexToUse = channelsCount;

                        foreach (var channel in ChannelsAvailableList.Where(c => c.YAxisLastUsedOrder.HasValue && c.YAxisLastUsedOrder.Value >= indexToUse))
                        {
                            channel.YAxisLastUsedOrder = channel.YAxisLastUsedOrder.Value + 1;
                        }
                    }

                    if (datapoints.Count == 1) //Make it empty, don't show a single point. 
                    {
                        datapoints.Clear();
                    }

                    if (dataSeriesAlreadyStored != null)
                    {
                        Helper.ApplicationCurrentDispatcher.Invoke(() =>
                        {
                            lock (graphData)
                            {
                                lock (graphRegions)
                                {
                                    lock (graphDataUsed)
                                    {
                                        dataSeriesAlreadyStored.ReplaceSmoothedGraphFor(datapoints, yAxisSmoothing);
                                        return;
                                    }
                                }
                            }
                        });

#if DEBUG
                        System.Diagnostics.Debug.WriteLine("\t" + yAxisChannel.Channel.Caption);
#endif
                        return;
                    }
#if DEBUG
                    System.Diagnostics.Debug.WriteLine(yAxisChannel.Channel.Caption + "-\t" + datapoints.Count.ToString());
#endif

                    var dataSeries = new GraphDataSeries(this.uniqueChartId, datapoints)
                    {
                        Sharp = chartSharpness,
                        LineMode = lineMode,
                        DataQuality = quality,
                        Linear = xValAwaysRises,
                        SeriesKey = srKey,
                        SeriesName = regionToUse.Caption,
                        SessionName = regionToUse.SessionName,
                        SessionOrder = Melmevo.Utilities.Extensions.IndexOf(this.parent.SessionInfoList, sci => sci.Label.StartsWith(regionToUse.SessionName)),
                        RegionCategory = regionToUse.Category,
                        RegionID = regionToUse.Id,
                        RegionOrder = regionToUse.Order,
                        XAxis = xAxisChannel,
                        YAxis = yAxisChannel,
                        YAxisSmoothed = yAxisSmoothing,
                        XAxisName = xAxisChannel.Channel.GraphCaption,
                        XAxisKey = xaxiskey,
                        YAxisName = yAxisChannel.Channel.GraphCaption + (yAxisSmoothing ? YAxisSmoothedSuffixCaption : string.Empty),
                        YAxisKey = yaxiskey,
                        XAxisMode = xAxisChannel.Channel.StandardChannel == VBoxChannel.Time || xAxisChannel.Channel.ChannelName == "Elapsed time"
                                    ? AxisMode.LowQualityNumeric
                                    : AxisMode.Numeric,
                        YAxisMode = yAxisChannel.Channel.StandardChannel == VBoxChannel.Time || yAxisChannel.Channel.ChannelName == "Elapsed time"
                                    ? AxisMode.LowQualityNumeric
                                    : AxisMode.Numeric,
                        GraphIndex = indexToUse,
                        MergeOrder = mergeOrder,
                        OriginalGraphIndex = yAxisChannel.YAxisOriginalOrder,
                        Color = color,
                        EmptyDataPoints = datapoints.Count == 0,
                        UsedJustForlegend = datapoints.Count == 0,
                        LegendText = yAxisChannel.Channel.GetChannelValueAsString((Melmevo.FileRoutines.Sample)null),
                        AggregateMode = regionToUse.AggregateMode
                    };

                    var xAxiseventPositions = (Dictionary<string, List<XAxisEventPosition>>)null;

                    foreach (var xAxisEvent in parent.XAxisEventMarks)
                    {
                        if (string.IsNullOrEmpty(xAxisEvent.SessionKey) || xAxisEvent.SessionKey == regionToUse.SessionName)
                        {
                            var positionOfThisEvent = -1.0D; //Negate this by default!
                            if (isTheDeltaRegion && WholeSessionMode)
                            {
                                if (xAxisEvent.XAxisValueInBaseUnit.HasValue && xAxisEvent.XAxisChannel != null && xAxisEvent.XAxisChannel.Equals(xAxisChannel.Channel.Channel)) //1st way.
                                {
                                    positionOfThisEvent = xAxisChannel.Channel.ConvertValueToCurrentUnit(xAxisEvent.XAxisValueInBaseUnit.Value);
                                }
                                else if (xAxisChannel.Channel.ChannelName == "Elapsed time" || xAxisChannel.Channel.ChannelName == "Distance" || parent.IsPluginDefinedLinearChannel(xAxisChannel.Channel.ChannelName, out var units)) //2nd way.
                                {
                                    var args = new PositionChangedEventArgs(regionToUse.SessionName, (double)xAxisEvent.EventTime, false, false);
                                    var correspondingRecord = parent.GetRecordAt(args);
                                    positionOfThisEvent = xAxisChannel.Channel.GetChannelValue(correspondingRecord, xAxisChannel.Channel.DefinedByPlugin ? parent : null, false);
                                }
                                else if (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time) //3rd way.
                                {
                                    positionOfThisEvent = (double)xAxisEvent.EventTime;
                                }
                            }
                            else if (!isTheDeltaRegion && !WholeSessionMode)
                            {
                                if (xAxisEvent.XAxisValueInBaseUnit.HasValue && xAxisEvent.XAxisChannel != null && xAxisEvent.XAxisChannel.Equals(xAxisChannel.Channel.Channel)) //1st way.
                                {
                                    positionOfThisEvent = xAxisChannel.Channel.ConvertValueToCurrentUnit(xAxisEvent.XAxisValueInBaseUnit.Value);
                                }
                                else if (regionToUse.StartUtcTime != null && regionToUse.EndUtcTime != null && (double)xAxisEvent.EventTime >= (double)regionToUse.StartUtcTime.Value && (double)xAxisEvent.EventTime <= (double?)regionToUse.EndUtcTime) //Check for overlap.
                                {
                                    if (xAxisChannel.Channel.ChannelName == "Elapsed time") // 2nd way.
                                    {
                                        positionOfThisEvent = (double)xAxisEvent.EventTime - (double)regionToUse.StartUtcTime.Value;
                                    }
                                    else if (xAxisChannel.Channel.ChannelName == "Distance" && regionToUse.StartDistance != null) //3rd way.
                                    {
                                        var args = new Melmevo.VBOXTestSuite.PluginBase.PositionChangedEventArgs(regionToUse.SessionName, (double)xAxisEvent.EventTime, false, false);
                                        var correspondingRecord = parent.GetRecordAt(args);
                                        positionOfThisEvent = xAxisChannel.Channel.GetChannelValue(correspondingRecord, null, false) - (double)regionToUse.StartDistance.Value;

                                    }
                                    else if (parent.IsPluginDefinedLinearChannel(xAxisChannel.Channel.ChannelName, out var units)) //4th way.
                                    {
                                        if (regionToUse.StartUtcTime != null)
                                        {
                                            var args1 = new PositionChangedEventArgs(regionToUse.SessionName, (double)xAxisEvent.EventTime, false, false);
                                            var correspondingRecord1 = parent.GetRecordAt(args1);
                                            var correspondingRecord2 = parent.GetRecordAt(regionToUse.SessionName, regionToUse.StartUtcTime.Value);
                                            positionOfThisEvent = xAxisChannel.Channel.GetChannelValue(correspondingRecord1, parent, false) - xAxisChannel.Channel.GetChannelValue(correspondingRecord2, parent, false);
                                        }
                                    }
                                    else if (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time) //5th way.
                                    {
                                        positionOfThisEvent = (double)xAxisEvent.EventTime;
                                    }
                                }
                            }
                            if (positionOfThisEvent >= 0)
                            {
                                if (xAxiseventPositions == null)
                                {
                                    xAxiseventPositions = new Dictionary<string, List<XAxisEventPosition>>();
                                }
                                List<XAxisEventPosition> seriesEventPositions;
                                if (!xAxiseventPositions.ContainsKey(dataSeries.SeriesKey))
                                {
                                    seriesEventPositions = new List<XAxisEventPosition>();
                                    xAxiseventPositions.Add(dataSeries.SeriesKey, seriesEventPositions);
                                }
                                else
                                {
                                    seriesEventPositions = xAxiseventPositions[dataSeries.SeriesKey];
                                }
                                seriesEventPositions.Add(new XAxisEventPosition
                                {
                                    EventMarkID = xAxisEvent.Id,
                                    TieWithDataSeriesColour = xAxisEvent.BindItWithSessionOrRegionColour,
                                    Label = xAxisEvent.Label,
                                    Position = positionOfThisEvent,
                                    AlwaysShowLabel = xAxisEvent.AlwaysShowLabel,
                                    ImageInsteadOfLabel = xAxisEvent.ImageInsteadOfLabel,
                                    ImageClickCallBack = xAxisEvent.ImageClickCallBack
                                });
                            }
                        }
                    }

                    Helper.ApplicationCurrentDispatcher.Invoke(() =>
                    {
                        lock (graphData)
                        {
                            lock (graphRegions)
                            {
                                lock (graphDataUsed)
                                {
                                    if (graphDataUsed is ObservableRangeCollection<IDataSeries>) //false for whole session mode delta. true means only for graph's datamodel
                                    {
                                        graphDataUsed.Add(dataSeries);
                                    }
                                    var data = graphData;
                                    graphData = null;
                                    Melmevo.Utilities.Extensions.Raise(this.PropertyChanged, this, nameof(GraphData), false);
                                    graphData = data;
                                    Melmevo.Utilities.Extensions.Raise(this.PropertyChanged, this, nameof(GraphData), false);
                                }
                            }
                        }
                        this.xAxisEventPositionsCache = xAxiseventPositions;
                    });

                    if (!this.dataseriesMinValue.ContainsKey(dataSeries.SeriesKey))
                    {
                        this.dataseriesMinValue.Add(dataSeries.SeriesKey, minXVal);
                    }
                    else if (minXVal < this.dataseriesMinValue[dataSeries.SeriesKey])
                    {
                        this.dataseriesMinValue[dataSeries.SeriesKey] = minXVal;
                    }

                    if (!this.dataseriesMaxValue.ContainsKey(dataSeries.SeriesKey))
                    {
                        this.dataseriesMaxValue.Add(dataSeries.SeriesKey, maxXVal);
                    }
                    else if (maxXVal > this.dataseriesMaxValue[dataSeries.SeriesKey])
                    {
                        this.dataseriesMaxValue[dataSeries.SeriesKey] = maxXVal;
                    }

                    if (ShowAverageGraphOnly)
                    {
                        if (regionToUse.AggregateMode != null)
                        {
                            graphData = new ObservableRangeCollection<IDataSeries>(graphDataUsed.Cast<GraphDataSeries>().Where(c => c.AggregateMode == RegionAggregate.Average));
                                Melmevo.Utilities.Extensions.Raise(this.PropertyChanged, this, nameof(GraphData), false);
                        }
                    }
                    RefreshMeasurementWindowIfExists();
                    if (!dataSeries.EmptyDataPoints)
                    {
                        Helper.ApplicationCurrentDispatcher.Invoke(() =>
                        {
                            parent.DeltaSessionsCalculated(SelectedDeltaChannel);
                        });
                    }
                }
            }
            finally
            {
                graphDrawConcurrecyController.Release();
                Loading = false;
            }
        }
        #endregion Methods

    }
}
