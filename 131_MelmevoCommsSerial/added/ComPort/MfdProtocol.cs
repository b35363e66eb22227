using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The requests that reach a multi-function display (DSP03) on the unit's CAN bus through the
    /// unit's serial link, in one place for the port and the unit stand-in. Each is a standard
    /// protocol <see cref="StandardProtocol.VBoxCommand"/> whose sub-command is one of these,
    /// followed by the display's serial number (4 bytes, most significant first). A read is
    /// answered as a memory read is ([FF, 01, n, n data bytes, CRC]), a write with an ACK. The
    /// sub-command numbers and the argument layouts are chosen (README).
    /// </summary>
    public static class MfdProtocol
    {
        /// <summary>[serial, address high, address low, n]; answered with [FF, 01, n, data].</summary>
        public const byte ReadMemory = 0x40;

        /// <summary>[serial, address high, address low, n, data]; answered with an ACK.</summary>
        public const byte WriteMemory = 0x41;

        /// <summary>[serial, index]: the display's parameter of that index; answered with [FF, 01, n,
        /// the name's n ASCII characters], n = 0 past the last parameter.</summary>
        public const byte ReadParameterName = 0x42;

        /// <summary>[serial]: the version of the display's memory layout; answered with [FF, 01, 1, version].</summary>
        public const byte ReadEepromVersion = 0x43;

        /// <summary>Bytes of a reply before its data: start, ACK and the data's length.</summary>
        public const int ReplyHeaderLength = 3;

        public static byte[] Request(byte subCommand, int serialNumber, params byte[] arguments) =>
            StandardProtocol.Request(StandardProtocol.VBoxCommand,
                new[] { subCommand, (byte)(serialNumber >> 24), (byte)(serialNumber >> 16), (byte)(serialNumber >> 8), (byte)serialNumber }
                    .Concat(arguments).ToArray());

        public static byte[] ReadRequest(int serialNumber, int address, int count) =>
            Request(ReadMemory, serialNumber, (byte)(address >> 8), (byte)address, (byte)count);

        public static byte[] WriteRequest(int serialNumber, int address, IList<byte> data) =>
            Request(WriteMemory, serialNumber, new[] { (byte)(address >> 8), (byte)address, (byte)data.Count }.Concat(data).ToArray());
    }
}
