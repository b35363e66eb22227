/*
 * Request object with no payload, built only through Create.
 */
namespace Melmevo.WPF.Controls.CAN.Messages
{
    public sealed class QuerySelectedItemMessage
    {
        private QuerySelectedItemMessage() { }

        public static QuerySelectedItemMessage Create() => new();
    }
}
