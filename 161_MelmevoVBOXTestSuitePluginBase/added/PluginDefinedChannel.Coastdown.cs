using Melmevo.Core;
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

        /// <summary>
        /// A channel the plug-in computes, which the user may or may not add to the runs grid as
        /// aggregate columns (taken, not kept: nothing reads it). Its caption is optional, as for
        /// any computed channel; the caption keeps this form apart from the editable one's.
        /// </summary>
        public PluginDefinedChannel(MelmevoChannel channel, bool resultAggregatationToggelable, ResourceMapper customCaption = null)
            : this(channel, customCaption)
        {
        }
    }
}
