using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core.Filters;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.Messages;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Members of the graph's view model that its drawing, cutting and messages call: the zoom
    /// commands the view gives it, the averaged series of a set of runs, the regions taken into an
    /// average, cutting after the cursor and the culture change.
    /// </summary>
    public partial class GraphAreaViewModel
    {
        /// <summary>The suffix of a smoothed series' Y key, for the series that are given smoothed points again.</summary>
        internal const string SmoothedKeySuffix = YAxisSmoothedSuffixKey;

        /// <summary>The X positions of the event marks found while the last series was drawn, by session.</summary>
        private Dictionary<string, List<XAxisEventPosition>> xAxisEventPositionsCache;

        /// <summary>Zooms the chart in about its cursor; the chart's view sets it.</summary>
        public Melmevo.Core.Win.MelmevoCommand ZoomInCommand
        {
            get => this.zoomInCommand;
            set
            {
                if (this.zoomInCommand != value)
                {
                    this.zoomInCommand = value;
                    Melmevo.Utilities.Extensions.Raise(this.PropertyChanged, this, nameof(this.ZoomInCommand), false);
                }
            }
        }

        /// <summary>Zooms the chart out about its cursor; the chart's view sets it.</summary>
        public Melmevo.Core.Win.MelmevoCommand ZoomOutCommand
        {
            get => this.zoomOutCommand;
            set
            {
                if (this.zoomOutCommand != value)
                {
                    this.zoomOutCommand = value;
                    Melmevo.Utilities.Extensions.Raise(this.PropertyChanged, this, nameof(this.ZoomOutCommand), false);
                }
            }
        }

        /// <summary>
        /// The chart that draws this graph. No panel of this library draws an R graph (a graph that
        /// applies smoothing only where the panel asks for it), so the graph itself answers.
        /// </summary>
        private GraphAreaViewModel GraphController => this;

        /// <summary>This graph is no R graph: smoothing applies whenever the channel's level asks for it.</summary>
        internal bool IsRGraph => false;

        /// <summary>
        /// The ids of the runs (regions that are no aggregate) selected in the plug-in's sessions:
        /// the runs whose series an average is made of.
        /// </summary>
        internal List<Guid> CurrentDeltaRegions
        {
            get
            {
                if (this.parent?.SessionInfos == null)
                {
                    return new List<Guid>();
                }

                return this.parent.SessionInfos.Values
                    .Where(s => s.IsSelected && s.Regions != null)
                    .SelectMany(s => s.Regions)
                    .Where(r => r.AggregateMode == null && r.IsSelected)
                    .Select(r => r.Id)
                    .ToList();
            }
        }

        /// <summary>The channel the delta between runs is drawn for: the graph's first Y channel.</summary>
        internal ChannelInfo SelectedDeltaChannel => this.ChannelsAvailableList?.FirstOrDefault(c => c.SelectedForYAxis)?.Channel;

        /// <summary>
        /// The average of several series. Series whose X always rises (linear) are averaged at the
        /// X values of the longest series, each series read by linear interpolation and counted only
        /// over the X range it covers; other series are averaged at the same fractions of their
        /// lengths and the average smoothed.
        /// </summary>
        internal static List<GraphDataPoint> GetAverageGraph(List<List<GraphDataPoint>> dataPointsLists, bool linear)
        {
            var result = new List<GraphDataPoint>();
            List<List<GraphDataPoint>> lists = dataPointsLists?.Where(l => l != null && l.Count != 0).ToList() ?? new List<List<GraphDataPoint>>();
            if (lists.Count == 0)
            {
                return result;
            }

            if (!linear)
            {
                // Each series is read at the same fractions of its length (DesiredNumberOfPointsInAverageOfNonLinear
                // of them), the runs are averaged point by point, and the average is smoothed over
                // AverageGraphWindowsSmoothFilterLevel points.
                int count = Math.Min(DesiredNumberOfPointsInAverageOfNonLinear, lists.Max(l => l.Count));
                var filterX = new WindowsmoothFilter(AverageGraphWindowsSmoothFilterLevel);
                var filterY = new WindowsmoothFilter(AverageGraphWindowsSmoothFilterLevel);
                for (int i = 0; i < count; i++)
                {
                    double fraction = count == 1 ? 0 : (double)i / (count - 1);
                    double x = lists.Average(l => l[(int)Math.Round(fraction * (l.Count - 1))].X);
                    double y = lists.Average(l => l[(int)Math.Round(fraction * (l.Count - 1))].Y);
                    result.Add(new GraphDataPoint(filterX.GetNextValue(x), filterY.GetNextValue(y)));
                }

                return result;
            }

            List<GraphDataPoint> reference = lists.OrderByDescending(l => l.Count).First();
            foreach (GraphDataPoint point in reference)
            {
                double sum = 0;
                int used = 0;
                foreach (List<GraphDataPoint> list in lists)
                {
                    double? y = InterpolateAt(list, point.X);
                    if (y.HasValue)
                    {
                        sum += y.Value;
                        used++;
                    }
                }

                if (used != 0)
                {
                    result.Add(new GraphDataPoint(point.X, sum / used));
                }
            }

            return result;
        }

        /// <summary>The series' Y at x, interpolated between its neighbouring points; null outside the series.</summary>
        private static double? InterpolateAt(List<GraphDataPoint> points, double x)
        {
            if (x < points[0].X || x > points[points.Count - 1].X)
            {
                return null;
            }

            int low = 0;
            int high = points.Count - 1;
            while (high - low > 1)
            {
                int mid = (low + high) / 2;
                if (points[mid].X <= x)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }

            GraphDataPoint a = points[low];
            GraphDataPoint b = points[high];
            if (a.X == x || b.X == a.X)
            {
                return a.Y;
            }

            if (b.X == x)
            {
                return b.Y;
            }

            return a.Y + ((b.Y - a.Y) * (x - a.X) / (b.X - a.X));
        }

        /// <summary>
        /// The Y axes were laid out again (a channel left a merged axis without the others being
        /// renumbered): the chart takes the series again with their new axes, and trigger traces are
        /// fitted to them.
        /// </summary>
        private void GraphTransform_Applyed()
        {
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                lock (this.graphData)
                {
                    this.GraphData = null;
                    this.GraphData = this.graphData;
                }
            });
            this.RefreshTriggerChannelMagnification();
        }

        /// <summary>
        /// Cuts each selected session after the cursor (against the timer, elapsed time, distance
        /// or a linear channel of the plug-in), as OnCutBefore cuts before it.
        /// </summary>
        private void OnCutAfter(object parameter)
        {
            if (!this.ValidateCut())
            {
                return;
            }

            var markedRegionsFinal = new List<MarkedRegion>();
            AxisChannel axisChannelXAxis = this.ChannelsAvailableList?.FirstOrDefault(c => c.SelectedForXAxis);
            if (axisChannelXAxis == null)
            {
                return;
            }

            foreach (var si in this.parent.SessionInfos.Values)
            {
                if (!si.IsSelected || si.Session?.StartTime == null || si.Session.EndTime == null)
                {
                    continue;
                }

                var session = si.Session;
                TimeSeconds start = session.StartTime.Value;
                double? pTime = null;
                bool atStart = false;
                bool atEnd = false;
                if (axisChannelXAxis.Channel.StandardChannel == VBoxChannel.Timer)
                {
                    pTime = this.CursorValue > 0 ? this.CursorValue : (double?)null;
                }
                else if (!this.WholeSessionMode)
                {
                    continue;
                }
                else if (axisChannelXAxis.Channel.ChannelName == "Elapsed time")
                {
                    pTime = this.GetUtcTimeFromElapsedTime(session.UTCTimeByElapsedTime, this.CursorValue, out atStart, out atEnd);
                }
                else if (axisChannelXAxis.Channel.ChannelName == "Distance")
                {
                    pTime = this.GetUTCTimeFromDistance(session.UTCTimeByDistance, this.CursorValue, out atStart, out atEnd);
                }
                else if (this.parent.IsPluginDefinedLinearChannel(axisChannelXAxis.Channel.ChannelName, out ParameterUnitType linearUnitType))
                {
                    pTime = this.GetUtcTimeFromLinearChannelValue(session, axisChannelXAxis.Channel.ChannelName, this.CursorValue, linearUnitType, out atStart, out atEnd);
                }

                // The cursor must lie strictly inside the session: the part after it is cut.
                if (pTime.HasValue && !atStart && !atEnd && pTime.Value > start && pTime.Value < session.EndTime.Value)
                {
                    markedRegionsFinal.Add(new MarkedRegion(si.SessionKey, pTime.Value, null));
                }
            }

            this.ClearMarkers();
            this.parent.CutSessionsMain(markedRegionsFinal);
        }

        /// <summary>The language changed: the channels' captions are read again and the graph is drawn with them.</summary>
        private void CultureChanged(object recipient, UICultureChangedMessage message)
        {
            foreach (AxisChannel channel in this.ChannelsAvailableList ?? new List<AxisChannel>())
            {
                channel.Channel?.PopulateChannelCaption();
            }

            this.RefreshUnits(!this.EmptyGraph);
        }

        /// <summary>A click on the chart (no drag) brings the zoom toolbar back where the cursor now is.</summary>
        internal void ShowZoomToolBarOnImmedieteCursorChange()
        {
            if (!this.EmptyGraph)
            {
                this.ZoomToolBarVisible = true;
            }
        }
    }
}
