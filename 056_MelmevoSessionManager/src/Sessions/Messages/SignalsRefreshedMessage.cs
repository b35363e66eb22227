/*
 * Carries the ASC file mapping whose signals were refreshed.
 */
namespace Melmevo.SessionManager.Sessions.Messages
{
    public class SignalsRefreshedMessage
    {
        public AscFileMapping Sender { get; set; }
    }
}
