using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.ComPort.ApiProtocol
{
    /// <summary>
    /// The frames of the unit's API, in one place for the port and the unit stand-in. A request is
    /// [<see cref="Command"/>, length high, length low, request type, module id, arguments..., CRC
    /// high, CRC low], the length counting the bytes from the request type on; a reply is
    /// [<see cref="StandardProtocol.ReplyStart"/>, ACK, length high, length low, body..., CRC], the
    /// body being what the API's reply readers (<see cref="ApiExtensions"/>) take: the
    /// <see cref="ResponseCode"/> byte, then the reply's data. The CRC is the standard protocol's.
    /// The command number, the request types and their argument layouts are chosen (README); the
    /// reply bodies are the ones the reply readers read.
    /// </summary>
    public static partial class ApiFrames
    {
        /// <summary>The command byte that starts an API request, clear of the standard protocol's
        /// commands and of the bootloader's (0x20 to 0x35, with 0x80 added when encrypted).</summary>
        public const byte Command = 0x40;

        /// <summary>[module, <see cref="ModuleRequests"/>]; answered with [RspOK, one length-prefixed
        /// section a requested field, lowest bit first].</summary>
        public const byte GetModuleInformation = 0x02;

        /// <summary>[module, address high, address low, count]; answered with [RspOK, 1, count, data].</summary>
        public const byte GetModuleEeprom = 0x06;

        /// <summary>[module, address high, address low, count, data]; answered with [RspOK, 1, 0].</summary>
        public const byte SetModuleEeprom = 0x07;

        /// <summary>Bytes of a module's memory read or written with one request.</summary>
        public const int MaximumEepromBlock = 200;

        public static byte[] Request(byte requestType, RecordId module, IEnumerable<byte> arguments)
        {
            var body = new[] { requestType, (byte)module }.Concat(arguments).ToList();
            return WithChecksum(new[] { Command, (byte)(body.Count >> 8), (byte)body.Count }.Concat(body));
        }

        /// <summary>The length of the whole request frame from its length bytes.</summary>
        public static int RequestLength(byte lengthHigh, byte lengthLow) => ((lengthHigh << 8) | lengthLow) + 5;

        public static byte[] Reply(params byte[] body) => StrProtocol.Reply(true, body);

        static byte[] WithChecksum(IEnumerable<byte> frame)
        {
            var queue = new Queue<byte>(frame);
            Checksum.Append(queue, PolynomialUnitType.User);
            return queue.ToArray();
        }
    }
}
