using System;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Reports a session colour change from a plugin; only this assembly can set its properties.
    /// </summary>
    public class SessionColourChangeMessage
    {
        /// <summary>
        /// Gets the plugin that sent the message
        /// </summary>
        public PluginViewModelBase Sender { get; internal set; }

        /// <summary>
        ///  Gets the event arguments that that detail what's changed
        /// </summary>
        public FileColourMessageParam EventArgs { get; internal set; }
    }
}
