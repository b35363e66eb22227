/*
 * Message with no payload that still inherits the property bag, so senders may attach values to
 * it.
 */
namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class ResetMessage : MessagePropertiesBase
    {
        private ResetMessage()
        {
            // Because MV001 is angry
        }
        
        public static ResetMessage Create() => new();
    }
}
