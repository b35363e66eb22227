using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// A unit's bootloader protocol (the "Str_" requests of the port), in one place for the port
    /// and the unit stand-in. A request is [command, length high, length low, body..., CRC high,
    /// CRC low], the length counting the body; a reply is [<see cref="StandardProtocol.ReplyStart"/>,
    /// ACK or NACK, length high, length low, body..., CRC]. A NACK's body is one byte, the error
    /// code: the place in <see cref="StrErrors.List"/> counted from 1 (0 is no error). The CRC is the
    /// standard protocol's (<see cref="Checksum"/> with <see cref="PolynomialUnitType.User"/>). A
    /// request on TDES encrypted data has <see cref="Encrypted"/> added to its command. The command
    /// numbers (0x20 to 0x35, clear of the standard protocol's commands and of the CAN adapter's
    /// letters), the reply layouts and the error code numbering are chosen (README).
    /// </summary>
    public static class StrProtocol
    {
        /// <summary>Added to the command of a request whose data is TDES encrypted.</summary>
        public const byte Encrypted = 0x80;

        /// <summary>Is the unit there: an ACK with no body.</summary>
        public static readonly StrCommandDefinition Awake = new StrCommandDefinition(0x20, 2, 0, 0, 500);

        /// <summary>Who the unit is: [unit type, sub type, serial number (4 bytes), flags]; flag bit 0: the unit may take another unit type's firmware.</summary>
        public static readonly StrCommandDefinition GetSerial = new StrCommandDefinition(0x21, 2, 0, 7, 1000);

        /// <summary>[unit type]; answered with [major, minor, flags]; flag bit 0: the bootloader reports the unit flags.</summary>
        public static readonly StrCommandDefinition GetBootloaderVersion = new StrCommandDefinition(0x22, 2, 1, 3, 1000);

        /// <summary>Answered with [seed high, seed low].</summary>
        public static readonly StrCommandDefinition GetSeed = new StrCommandDefinition(0x23, 2, 0, 2, 500);

        /// <summary>[key high, key low]: the key of the seed, as <see cref="StandardProtocol.Key"/> gives it.</summary>
        public static readonly StrCommandDefinition Unlock = new StrCommandDefinition(0x24, 0, 2, 0, 500);

        /// <summary>[count (4 bytes)]: the sectors or bytes the next steps work on.</summary>
        public static readonly StrCommandDefinition InitialiseTransfer = new StrCommandDefinition(0x25, 2, 4, 0, 1000);

        /// <summary>[size or sector mask (2 bytes)].</summary>
        public static readonly StrCommandDefinition Erase = new StrCommandDefinition(0x26, 0, 2, 0, 10000);

        /// <summary>[sector (2 bytes)].</summary>
        public static readonly StrCommandDefinition EraseSectorNumber = new StrCommandDefinition(0x27, 0, 2, 0, 10000);

        public static readonly StrCommandDefinition EraseApplication = new StrCommandDefinition(0x28, 0, 0, 0, 30000);

        /// <summary>[start address (4 bytes), length (4 bytes), TDES IV (8 bytes)].</summary>
        public static readonly StrCommandDefinition Initialise = new StrCommandDefinition(0x29, 2, 16, 0, 1000);

        /// <summary>[address prefix, address (3 bytes), data...]: programs the data at the address.</summary>
        public static readonly StrCommandDefinition Download = new StrCommandDefinition(0x2A, 0, null, 0, 2000);

        /// <summary>[address prefix, address (3 bytes), count (2 bytes)]; answered with the data.</summary>
        public static readonly StrCommandDefinition Upload = new StrCommandDefinition(0x2B, 0, 6, null, 2000);

        /// <summary>[start (4 bytes), end (4 bytes)]; answered with the sum of the little-endian 32-bit words from start to end (4 bytes).</summary>
        public static readonly StrCommandDefinition GetChecksum = new StrCommandDefinition(0x2C, 1, 8, 4, 10000);

        public static readonly StrCommandDefinition DownloadEnd = new StrCommandDefinition(0x2D, 1, 0, 0, 2000);

        public static readonly StrCommandDefinition Reset = new StrCommandDefinition(0x2E, 1, 0, 0, 1000);

        /// <summary>Answered with the hardware version (4 bytes); FFFFFFFF when it was never set.</summary>
        public static readonly StrCommandDefinition GetHardwareVersion = new StrCommandDefinition(0x2F, 2, 0, 4, 1000);

        /// <summary>[hardware version (4 bytes)].</summary>
        public static readonly StrCommandDefinition SetHardwareVersion = new StrCommandDefinition(0x30, 0, 4, 0, 1000);

        /// <summary>Answered with the unit information block.</summary>
        public static readonly StrCommandDefinition GetUnitInformation = new StrCommandDefinition(0x31, 2, 0, null, 1000);

        /// <summary>[unit type, sub type, serial number (4 bytes)]: writes the unit's identity.</summary>
        public static readonly StrCommandDefinition SetSerial = new StrCommandDefinition(0x32, 0, 6, 0, 2000);

        /// <summary>Answered with [1 when debug security is set, else 0].</summary>
        public static readonly StrCommandDefinition GetSecurity = new StrCommandDefinition(0x33, 1, 0, 1, 1000);

        public static readonly StrCommandDefinition ClearSecurity = new StrCommandDefinition(0x34, 0, 0, 0, 10000);

        public static readonly StrCommandDefinition MassErase = new StrCommandDefinition(0x35, 0, 0, 0, 30000);

        /// <summary>Error codes of a NACK, their place in <see cref="StrErrors.List"/> counted from 1.</summary>
        public const byte NoError = 0;
        public const byte NoResponse = 1;
        public const byte IncorrectResponse = 2;
        public const byte FailChecksum = 3;
        public const byte UnknownCommand = 4;
        public const byte FailUnlock = 5;
        public const byte MemoryLocked = 6;
        public const byte InvalidAddress = 7;
        public const byte UploadLength = 8;
        public const byte InvalidSectors = 9;
        public const byte FailSetSerial = 10;

        /// <summary>Bytes of a reply before its body.</summary>
        public const int ReplyHeaderLength = 4;

        public static byte[] Request(StrCommandDefinition command, IList<byte> body, bool encrypted = false) =>
            WithChecksum(new[] { (byte)(command.Command | (encrypted ? Encrypted : 0)), (byte)(body.Count >> 8), (byte)body.Count }.Concat(body));

        /// <summary>The length of the whole request frame from its length bytes.</summary>
        public static int RequestLength(byte lengthHigh, byte lengthLow) => ((lengthHigh << 8) | lengthLow) + 5;

        public static byte[] Reply(bool ack, params byte[] body) =>
            WithChecksum(new[] { StandardProtocol.ReplyStart, ack ? StandardProtocol.Ack : StandardProtocol.Nack, (byte)(body.Length >> 8), (byte)body.Length }.Concat(body));

        /// <summary>The body length a reply's header gives.</summary>
        public static int ReplyBodyLength(IList<byte> header) => (header[2] << 8) | header[3];

        /// <summary>Four bytes, most significant first.</summary>
        public static byte[] Bytes(uint value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        public static uint ToUInt32(IList<byte> data, int index) =>
            (uint)((data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3]);

        private static byte[] WithChecksum(IEnumerable<byte> frame)
        {
            var queue = new Queue<byte>(frame);
            Checksum.Append(queue, PolynomialUnitType.User);
            return queue.ToArray();
        }
    }
}
