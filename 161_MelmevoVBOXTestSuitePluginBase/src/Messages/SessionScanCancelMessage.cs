/*
 * Message naming the plugin view model that sends a session scan cancel.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class SessionScanCancelMessage
    {
        public PluginViewModelBase Sender { get; set; }
    }
}
