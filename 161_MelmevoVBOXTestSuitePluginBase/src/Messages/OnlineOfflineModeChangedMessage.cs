/*
 * Message carrying the new online or offline mode, set once through the constructor.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    public class OnlineOfflineModeChangedMessage
    {
        public OnlineOfflineModeChangedMessage(bool isonline)
        {
            IsOnline = isonline;
        }

        public bool IsOnline { get; private set; }
    }
}
