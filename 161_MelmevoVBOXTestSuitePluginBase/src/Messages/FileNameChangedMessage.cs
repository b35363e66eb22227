namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Indicates that the name of a session viewed within the plugin changed.
    /// </summary>
    /// <seealso cref="System.Object" />
    public class FileNameChangedMessage
    {
        /// <summary>
        /// Gets the plugin that sent the message
        /// </summary>
        public PluginViewModelBase Sender { get; internal set; }

        /// <summary>
        ///  Gets the event arguments that that detail what's changed
        /// </summary>
        public FileNameChangedEventArgs EventArgs { get; internal set; }
    }
}
