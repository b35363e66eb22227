using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melmevo.Comms.Serial.ComPort
{
    /// <summary>
    /// The requests of the display module (DSP03, <see cref="MfdProtocol"/>) and of the output
    /// test mode (the unit's debug velocity, <see cref="VBoxSubCommand.DebugVelocityMode"/>).
    /// </summary>
    public partial class ComPort
    {
        /// <summary>
        /// Reads size bytes of the display's memory in blocks of blockSize, then its parameter
        /// names, one a line, and the version of its memory layout; false, with whatever was read,
        /// when the display did not answer one of them.
        /// </summary>
        public bool MfdReadData(int serialNumber, List<byte> data, List<string> lineByLines, int size, int blockSize, out byte eepromVersion)
        {
            eepromVersion = 0;
            data.Clear();
            lineByLines.Clear();
            while (data.Count < size)
            {
                int count = Math.Min(Math.Min(blockSize, StandardProtocol.MaximumBlockSize), size - data.Count);
                byte[] block = MfdDataRequest(MfdProtocol.ReadRequest(serialNumber, data.Count, count));
                if (block == null || block.Length != count)
                {
                    return false;
                }
                data.AddRange(block);
            }

            for (int index = 0; index <= byte.MaxValue; index++)
            {
                byte[] name = MfdDataRequest(MfdProtocol.Request(MfdProtocol.ReadParameterName, serialNumber, (byte)index));
                if (name == null)
                {
                    return false;
                }
                if (name.Length == 0)
                {
                    break;
                }
                lineByLines.Add(Encoding.ASCII.GetString(name));
            }

            byte[] version = MfdDataRequest(MfdProtocol.Request(MfdProtocol.ReadEepromVersion, serialNumber));
            if (version == null || version.Length != 1)
            {
                return false;
            }
            eepromVersion = version[0];
            return true;
        }

        /// <summary>
        /// Writes the display's memory from its start in blocks of blockSize; false when a block
        /// was not acknowledged.
        /// </summary>
        public bool MfdWriteData(int serialNumber, byte[] data, int blockSize)
        {
            int size = Math.Min(blockSize, StandardProtocol.MaximumBlockSize);
            bool result = true;
            for (int offset = 0; result && offset < data.Length; offset += size)
            {
                result = StandardCommand(MfdProtocol.WriteRequest(serialNumber, offset, data.Skip(offset).Take(size).ToList()));
            }
            return result;
        }

        /// <summary>
        /// Puts the unit into debug velocity mode (its outputs follow the velocity sent with
        /// <see cref="SetDebugVelocity"/>) or back to its measured velocity.
        /// </summary>
        public bool SetDebugMode(bool enable) =>
            StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.DebugVelocityMode, enable ? (byte)1 : (byte)0));

        /// <summary>
        /// The velocity the unit outputs in debug velocity mode, in hundredths of the output's unit,
        /// most significant byte first.
        /// </summary>
        public bool SetDebugVelocity(ushort velocity) =>
            StandardCommand(StandardProtocol.VBoxRequest(VBoxSubCommand.DebugVelocityValue, (byte)(velocity >> 8), (byte)velocity));

        /// <summary>
        /// Sends a request answered with [FF, 01, n, n data bytes, CRC] and returns the data; null
        /// when no valid ACK came.
        /// </summary>
        private byte[] MfdDataRequest(byte[] request)
        {
            if (!IsOpen)
            {
                return null;
            }

            FlushRxTx();
            TxData(request);
            var header = new Queue<byte>();
            if (!WaitChar(MfdProtocol.ReplyHeaderLength, header, 1500))
            {
                return null;
            }

            var frame = header.ToList();
            // a NACK is [FF, 00, CRC]: its last byte is still to come
            int remaining = frame[1] == StandardProtocol.Ack ? frame[2] + 2 : 1;
            var rest = new Queue<byte>();
            if (!WaitChar((ushort)remaining, rest, 1500))
            {
                return null;
            }

            frame.AddRange(rest);
            return StandardProtocol.IsAck(frame) ? frame.Skip(MfdProtocol.ReplyHeaderLength).Take(frame[2]).ToArray() : null;
        }
    }
}
