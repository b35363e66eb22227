using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Map;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Message in relation to a region selection event occuring within the plugin
    /// </summary>
    /// <seealso cref="System.Object" />
    public class RegionSelectionChangedMessage
    {
        /// <summary>
        /// Gets the selected segment/region that sent the message
        /// </summary>
        public Region Sender { get; internal set; }
    }
}
