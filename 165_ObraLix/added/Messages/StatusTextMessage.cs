using GalaSoft.MvvmLight.Messaging;

namespace ObraLix.Messages
{
    /// <summary>
    /// Sent when the status line of the main window changes.
    /// </summary>
    internal class StatusTextMessage : GenericMessage<string>
    {
        internal StatusTextMessage(string text) : base(text)
        {
        }
    }
}
