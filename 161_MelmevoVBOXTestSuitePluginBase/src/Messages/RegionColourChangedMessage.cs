using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Map;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Message in relation to a colour changed event of a region occuring within the plugin
    /// </summary>
    /// <seealso cref="System.Object" />
    public class RegionColourChangedMessage
    {
        /// <summary>
        /// Gets the selected segment/region that sent the message
        /// </summary>
        public Region Sender { get; internal set; }

        /// <summary>
        /// Gets the event arguments related to the colour changed event that happened
        /// </summary>
        public ColourChangedEventArgs EventArgs { get; internal set; }
    }
}
