/*
 * Splits the character stream from a CANUSBDevice into messages and passes each one to the
 * subclass's NewMessage. Device events queue the characters. A background task started in the
 * constructor takes them, cuts a message at each '\r' 't' pair and calls NewMessage on its own
 * thread. Helpers convert hex text to bytes and read big-endian numbers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melmevo.VBOX.CANReader
{
    public abstract class CANReaderBase
    {
        private readonly CANUSBDevice device;

        private BlockingCollection<char> receivedBuffer = new BlockingCollection<char>();

        public CANReaderBase(CANUSBDevice device)
        {
            Task.Run(() => ProcessIncomingData());
            this.device = device;
            device.NewData += Device_NewData;
        }

        private void Device_NewData(object sender, EventArgs e)
        {
            NewData((char[])sender);
        }

        internal abstract void NewMessage(string dataStr);

        private void NewData(char[] inboundBuffer)
        {
            inboundBuffer.ToList().ForEach(b => receivedBuffer.Add(b));
        }

        private DataSample _currentSample = new DataSample();
        private char[] msgdelim = new char[] { '\r', 't' };
        private void ProcessIncomingData()
        {
            var i = 0;
            List<char> currentMsg = null;
            while (true)
            {

                if (receivedBuffer.Count <= 0)
                    continue;

                var c = receivedBuffer.Take();
                // i counts the delimiter characters matched so far. Text before the first pair is
                // dropped because currentMsg is still null, and a message is emitted only when the
                // next pair arrives.
                if (c == msgdelim[i])
                {
                    if (i < msgdelim.Length - 1)
                    {
                        i++;
                    }
                    else
                    {
                        if (currentMsg != null)
                            NewMessage(new string(currentMsg.ToArray()));
                        currentMsg = new List<char>();
                        i = 0;
                    }
                }
                else
                {
                    // A '\r' not followed by 't' is dropped, while a 't' without a preceding '\r'
                    // is kept as text.
                    i = c == msgdelim[0] ? 1 : 0;
                    if (currentMsg != null && i == 0)
                        currentMsg.Add(c);
                }
            }
        }

        /// <summary>
        /// '0A1B' gives 0x0A, 0x1B; an odd length makes Substring throw.
        /// </summary>
        protected byte[] StringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Reverses the big-endian bytes for BitConverter on a little-endian machine. Lengths other
        /// than 2, 4 and 8 throw. FF 9C gives -100.
        /// </summary>
        protected long GetIntFromMotorola(IEnumerable<byte> data, int startPos, int length)
        {
            var bytes = data.Skip(startPos).Take(length).Reverse().ToArray();
            if (length == 2)
                return BitConverter.ToInt16(bytes, 0);
            else if (length == 4)
                return BitConverter.ToInt32(bytes, 0);
            else if (length == 8)
                return BitConverter.ToInt64(bytes, 0);
            throw new NotSupportedException("Only support 16bit, 32bit and 64bit signed");
        }

        /// <summary>
        /// Shifts bytes in from the left, so any length up to eight works: 01 86 A0 gives 100000.
        /// </summary>
        protected ulong GetUIntFromMotorola(IEnumerable<byte> data, int startPos, int length)
        {
            var bytes = data.Skip(startPos).Take(length).ToArray();
            ulong val = 0;
            for (int index = 0; index < bytes.Count(); index++)
            {
                val <<= 8;
                val = val | bytes[index];
            }

            return val;
        }

        protected float GetFloatFromMotorola(IEnumerable<byte> data, int startPos)
        {
            return (float)BitConverter.ToSingle(data.Skip(startPos).Take(4).Reverse().ToArray(), 0);
        }

        ~CANReaderBase()
        {
            device.NewData -= Device_NewData;
        }
    }
}
