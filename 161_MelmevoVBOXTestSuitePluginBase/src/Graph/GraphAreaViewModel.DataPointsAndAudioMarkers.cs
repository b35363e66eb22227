/*
 * Turns session samples into chart points and adds extra drawings to the chart series.
 * AddDataPoint is called once per sample and feeds ref accumulators (previous values, ranges and
 * quality flags) that the caller owns across the whole series. When a single region is drawn
 * rather than the whole session, AddDataPoint shifts linear channels so the region starts at zero.
 * GetAdditionalDataSeriesForTestRegion and DrawAudioMarkers attach threshold lines, extra series
 * and speaker-icon markers, and they change WPF-bound collections through the application
 * dispatcher. The file also builds the graph's context menu, routes colour-change messages and
 * releases callbacks on Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.SessionManager;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph;

public partial class GraphAreaViewModel : INotifyPropertyChanged, IChartVM, IDynamicDetailedLegendSupportingChart, IDisposable
{
    #region private methods

    /// <summary>
    /// Converts one sample into at most one GraphDataPoint, appended to datapoints, and updates the
    /// ref accumulators for later samples. A prevXVal of double.MinValue means there is no previous
    /// sample, so the interval check is skipped for the first point. A NaN x adds no point but
    /// still becomes prevXVal.
    /// </summary>
    private void AddDataPoint(string sessionKey, List<GraphDataPoint> datapoints, ChannelsRecord sample, double utcTimeOfSample,
        AxisChannel xAxisChannel, AxisChannel yAxisChannel, bool currentDrawingRegionIsSession, double? regionStartTimeIncludingDay, double? regionStartDistanceInMetre, double MinimumTimeIntervalOfSession, bool yAxisSmoothed,
        ref double prevXVal, ref double prevYVal, ref bool xValAwaysRises, ref bool yValRepeatsInSomePlaces, ref bool yHavingNanValues,
        ref bool lograteAndSampleRateMatching, ref double minXVal, ref double maxXVal, ref double minYVal, ref double maxYVal)
    {
        double xVal;
        // A Time x axis takes the sample's UTC time including the day rather than a channel value.
        if (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time)
        {
            xVal = sample.GetUtcTimeIncludingDay();
        }
        else
        {
            // The plugin owner (parent) is passed only for plugin-defined channels so that it can
            // compute their values; built-in channels get null.
            xVal = xAxisChannel.Channel.GetChannelValue(sample, xAxisChannel.Channel.DefinedByPlugin ? parent : null);
        }
        // Elapsed time in region mode is measured from the region start, so
        // regionStartTimeIncludingDay must be set here. Example: a region start of 3600.0 and a
        // sample at 3612.5 give an x of 12.5.
        if (!currentDrawingRegionIsSession && !wholeSessionMode && xAxisChannel.Channel.ChannelName == "Elapsed time")
        {
            xVal = utcTimeOfSample - regionStartTimeIncludingDay.Value;
        }
        else if (!currentDrawingRegionIsSession && !wholeSessionMode && xAxisChannel.Channel.ChannelName == "Distance")
        {
            // The region's start distance is stored in metres and is converted to the user's
            // distance unit before it is subtracted, so the region starts at zero distance.
            xVal -= CommonFunctions.Instance.ConvertToUserUnit(regionStartDistanceInMetre.Value, ParameterUnitType.Distance);
        }
        else if (!currentDrawingRegionIsSession && !wholeSessionMode && parent.IsPluginDefinedLinearChannel(xAxisChannel.Channel.ChannelName, out ParameterUnitType parameterUnitType) && regionStartTimeIncludingDay != null)
        {
            var recordAtStartTimeOfRegion = parent.GetRecordAt(sessionKey, (TimeSeconds)regionStartTimeIncludingDay.Value, VBoxChannel.None);
            xVal -= CommonFunctions.Instance.ConvertToUserUnit(xAxisChannel.Channel.GetChannelValue(recordAtStartTimeOfRegion, xAxisChannel.Channel.DefinedByPlugin ? parent : null), parameterUnitType);
        }

        // The flag only ever changes from true to false, so one backwards step marks the whole
        // series as not monotonic.
        if (xValAwaysRises && xVal < prevXVal)
        {
            xValAwaysRises = false;
        }

        // A NaN minimum interval makes the log-rate comparison meaningless, so the flag is cleared
        // and stays cleared.
        if (lograteAndSampleRateMatching && double.IsNaN(MinimumTimeIntervalOfSession))
        {
            lograteAndSampleRateMatching = false;
        }

        if (lograteAndSampleRateMatching && prevXVal != double.MinValue)
        {
            if (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time || xAxisChannel.Channel.ChannelName == "Elapsed time")
            {
                // The gap between consecutive x values must be a whole multiple of the session's
                // minimum interval. Example: an interval of 0.1, a previous x of 10.0 and an x of
                // 10.3 give a ratio of 3.0, so the flag is kept. An x of 10.35 gives 3.5 and
                // clears it. Rounding to 3 decimals absorbs floating error such as 2.9999999.
                double intervalRatio = Math.Round((xVal - prevXVal) / MinimumTimeIntervalOfSession, 3);
                if (intervalRatio - Math.Round(intervalRatio) != 0)
                {
                    lograteAndSampleRateMatching = false;
                }
            }
        }

        if (xVal < minXVal)
        {
            minXVal = xVal;
        }
        if (xVal > maxXVal)
        {
            maxXVal = xVal;
        }
        // prevXVal is updated before y is validated, so a sample whose y is rejected still counts
        // for the monotonic and interval checks.
        prevXVal = xVal;

        // Samples with a NaN x are dropped without setting yHavingNanValues.
        if (!double.IsNaN(xVal))
        {
            double yVal;
            if (yAxisChannel.Channel.StandardChannel == VBoxChannel.Time)
            {
                yVal = sample.GetUtcTimeIncludingDay();
            }
            else
            {
                // Smoothed values are requested through parent even for built-in channels, so
                // parent is passed whenever smoothing is on.
                yVal = yAxisChannel.Channel.GetChannelValue(sample, yAxisChannel.Channel.DefinedByPlugin || yAxisSmoothed ? parent : null, yAxisSmoothed);
            }
            // IsInfinity already covers negative infinity. The validity test runs both before and
            // after the region offset, because the subtraction can itself produce NaN or infinity.
            if (!double.IsNaN(yVal) && !double.IsInfinity(yVal) && !double.IsNegativeInfinity(yVal))
            {
                // The y axis gets the same region rebasing as the x axis.
                if (!currentDrawingRegionIsSession && !wholeSessionMode && yAxisChannel.Channel.ChannelName == "Elapsed time")
                {
                    yVal = utcTimeOfSample - regionStartTimeIncludingDay.Value;
                }
                else if (!currentDrawingRegionIsSession && !wholeSessionMode && yAxisChannel.Channel.ChannelName == "Distance")
                {
                    yVal -= CommonFunctions.Instance.ConvertToUserUnit(regionStartDistanceInMetre.Value, ParameterUnitType.Distance);
                }
                else if (!currentDrawingRegionIsSession && !wholeSessionMode && parent.IsPluginDefinedLinearChannel(yAxisChannel.Channel.ChannelName, out ParameterUnitType parameterUnitType) && regionStartTimeIncludingDay != null)
                {
                    var recordAtStartTimeOfRegion = parent.GetRecordAt(sessionKey, (TimeSeconds)regionStartTimeIncludingDay.Value, VBoxChannel.None);
                    yVal -= CommonFunctions.Instance.ConvertToUserUnit(yAxisChannel.Channel.GetChannelValue(recordAtStartTimeOfRegion, yAxisChannel.Channel.DefinedByPlugin ? parent : null), parameterUnitType);
                }
                if (!double.IsNaN(yVal) && !double.IsInfinity(yVal) && !double.IsNegativeInfinity(yVal))
                {
                    // Only non-zero repeats set the flag. prevYVal changes only for accepted
                    // points, so the comparison is always with the last plotted y.
                    if (!yValRepeatsInSomePlaces && yVal == prevYVal && prevYVal != 0)
                    {
                        yValRepeatsInSomePlaces = true;
                    }
                    prevYVal = yVal;
                    datapoints.Add(new GraphDataPoint(xVal, yVal));
                    // The y range covers only plotted points, so rejected NaN or infinite values
                    // never widen it.
                    if (yVal > maxYVal)
                    {
                        maxYVal = yVal;
                    }
                    if (yVal < minYVal)
                    {
                        minYVal = yVal;
                    }
                }
                else
                {
                    // A y that became invalid after the region offset is reported the same way as
                    // one that was invalid when read.
                    yHavingNanValues = true;
                }
            }
            else
            {
                yHavingNanValues = true;
            }
        }
    }

    /// <summary>
    /// Returns extra series for a region series in a multiple-runs test, and adds threshold lines
    /// directly to the passed series as a side effect. It applies only when the series has a region
    /// ID, whole-session mode is off and the parent is a MultipleRunsTestViewModel. Otherwise it
    /// returns an empty list with suppression false.
    /// </summary>
    private List<GraphDataSeries> GetAdditionalDataSeriesForTestRegion(GraphDataSeries dataseries, out bool suppressDefaultChannelValueDrawing)
    {
        var result = new List<GraphDataSeries>();
        suppressDefaultChannelValueDrawing = false;
        if (!dataseries.RegionID.Equals(Guid.Empty) && !WholeSessionMode && parent is MultipleRunsTestViewModel mrtvm)
        {
            // The region ID of the series is matched against the result item Ids of the currently
            // selected grid session.
            TestRunResultBase testRunResult = mrtvm.SelectedGridSession?.ResultItems.Find(c => dataseries.RegionID.Equals(c.Id));
            if (testRunResult != null)
            {
                // The test result decides which drawings apply to this x/y channel pair and
                // whether the ordinary channel trace should be suppressed.
                var additionalChannelDrawing = testRunResult.AdditionalChartDrawings(dataseries.XAxis.Channel.Channel, dataseries.YAxis.Channel.Channel, out suppressDefaultChannelValueDrawing);
                if (additionalChannelDrawing != null)
                {
                    // Each drawing is checked in a fixed order. An XVal gives a vertical line,
                    // otherwise a YVal gives a horizontal line, otherwise Points give a new
                    // series. An item carrying both XVal and YVal therefore yields only a vertical
                    // line.
                    foreach (var thresholdLineOrDataPoint in additionalChannelDrawing)
                    {
                        if (thresholdLineOrDataPoint.XVal != null)
                        {
                            dataseries.VerticalThresholdLines.Add(new GraphThresholdLine(string.Empty, GraphThresholdLineType.DisplayThresholdLine,
                            thresholdLineOrDataPoint.XVal.Value, thresholdLineOrDataPoint.Color.Value, thresholdLineOrDataPoint.AlwaysShowLabel, thresholdLineOrDataPoint.Label, false,
                            thresholdLineOrDataPoint.ImageInsteadOfLabel,
                            thresholdLineOrDataPoint.ImageClickCallBack)
                            { Thickness = 2 });
                        }
                        else if (thresholdLineOrDataPoint.YVal != null)
                        {
                            dataseries.ThresholdLines.Add(new GraphThresholdLine(string.Empty, GraphThresholdLineType.DisplayThresholdLine,
                            thresholdLineOrDataPoint.YVal.Value, thresholdLineOrDataPoint.Color.Value, thresholdLineOrDataPoint.AlwaysShowLabel, thresholdLineOrDataPoint.Label, false,
                            thresholdLineOrDataPoint.ImageInsteadOfLabel,
                            thresholdLineOrDataPoint.ImageClickCallBack)
                            { Thickness = 2 });
                        }
                        else if (thresholdLineOrDataPoint.Points != null)
                        {
                            var dataQuality = thresholdLineOrDataPoint.GetDataQuality();
                            // The new series copies identity, axes, ranges and merge order from
                            // the region series so that it is drawn on the same graph and scale.
                            // Its colour and line mode fall back to the region series when the
                            // drawing gives none. It is hidden from the legend and marked as
                            // additional, and it counts as linear only when its data quality is
                            // not the default value.
                            var graphDataSeries = new GraphDataSeries(uniqueChartId, thresholdLineOrDataPoint.Points)
                            {
                                Sharp = chartSharpness,
                                LineMode = thresholdLineOrDataPoint.LineMode != null ? thresholdLineOrDataPoint.LineMode.GetValueOrDefault() : dataseries.LineMode,
                                DataQuality = dataQuality,
                                Linear = dataQuality != default(DataQuality),
                                SeriesKey = dataseries.SeriesKey,
                                SeriesName = dataseries.SessionName,
                                SessionName = dataseries.SessionName,
                                SessionOrder = dataseries.SessionOrder,
                                RegionID = dataseries.RegionID,
                                RegionCategory = dataseries.RegionCategory,
                                RegionOrder = dataseries.RegionOrder,
                                XAxis = dataseries.XAxis,
                                YAxis = dataseries.YAxis,
                                XAxisName = dataseries.XAxisName,
                                XAxisKey = dataseries.XAxisKey,
                                YAxisName = dataseries.YAxisName,
                                YAxisKey = dataseries.YAxisKey,
                                XAxisMode = dataseries.XAxis.Channel.StandardChannel == VBoxChannel.Time || dataseries.XAxis.Channel.ChannelName == "Elapsed time" ?
                                    AxisMode.TimeDateAxis : AxisMode.DoubleAxis,
                                YAxisMode = dataseries.YAxis.Channel.StandardChannel == VBoxChannel.Time || dataseries.YAxis.Channel.ChannelName == "Elapsed time" ?
                                    AxisMode.TimeDateAxis : AxisMode.DoubleAxis,
                                GraphIndex = dataseries.GraphIndex,
                                OriginalGraphIndex = dataseries.OriginalGraphIndex,
                                Color = thresholdLineOrDataPoint.Color != null ? thresholdLineOrDataPoint.Color.GetValueOrDefault() : dataseries.Color,
                                EmptyDataPoints = false,
                                UsedJustForlegend = false,
                                IsHiddenFromLegend = true,
                                LegendText = null,
                                AggregateMode = null,
                                DisplayedRangeY = dataseries.DisplayedRangeY,
                                DefaultRangeY = dataseries.DefaultRangeY,
                                MergeOrder = dataseries.MergeOrder,
                                IsAdditionalDataseriesForTestRegion = true
                            };
                            // Only point drawings are returned, because threshold lines were
                            // already added to the existing series.
                            result.Add(graphDataSeries);
                        }
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Recomputes the trigger-channel magnification for every series that has trigger channels.
    /// </summary>
    private void RefreshTriggerChannelMagnification()
    {
        var brakeTriggerDataSeries = graphData.Cast<GraphDataSeries>().Where(d => d.TriggerChannels.Count > 0).ToList();
        if (brakeTriggerDataSeries.Count != 0)
        {
            // Invoke blocks the caller until the dispatcher runs the work at ContextIdle priority,
            // which comes after higher-priority work such as layout and rendering.
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                brakeTriggerDataSeries.ForEach(c =>
                {
                    // Each trigger series receives every series on the same graph index, itself
                    // included, as the context for magnification.
                    var dataSeriesCollection = new DataSeriesCollection();
                    dataSeriesCollection.AddRange(graphData.Cast<IDataSeries>().Where(d => d.GraphIndex == c.GraphIndex));
                    c.MagnifyTriggerChannels(dataSeriesCollection);
                });
            },System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
    }

    /// <summary>
    /// Colour-change messages reach every registered chart, so only messages carrying this chart's
    /// ID are handled.
    /// </summary>
    private void dataSeries_ColourChanged(object o, Messages.GraphDataSeriesColourChangedByHostApplicationMessage message)
    {
        if (UniqueChartID.Equals(message.ChartId))
            ColourChanged(message.EventArgs);
    }

    /// <summary>
    /// Builds the graph-specific context menu. It has one auto-scale entry when the mouse is over
    /// at least one series that has a y-axis name, and it is empty otherwise.
    /// </summary>
    internal List<MenuItem> GetGraphSpecificContextMenuItems()
    {
        List<MenuItem> menu = new List<MenuItem>();
        var mouseOverDs = GraphData?.Where(c => c.IsMouseOver).ToList();
        if (mouseOverDs != null && mouseOverDs.Count > 0)
        {
            string axisName = string.Empty;
            // Axis names are joined in merge order, with a missing order treated as 0. For
            // example, "Speed" and "Height" give "Speed, Height " followed by a trailing comma,
            // and the next line trims that trailing ", ".
            foreach (var item in mouseOverDs.OrderBy(c => c.MergeOrder ?? 0))
            {
                if (!string.IsNullOrEmpty(item.YAxisName))
                {
                    axisName += item.YAxisName + ", ";
                }
            }
            if (!string.IsNullOrEmpty(axisName)) { axisName = axisName.Substring(0, axisName.Length - 2); }
            if (!string.IsNullOrEmpty(axisName))
            {
                // The command parameter is the graph index of the first series under the mouse,
                // taken in the unsorted order, so the auto-scale applies to that graph.
                var scaleChartMenu = new MenuItem
                {
                    Icon = new Image { Width = 16, Height = 16, Source = new BitmapImage(new Uri(@"/Melmevo.VBOXTestSuite.PluginBase;component/Images/GraphScaleY16.png", UriKind.Relative)) },
                    Command = AutoScaleCommand,
                    CommandParameter = mouseOverDs[0].GraphIndex,
                    Header = string.Format(Properties.Resources.AutoScaleChartCommandCaption, axisName)
                };

                menu.Add(scaleChartMenu);
            }
        }
        return menu;
    }

    /// <summary>
    /// Runs the control's dispose callback first, while it is still set, and then stops receiving
    /// messenger messages. It then clears the stored delegates so that this view model no longer
    /// holds references to the view.
    /// </summary>
    public void Dispose()
    {
        DisposeControl?.Invoke();

        WeakReferenceMessenger.Default.UnregisterAll(this);

        RefreshContextMenuAction = null;
        DisposeControl = null;
        legendClickedAction = null;
        ZoomInAction = null;
        ZoomOutAction = null;
        ZoomResetAction = null;
        GetSnapShotImage = null;
        onMouseDownOnMainWindow = null;
    }

    /// <summary>
    /// Rebuilds the audio-tag markers, either on every used series or only on dataseriesAdded when
    /// one is given. Markers are drawn only for linear x axes (Time, Elapsed time, Distance or a
    /// plugin-defined linear channel). Existing audio-tag lines are removed first, then one line is
    /// added for each tag in each matching region.
    /// </summary>
    private void DrawAudioMarkers(GraphDataSeries dataseriesAdded = null)
    {
        var xAxisChannel = ChannelsAvailableList.FirstOrDefault(c => c.SelectedForXAxis == true);

        if (xAxisChannel != null && !emptyGraph)
        {
            if (graphDataUsed != null || dataseriesAdded != null)
            {
                //Drawing Audio Marker
                if (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time ||
                    xAxisChannel.Channel.ChannelName == "Elapsed time" ||
                    xAxisChannel.Channel.ChannelName == "Distance" ||
                    parent.IsPluginDefinedLinearChannel(xAxisChannel.Channel.ChannelName, out ParameterUnitType parameterUnitType))
                {
                    // With a single added series, removal and placement are limited to that
                    // series, and markers on the other series stay as they are.
                    List<IDataSeries> dataseries;
                    if (dataseriesAdded == null)
                    {
                        dataseries = graphDataUsed.ToList();
                    }
                    else
                    {
                        dataseries = new List<IDataSeries>();
                        dataseries.Add(dataseriesAdded);
                    }

                    foreach (var ds in dataseries)
                    {
                        //Removing audiomarkers
                        GraphThresholdLine existingAudioMarker = ds.VerticalThresholdLines.Cast<GraphThresholdLine>().FirstOrDefault(c => c.LineType == GraphThresholdLineType.AudioTag);
                        // Lines are removed one at a time on the dispatcher, and the query is
                        // repeated until no audio-tag line is left on the series.
                        while (existingAudioMarker is not null)
                        {
                            Helper.ApplicationCurrentDispatcher.Invoke(() =>
                            {
                                ds.VerticalThresholdLines.Remove(existingAudioMarker);
                            });
                            existingAudioMarker = ds.VerticalThresholdLines.Cast<GraphThresholdLine>().FirstOrDefault(c => c.LineType == GraphThresholdLineType.AudioTag);
                        }
                    }

                    // Each tag is a pair. Item2 is the tag's UTC time and places the marker, and
                    // Item1 goes into the key of each new line.
                    for (int i = 0; i < SessionInfos.Count; i++)
                    {
                        var session = SessionInfos[i];
                        if (session.Session.AudioTags != null)
                        {
                            var newLines = new Dictionary<IDataSeries, List<GraphThresholdLine>>();
                            foreach (var timeForMarker in session.Session.AudioTags)
                            {
                                #region get all the correspoinding regions
                                List<Region> correspondingRegions = new List<Region>();
                                if (WholeSessionMode)
                                {
                                    //adding null refers that it is rregardless of region
                                    correspondingRegions.Add(null);
                                }
                                else
                                {
                                    // A tag belongs to every region whose start and end are both
                                    // set and whose range contains the tag time, with both ends
                                    // inclusive. A tag in overlapping regions gets one marker per
                                    // region, and a tag outside all regions gets none.
                                    correspondingRegions.AddRange(session.Regions.Where(c =>
                                    (c.StartUtcTime != null && c.StartUtcTime <= timeForMarker.Item2)
                                    && (c.EndUtcTime != null && c.EndUtcTime >= timeForMarker.Item2)));
                                }

                                #endregion

                                foreach (var correspondingregion in correspondingRegions)
                                {
                                    IDataSeries currentDataseries = null;
                                    if (correspondingregion == null)
                                    {
                                        // In whole-session mode the null region selects the first
                                        // series of the session regardless of region.
                                        currentDataseries = dataseries.Cast<GraphDataSeries>().FirstOrDefault(c => c.SessionName == session.SessionKey);
                                    }
                                    else
                                    {
                                        currentDataseries = dataseries.Cast<GraphDataSeries>().FirstOrDefault(c => c.SessionName == session.SessionKey && c.RegionID.Equals(correspondingregion.Id));
                                    }
                                    if (currentDataseries != null)
                                    {
                                        // The marker's x position is worked out in the same
                                        // coordinates that AddDataPoint uses for the current
                                        // x-axis kind. It stays null, and no marker is drawn, when
                                        // the record or the value is unavailable.
                                        double? markerVal = null;
                                        if (xAxisChannel.Channel.StandardChannel == VBoxChannel.Time)
                                        {
                                            markerVal = timeForMarker.Item2;
                                        }
                                        else if (xAxisChannel.Channel.ChannelName == "Elapsed time")
                                        {
                                            if (correspondingregion != null)
                                            {
                                                // Example: a tag at 3650.0 in a region starting at
                                                // 3600.0 gives a marker at 50.0 seconds.
                                                markerVal = timeForMarker.Item2 - correspondingregion.StartUtcTime;
                                            }
                                            else
                                            {
                                                // Without a region, the record at the tag time
                                                // supplies the session's own Elapsed time channel
                                                // value.
                                                var ca = parent.GetRecordAt(new PositionChangedEventArgs(session.SessionKey, timeForMarker.Item2, false, false), false, VBoxChannel.None);
                                                if (ca != null)
                                                {
                                                    markerVal = ca.GetChannelValue(xAxisChannel.Channel.ChannelName);
                                                }
                                            }
                                        }
                                        else if (xAxisChannel.Channel.ChannelName == "Distance")
                                        {
                                            var ca = parent.GetRecordAt(new PositionChangedEventArgs(session.SessionKey, timeForMarker.Item2, false, false), false, VBoxChannel.None);
                                            if (ca != null)
                                            {
                                                var distance = ca.GetChannelValue("Distance");
                                                if (distance != null)
                                                {
                                                    if (correspondingregion != null)
                                                    {
                                                        markerVal = distance.Value - correspondingregion.StartDistance;
                                                    }
                                                    else
                                                    {
                                                        markerVal = distance.Value;
                                                    }
                                                    // The distance, rebased to the region start when a
                                                    // region applies, is converted to the user unit,
                                                    // just as it is for the plotted points.
                                                    markerVal = CommonFunctions.Instance.ConvertToUserUnit(markerVal.Value, ParameterUnitType.Distance);
                                                }
                                            }
                                        }
                                        else if (parent.IsPluginDefinedLinearChannel(xAxisChannel.Channel.ChannelName, out parameterUnitType))
                                        {
                                            var ca = parent.GetRecordAt(new PositionChangedEventArgs(session.SessionKey, timeForMarker.Item2, false, false), false, VBoxChannel.None);
                                            if (ca != null)
                                            {
                                                var val = ca.GetChannelValue(xAxisChannel.Channel.ChannelName, parent);
                                                if (val == null)
                                                {
                                                    // A missing channel value skips only this region,
                                                    // and the loop moves on to the next one.
                                                    continue;
                                                }
                                                var intVal = val.Value;
                                                if (correspondingregion != null)
                                                {
                                                    // The plugin channel value at the region start is
                                                    // subtracted so that the marker lines up with the
                                                    // rebased points.
                                                    var recordAtStartTimeOfRegion = parent.GetRecordAt(session.SessionKey, correspondingregion.StartUtcTime.Value, VBoxChannel.None);
                                                    intVal -= recordAtStartTimeOfRegion.GetChannelValue(xAxisChannel.Channel.ChannelName, parent).Value;
                                                }
                                                markerVal = CommonFunctions.Instance.ConvertToUserUnit(intVal, parameterUnitType);
                                            }
                                        }

                                        if (markerVal != null)
                                        {
                                            // A line already on the series with this key is moved
                                            // to the new value instead of being added again.
                                            var existingLine = currentDataseries.VerticalThresholdLines.FirstOrDefault(d => d.Key == session.SessionKey + "_" + timeForMarker.ToString());
                                            if (existingLine != null)
                                            {
                                                existingLine.Value = markerVal.Value;
                                                continue;
                                            }

                                            List<GraphThresholdLine> lines;
                                            // New lines are grouped per series so that each series
                                            // gets one AddRange once all tags of the session have
                                            // been processed.
                                            if (newLines.ContainsKey(currentDataseries))
                                            {
                                                lines = newLines[currentDataseries];
                                            }
                                            else
                                            {
                                                lines = new List<GraphThresholdLine>();
                                                newLines.Add(currentDataseries, lines);
                                            }
                                            Helper.ApplicationCurrentDispatcher.Invoke(() =>
                                            {
                                                // Markers use the region colour, or orange in
                                                // whole-session mode, and show a speaker image wired
                                                // to AudioClicked. Each line is built on the
                                                // dispatcher so that its BitmapImage is created on
                                                // the UI thread.
                                                lines.Add(new GraphThresholdLine(session.SessionKey + "___" + timeForMarker.Item1.ToString(), GraphThresholdLineType.AudioTag,
                                                markerVal.GetValueOrDefault(), correspondingregion != null ? correspondingregion.Colour : Colors.Orange, true,
                                                null, false, new BitmapImage(new Uri("pack://application:,,,/Melmevo.VBOXTestSuite.PluginBase;component/Images/Speaker32.png", UriKind.RelativeOrAbsolute)), AudioClicked));
                                            });
                                        }
                                    }
                                }
                            }
                            // newLines is created anew for each session, so the lines are added to
                            // the series once per session.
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
        }
    }
    #endregion
}
