/*
 * Message naming the plugin view model that sent it; only this assembly sets it.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class SaveSettingsMessage
    {
        public PluginViewModelBase Sender { get; internal set; }

    }
}
