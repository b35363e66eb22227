/*
 * Message with no payload; only its type carries meaning to receivers.
 */
namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class RecalculateMinMaxMessage
    {
        private RecalculateMinMaxMessage()
        {
            
        }
        
        public static RecalculateMinMaxMessage Create() => new();
    }
}
