/*
 * Packs a channel's boolean properties into one ChannelStatusBits byte; the serial flag sets three
 * bits at once (28 = 4+8+16), and an unusable channel also gets NotInUse.
 */
using Melmevo.Comms.Serial.ComPort.ApiProtocol;

namespace Melmevo.Comms.Serial
{
    static class IApiChannelExtensionMethods
    {
        internal static ChannelStatusBits Status(this IApiChannel @this) => (ChannelStatusBits)(byte)(
              (@this.IsBeingLogged ? 1 : 0)
            | (@this.IsBeingSentOverCan ? 2 : 0)
            | (@this.IsBeingSentOverSerial ? 28 : 0)
            | (@this.IsExternalCan ? 64 : 0)
            | (byte)(@this.IsUsable ? ChannelStatusBits.None : ChannelStatusBits.NotInUse)
            );
    }
}
