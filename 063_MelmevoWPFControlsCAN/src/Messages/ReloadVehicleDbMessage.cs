/*
 * Message with no payload; it declares no constructor, so new can build it as well as Create.
 */
namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class ReloadVehicleDbMessage
    {
        public static ReloadVehicleDbMessage Create() => new();
    }
}
