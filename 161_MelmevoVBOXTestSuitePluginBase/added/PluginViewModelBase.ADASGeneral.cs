using System.Linq;
using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>
        /// Takes the channel off the graphs' Y axes (the reverse of the service's
        /// IncludeChannelInYAxis); nothing happens before the plug-in is loaded or for a channel that
        /// the graphs do not list.
        /// </summary>
        protected void RemoveChannelFromYAxis(ChannelInfo channel)
        {
            if (this.GraphVMCollection != null && this.IsPluginLoaded)
            {
                foreach (GraphAreaViewModel graphVM in this.GraphVMCollection)
                {
                    AxisChannel axisChannel = graphVM.ChannelsAvailableList.FirstOrDefault(c => c.Channel.Equals(channel));
                    if (axisChannel != null)
                    {
                        axisChannel.SelectedForYAxis = false;
                    }
                }
            }
        }
    }
}
