/*
 * Requests the vehicle database version, its model count and a text message as one tuple reply.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class QueryVehicleDbVersionMessage : RequestMessage<(ushort version, int modelCount, string message)>
    {
        public static QueryVehicleDbVersionMessage Create() => new();
    }
}
