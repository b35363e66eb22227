/*
 * Carries the session whose colour changed as the message sender.
 */
namespace Melmevo.SessionManager.Messages
{
    public class SessionColourChangedMessage
    {
        public SessionBase Sender { get; set; }
    }
}
