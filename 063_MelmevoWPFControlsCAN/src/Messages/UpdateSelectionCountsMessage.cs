/*
 * Message with no payload, built only through Create; only its type carries meaning.
 */
namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class UpdateSelectionCountsMessage
    {
        private UpdateSelectionCountsMessage() { }
        public static UpdateSelectionCountsMessage Create() => new();
    }
}
