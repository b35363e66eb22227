using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginDefinedChannel
    {
        /// <summary>
        /// A computed channel with its graph range options (the R79 tests give none: range from the
        /// session or the user, no fixed maximum, no integer labels). This base's graph takes every
        /// channel's range from its data, so the options are taken and not kept. (The maximum is
        /// nullable only to set this form apart from the main one, whose parameter types are the same.)
        /// </summary>
        public PluginDefinedChannel(MelmevoChannel channel, ResourceMapper mapper, bool hasSessionBasedRangeExtents, bool hasUserDefinedRangeExtents, bool hasConstantRangeMaximum, double? graphMaximum, bool forceIntegerAxisLabels)
            : this(channel, mapper)
        {
        }
    }
}
