using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginDefinedChannel
    {
        /// <summary>A channel the plug-in computes, which the user may (or may not) edit.</summary>
        public PluginDefinedChannel(MelmevoChannel channel, bool isEditable)
            : this(channel)
        {
            IsEditable = isEditable;
        }

        /// <summary>A channel the plug-in computes, put on the graph (or not) when the plug-in starts.</summary>
        public PluginDefinedChannel(MelmevoChannel channel, bool isAddedToGraph, bool isEditable = true)
            : this(channel)
        {
            IsAddedToGraph = isAddedToGraph;
            IsEditable = isEditable;
        }

        /// <summary>False for a channel the user may not edit.</summary>
        public bool IsEditable { get; } = true;

        /// <summary>True for a channel put on the graph when the plug-in starts.</summary>
        public bool IsAddedToGraph { get; }
    }
}
