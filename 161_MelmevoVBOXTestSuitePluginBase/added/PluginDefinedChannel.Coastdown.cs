using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginDefinedChannel
    {
        /// <summary>A smoothed copy of a channel, listed with the channels.</summary>
        public PluginDefinedChannel(MelmevoChannel channelToSmooth, int smoothLevel)
            : this(channelToSmooth, smoothLevel, false)
        {
        }

        /// <summary>A channel the plug-in computes, which the user may or may not add to the runs grid as aggregate columns.</summary>
        public PluginDefinedChannel(MelmevoChannel channel, bool resultAggregatationToggelable)
            : this(channel)
        {
            ResultAggregationToggleable = resultAggregatationToggelable;
        }

        /// <summary>True for a channel that the user may add to the runs grid as aggregate columns.</summary>
        public bool ResultAggregationToggleable { get; }
    }
}
