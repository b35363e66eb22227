namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>The smoothing of a channel as the graph asks for it: by the channel's key, and whether it applies.</summary>
    public partial class ChannelSmoothingInfo
    {
        /// <summary>The key (including its group) of the smoothed channel, as the graph's series are keyed.</summary>
        public string ChannelKey => this.Channel?.UniqueChannelKeyIncludingGroupId;

        /// <summary>Smoothing applies when the channel has a smoothing level.</summary>
        public bool ApplySmoothing => this.SmoothLevel != 0;

        /// <summary>Smoothing applies on a graph that smooths only where its panel asks (an R graph) too.</summary>
        public bool ApplySmoothingAsPanelHasR => this.ApplySmoothing;

        /// <summary>The smoothed channel, as drawn on a graph's Y axis.</summary>
        public ChannelInfo YAxisChannel => this.Channel;
    }
}
