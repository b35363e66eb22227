namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Message to indicate that the custom plugin's configuration has changed 
    /// </summary>
    public class ConfigurationChangedMessage
    {
        /// <summary>
        /// Gets the plugin that sent the message
        /// </summary>
        public PluginViewModelBase Sender { get; internal set; }

        /// <summary>
        ///  Gets the event arguments that describes the config of events that happened
        /// </summary>
        public ConfigurationChangedEventArgs EventArgs { get; internal set; }

        /// <summary>
        /// Gets the ID of the host app instance that the message pertains to. If this is blank the message pertains
        /// to any instance
        /// </summary>
        public string HostID { get; internal set; }
    }
}
