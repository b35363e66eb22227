using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Melmevo.Charts;
using Melmevo.DataSource;
using Melmevo.DataTypes.Win;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph;

public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
{
    /// <summary>
    /// Gets the graph points to be used by the supplied Yaxis, for the exisiting region information
    /// </summary>
    /// <param name="regionToUse">The region to get the points for.</param>
    /// <param name="yAxisChannel">The Y axis channel.</param>
    /// <param name="xAxisChannel">The X axis channel.</param>
    /// <returns>A list of <see cref="GraphDataPoint"/>s or null if they haven't yet been calculated.</returns>
    internal IEnumerable<GraphDataPoint> GetGraphPoints(Region regionToUse, AxisChannel yAxisChannel, AxisChannel xAxisChannel = null)
    {
        List<GraphDataPoint> results = null;

        if (xAxisChannel == null)
        {
            // When no X channel is passed, the first channel marked for the X axis is used; with
            // none marked there is nothing to plot and null is returned.
            xAxisChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis);
            if (xAxisChannel == null)
            {
                return results;
            }
        }

        // A region with an empty Guid is the test region itself and is keyed by session name, so
        // all caches match on that name instead of an id.
        string srKey = regionToUse.Id.Equals(Guid.Empty) ? regionToUse.SessionName : regionToUse.Id.ToString();
        string xaxiskey = xAxisChannel.Channel.UniqueChannelKeyIncludingGroupId;

        bool useSmoothedData = parent.SmoothingInformation.Any(c => c.Channel.Equals(yAxisChannel.Channel) && c.SmoothLevel != 0);
        // Smoothed and raw points for the same channel get different Y keys, so a cached raw
        // series is never returned where smoothed data is wanted.
        string yaxiskey = yAxisChannel.Channel.UniqueChannelKeyIncludingGroupId + (useSmoothedData ? YAxisSmoothedSuffixKey : string.Empty);
        bool isTestRegion = regionToUse.Id.Equals(Guid.Empty);

        //Have we already got the graph point as the graph point was calculate - ahead of time to advance the graph gneration.
        GraphDataSeries temp = graphDataUsed.Cast<GraphDataSeries>().FirstOrDefault(c => c.SeriesKey == srKey && c.XAxisKey == (xaxiskey) && c.YAxisKey == yaxiskey);
        // A cached series with no data points is passed over here, so the points are built or
        // looked up again rather than returning an empty plot.
        if (temp != null && temp.EmptyDataPoints == false)
        {
            return temp.Data.Cast<GraphDataPoint>();
        }

        // Have we already got the graph points calulated silently previously. Has this been generated as a thread was busy.
        temp = silentgraphDataUsedForMeasurementOnly.Cast<GraphDataSeries>().FirstOrDefault(c => c.SeriesKey == srKey && c.XAxisKey == (xaxiskey) && c.YAxisKey == yaxiskey);
        // Unlike the check above, a silently stored series is returned even when it is empty.
        if (temp != null)
        {
            return temp.Data.Cast<GraphDataPoint>();
        }

        //No so do we generate the points and use them or store them and show that a thread/calutation is already running to generate this data.

        //And if we are not so are we graphing the test or a Session (if we are in time mode we much only be a session.
        bool done = false;

        #region Calculate     

        if (regionToUse.AggregateMode != null)
        {
            // Averaging needs other plotted series to average over; in whole-session mode or
            // against UTC time, results stays null.
            if (graphDataUsed.Where(c => !c.UsedJustForlegend).Count() != 0 && !wholeSessionMode && xAxisChannel.Channel.StandardChannel != VBoxChannel.Time)
            {
                if (regionToUse.AggregateMode.Value == RegionAggregate.Average)
                {
                    List<List<GraphDataPoint>> dataToBeUsed = graphDataUsed.Cast<GraphDataSeries>().Where(d => d.YAxis.Channel.Equals(yAxisChannel.Channel) && d.SessionName == regionToUse.SessionName && d.RegionCategory == regionToUse.Category && d.IsAdditionalDataseriesForTestRegion == false).Select(c => c.Data.Cast<GraphDataPoint>().ToList()).ToList();
                    // The average is treated as linear only when every plotted series is linear.
                    var isLinear = graphDataUsed.Cast<GraphDataSeries>().All(c => c.Linear);

                    results = GetAverageGraph(dataToBeUsed, isLinear);
                }
            }
        }

        #endregion

        #region Non Aggregate
        else
        {
            results = new List<GraphDataPoint>();
            #region to whole session check
            // In whole-session mode only the test region is graphed; other regions get an empty
            // list.
            if (isTestRegion == false && wholeSessionMode) // whole session mode only use for speed/dist by time.
            {
                return results; // dont create whole session comparison graphs for non speed/dist by time channels.
            }
            #endregion

            if (done == false)
            {
                double lastaddedXvalue = double.MinValue;
                TimeSeconds? selectedRegionStartTime = regionToUse.StartUtcTime;
                TimeSeconds? selectedRegionEndTime = regionToUse.EndUtcTime;

                SessionChannelInfo info = SessionsMaster.Instance.GetSession(parent?.HostId, regionToUse.SessionName).GetSessionChannelInfo(yAxisChannel.Channel.Channel, parent);
                if (info == null)
                {
                    return results;
                }

                bool lockTaken = false;
                // While a session is still loading in online mode, samples may be added
                // concurrently, so reads take the sample lock, waiting up to 5 seconds.
                if (parent != null && parent.IsInOnlineMode && parent.IsSessionLoading)
                {
                    lockTaken = Monitor.TryEnter(PluginViewModelBase.SampleCollectionLocker, 5000);
                }

                try
                {
                    foreach (var session in SessionsMaster.Instance.GetSession(parent?.HostId, regionToUse.SessionName).GetRecordsInRangeAgainstPrimaryChannel(yAxisChannel.Channel, new List<ChannelInfo> { xAxisChannel.Channel }, parent, selectedRegionStartTime, selectedRegionEndTime))
                    {
                        // lastaddedXvalue starts at double.MinValue and is passed by ref so each
                        // call sees the X value of the last point added.
                        AddDataPoint(regionToUse.SessionName, results, session, session.GetUtcTimeIncludingDay(), xAxisChannel, yAxisChannel, isTestRegion, selectedRegionStartTime, regionToUse.StartDistance, parent.SessionInfos[regionToUse.SessionName].Session.MinimumTimeInterval, useSmoothedData, ref lastaddedXvalue);
                    }
                }
                finally
                {
                    // The lock is released only if TryEnter actually acquired it.
                    if (lockTaken)
                    {
                        Monitor.Exit(PluginViewModelBase.SampleCollectionLocker);
                    }
                }
            }

        }
        #endregion

        //Add tthis here already as it will be added to the obs collection in an ui safe manner when the plot is generated.
        if (results != null)
        {
            silentgraphDataUsedForMeasurementOnly.Add(new GraphDataSeries(uniqueChartId, results) { SeriesKey = srKey, XAxisKey = xaxiskey, YAxisKey = yaxiskey, SessionName = regionToUse.SessionName });
        }

        return results;
    }
}
