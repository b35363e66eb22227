/*
 * Carries a session key, its file path and whether it is now disabled.
 */
namespace Melmevo.SessionManager.Messages
{
    public partial class SessionEnableChangedMessage
    {
        public string SessionKey { get; set; }

        public string FilePath { get; set; }

        public bool Disabled { get; set; }
    }
}
