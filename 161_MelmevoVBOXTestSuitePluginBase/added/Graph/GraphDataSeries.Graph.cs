using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// The members of a graph series that the graph's drawing asks for: its trigger channel, its
    /// whole (unmagnified) points, its Y extent and its drawing order.
    /// </summary>
    public partial class GraphDataSeries
    {
        /// <summary>
        /// The brake trigger channel this series draws (its Y channel when that is the brake
        /// trigger), which is stretched over the other series of its graph.
        /// </summary>
        public List<ChannelInfo> TriggerChannels
        {
            get
            {
                var result = new List<ChannelInfo>();
                if (this.YAxis?.Channel != null && this.YAxis.Channel.StandardChannel == VBoxChannel.BrakeTrigger)
                {
                    result.Add(this.YAxis.Channel);
                }

                return result;
            }
        }

        /// <summary>The series' points as logged, before a trigger magnification.</summary>
        public List<GraphDataPoint> AllDataPoints => this.OriginalData.Cast<GraphDataPoint>().ToList();

        /// <summary>The largest Y of the series' points (0 with no points).</summary>
        public double MaxY
        {
            get
            {
                var points = this.Data.Cast<GraphDataPoint>().ToList();
                return points.Count == 0 ? 0 : points.Max(p => p.Y);
            }
        }

        /// <summary>The smallest Y of the series' points (0 with no points).</summary>
        public double MinY
        {
            get
            {
                var points = this.Data.Cast<GraphDataPoint>().ToList();
                return points.Count == 0 ? 0 : points.Min(p => p.Y);
            }
        }

        /// <summary>Drawing order of the series among those of its session; series are taken out in this order.</summary>
        public int ZIndex { get; set; }

        /// <summary>
        /// The series takes the points worked out again after its channel's smoothing level
        /// changed; its Y key says whether they are smoothed, so that it is found again under the
        /// key the graph now asks for.
        /// </summary>
        internal void ReplaceSmoothedGraphFor(List<GraphDataPoint> datapoints, bool smoothed)
        {
            string key = this.YAxisKey ?? string.Empty;
            if (key.EndsWith(GraphAreaViewModel.SmoothedKeySuffix))
            {
                key = key.Substring(0, key.Length - GraphAreaViewModel.SmoothedKeySuffix.Length);
            }

            this.originalDataPoints = null;
            this.YAxisSmoothed = smoothed;
            this.YAxisKey = key + (smoothed ? GraphAreaViewModel.SmoothedKeySuffix : string.Empty);
            this.Data = new List<GraphDataPoint>(datapoints ?? new List<GraphDataPoint>());
        }
    }
}
