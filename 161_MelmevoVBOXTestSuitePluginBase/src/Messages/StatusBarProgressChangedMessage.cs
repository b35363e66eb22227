using System;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Indicates that the progress shown in the status bar changed.
    /// </summary>
    /// <seealso cref="System.Object" />
    public class StatusBarProgressChangedMessage
    {
        /// <summary>
        /// Sender for the message.
        /// </summary>
        /// <value>
        /// The sender.
        /// </value>
        public object Sender { get; set; }

        /// <summary>
        /// Event Args for the status bar progress changed message
        /// </summary>
        /// <value>
        /// The event arguments.
        /// </value>
        public StatusProgressChangedEventArgs EventArgs { get; set; }
    }
}
