using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// A unit's standard serial protocol, in one place for the port and the unit stand-in.
    /// A request is [command, length, body..., CRC high, CRC low]: length counts the whole frame,
    /// except in a memory write, where it counts the data bytes after the 3-byte address. A reply
    /// starts with <see cref="ReplyStart"/> and <see cref="Ack"/> (or <see cref="Nack"/>) and ends with
    /// the CRC. The CRC is <see cref="Checksum"/> with <see cref="PolynomialUnitType.User"/>.
    /// The command numbers are the ones the set-up API (123) sends; the reply layouts of the
    /// identify request and the IMU query, the NACK byte and the polynomials are chosen (README).
    /// </summary>
    public static class StandardProtocol
    {
        /// <summary>[3, n, address (3 bytes, big-endian), n data bytes]; answered with an ACK.</summary>
        public const byte WriteMemory = 3;

        /// <summary>[4, 8, address (3 bytes, big-endian), n]; answered with [FF, 01, n, n data bytes].</summary>
        public const byte ReadMemory = 4;

        /// <summary>[7, length, <see cref="VBoxSubCommand"/>, arguments...].</summary>
        public const byte VBoxCommand = 7;

        /// <summary>[18, 4]; answered with [FF, 01, seed high, seed low].</summary>
        public const byte GetSeed = 18;

        /// <summary>[19, 6, key high, key low]: the key is the seed's CRC with <see cref="PolynomialUnitType.Unlock"/>;
        /// the same key byte-swapped locks the memory again (the unit answers it with a NACK).</summary>
        public const byte UnlockMemory = 19;

        /// <summary>Sub-command of <see cref="VBoxCommand"/> asking whether the IMU is synchronising; answered with [FF, 01, 0 or 1].</summary>
        public const byte ImuSynchronising = 0x34;

        /// <summary>The <see cref="VBoxSubCommand.Quiet"/> argument that silences the unit; 0 lets it stream again.</summary>
        public const byte QuietOn = 0xFF;

        public const byte ReplyStart = 0xFF;
        public const byte Ack = 0x01;
        public const byte Nack = 0x00;

        /// <summary>Data bytes in one memory read or write.</summary>
        public const int MaximumBlockSize = 200;

        /// <summary>Length of the identify (<see cref="VBoxSubCommand.GetSerialNumber"/>) reply:
        /// [FF, 01, unit type, sub type, serial number as 6 ASCII digits, CRC].</summary>
        public const int SerialNumberReplyLength = 12;

        /// <summary>
        /// The frame of a request: the command, the length byte and the body, with the CRC.
        /// </summary>
        public static byte[] Request(byte command, params byte[] body) =>
            WithChecksum(new[] { command, (byte)(body.Length + 4) }.Concat(body));

        public static byte[] VBoxRequest(VBoxSubCommand subCommand, params byte[] arguments) =>
            Request(VBoxCommand, new[] { (byte)subCommand }.Concat(arguments).ToArray());

        public static byte[] ReadRequest(int address, int count) =>
            Request(ReadMemory, Address(address).Concat(new[] { (byte)count }).ToArray());

        public static byte[] WriteRequest(int address, IList<byte> data) =>
            WithChecksum(new[] { WriteMemory, (byte)data.Count }.Concat(Address(address)).Concat(data));

        /// <summary>
        /// The length of the whole request frame that starts with these two bytes.
        /// </summary>
        public static int RequestLength(byte command, byte length) => command == WriteMemory ? length + 7 : length;

        /// <summary>
        /// A reply: start byte, ACK or NACK, the body, with the CRC.
        /// </summary>
        public static byte[] Reply(bool ack, params byte[] body) =>
            WithChecksum(new[] { ReplyStart, ack ? Ack : Nack }.Concat(body));

        /// <summary>
        /// True when the frame ends with the CRC of the bytes before it.
        /// </summary>
        public static bool IsValid(IList<byte> frame) =>
            frame.Count >= 4 && Checksum.Check(frame, (uint)frame.Count, PolynomialUnitType.User);

        /// <summary>
        /// True when the frame is a valid reply with an ACK.
        /// </summary>
        public static bool IsAck(IList<byte> frame) => IsValid(frame) && frame[0] == ReplyStart && frame[1] == Ack;

        /// <summary>
        /// The key that unlocks the settings memory for the seed; byte-swapped it locks it.
        /// </summary>
        public static ushort Key(byte seedHigh, byte seedLow, bool lockMemory)
        {
            ushort key = (ushort)Checksum.Calculate(new List<byte> { seedHigh, seedLow }, 2, PolynomialUnitType.Unlock);
            return lockMemory ? (ushort)((key << 8) | (key >> 8)) : key;
        }

        private static IEnumerable<byte> Address(int address) =>
            new[] { (byte)(address >> 16), (byte)(address >> 8), (byte)address };

        private static byte[] WithChecksum(IEnumerable<byte> frame)
        {
            var queue = new Queue<byte>(frame);
            Checksum.Append(queue, PolynomialUnitType.User);
            return queue.ToArray();
        }
    }
}
