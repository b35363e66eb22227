namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
        /// <summary>
        /// Adds a channel's amber band (its low and high thresholds; either may be left out), with no
        /// range of its own to scale the threshold bar.
        /// </summary>
        protected void AddThresholdInformation(PluginViewModelBase plugin, ChannelInfo channel, double? yellowMinimum = null, double? yellowMaximum = null)
        {
            this.AddThresholdInformation(plugin, channel, yellowMinimum, yellowMaximum, null, null);
        }
    }
}
