using System.Collections.Generic;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>
        /// Channels of the plug-in's own offered as pass conditions after the data's channels (the
        /// brake tests' average deceleration); none in the base.
        /// </summary>
        protected virtual IEnumerable<ChannelInfo> ExtraPassConditionChannels => Enumerable.Empty<ChannelInfo>();

        /// <summary>The channels a test may start on beyond its own trigger: the common channels.</summary>
        public List<ChannelInfo> AvailableCommonAdditionalChannels => AvailableCommonChannels;
    }
}
