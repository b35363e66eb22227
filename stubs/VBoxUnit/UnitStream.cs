// Stand-in for a VBOX unit (a device): the stream of its standard channels on the serial line, in
// the layout the online connection reads (Melmevo.Comms.Serial.VBoxSerialStream).
using System.Collections.Generic;
using System.Text;
using Melmevo.Comms.Serial;
using Melmevo.Core;

namespace VBoxUnit
{
    public sealed partial class Unit
    {
        /// <summary>
        /// The message of the channels the mask names: the header, a separator, the mask, five
        /// bytes unread, each raw field (high byte first, the width of its bit) and the CRC.
        /// </summary>
        public static byte[] VBoxMessage(uint channels, params int[] fields)
        {
            var message = new Queue<byte>(Encoding.ASCII.GetBytes(VBoxSerialStream.Header + ","));
            foreach (byte b in BigEndian((int)channels))
            {
                message.Enqueue(b);
            }
            for (int i = 0; i < VBoxSerialStream.DataOffset - VBoxSerialStream.MaskOffset - 4; i++)
            {
                message.Enqueue(0);
            }
            int field = 0;
            for (int bit = 0; bit < 32; bit++)
            {
                if ((channels & (1u << bit)) == 0)
                {
                    continue;
                }
                int value = field < fields.Length ? fields[field++] : 0;
                for (int shift = 8 * (VBoxSerialStream.ChannelWidths[bit] - 1); shift >= 0; shift -= 8)
                {
                    message.Enqueue((byte)(value >> shift));
                }
            }
            Checksum.Append(message, PolynomialUnitType.User);
            return message.ToArray();
        }

        /// <summary>Sends one message of the channels the mask names with the raw fields given.</summary>
        public void SendVBoxMessage(uint channels, params int[] fields)
        {
            line.Write(VBoxMessage(channels, fields));
        }
    }
}
