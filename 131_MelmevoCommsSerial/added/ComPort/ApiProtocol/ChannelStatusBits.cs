using System;

namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// Status byte of a channel in the API protocol: where the channel goes (log, CAN, serial ports
    /// 2-4), whether it comes from external CAN, and whether it is not in use.
    /// </summary>
    [Flags]
    public enum ChannelStatusBits : byte
    {
        None = 0,
        LogRequired = 1,
        SendCanRequired = 2,
        SendComPort2Required = 4,
        SendComPort3Required = 8,
        SendComPort4Required = 16,
        ValueIsSentOverCAN2 = 64,
        NotInUse = 128,

        // Names of the set-up program's API channels: the reserved bit (a channel not in use), and bit 5, which external modules set for a channel on the external CAN bus.
        RESERVED_USEDINTERNALLY = NotInUse,
        IsCalculatedChannel_InRS3FilesThisIsTheIsMovingBit = 32,
        ExternalCanBus = IsCalculatedChannel_InRS3FilesThisIsTheIsMovingBit,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        LOGGED = LogRequired,
        CAN = SendCanRequired,
        SERIAL = SendComPort2Required,
        EXTERNAL = ExternalCanBus,
        NOTUSABLE = NotInUse,
        // the bit the VBOX 4 module (091) checks and flips in the same pairing of channels
        MsbOrLsb = ValueIsSentOverCAN2,
        // the bit the VBOX 4 module (091) tests there as (ChannelStatusBits)128
        Unknown = NotInUse,
    }
}
