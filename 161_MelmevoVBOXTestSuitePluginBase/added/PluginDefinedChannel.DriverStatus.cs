using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginDefinedChannel
    {
        /// <summary>A channel the plug-in computes, which the user may (or may not) edit (taken, not kept: nothing reads it).</summary>
        public PluginDefinedChannel(MelmevoChannel channel, bool isEditable)
            : this(channel)
        {
        }

        /// <summary>A channel the plug-in computes, put on the graph (or not) when the plug-in starts (taken, not kept: nothing reads it).</summary>
        public PluginDefinedChannel(MelmevoChannel channel, bool isAddedToGraph, bool isEditable = true)
            : this(channel)
        {
        }
    }
}
