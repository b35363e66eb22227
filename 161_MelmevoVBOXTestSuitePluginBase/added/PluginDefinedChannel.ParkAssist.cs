using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginDefinedChannel
    {
        /// <summary>A channel the plug-in computes, marked as computed sample by sample (IsSampleBased).</summary>
        public PluginDefinedChannel(MelmevoChannel channel, ResourceMapper customCaption, bool isSampleBased)
            : this(channel, customCaption)
        {
            IsSampleBased = isSampleBased;
        }

        /// <summary>True for a channel that the plug-in computes for each sample of the session.</summary>
        public bool IsSampleBased { get; }
    }
}
