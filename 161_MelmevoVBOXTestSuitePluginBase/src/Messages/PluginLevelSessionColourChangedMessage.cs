using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Map;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Message in relation to a session event occuring in another plugin instance
    /// </summary>
    /// <seealso cref="System.Object" />
    public partial class PluginLevelSessionColourChangedMessage
    {
        /// <summary>
        /// Gets the plugin instance that sent the message
        /// </summary>
        public PluginLevelSessionInfo Sender { get; internal set; }

        /// <summary>
        /// Gets the event arguments related to the colour changed event that happened
        /// </summary>
        public ColourChangedEventArgs EventArgs { get; internal set; }
    }
}
