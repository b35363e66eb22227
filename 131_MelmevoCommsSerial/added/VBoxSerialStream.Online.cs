using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// Reads the stream a VBOX unit sends on its serial port into <see cref="VBoxSerialMessage"/>s,
    /// for the online connections (the VBOX Test Suite's online sessions). The layout is the one
    /// the set-up API (123's <c>CommsRoutines</c>) reads: the <see cref="Header"/> text, one byte,
    /// the channel mask (4 bytes, high byte first), five more bytes, then the fields of the
    /// channels the mask names in bit order (widths in <see cref="ChannelWidths"/>, high byte first)
    /// and the CRC-16 (<see cref="PolynomialUnitType.User"/>) of every byte before it, high byte
    /// first. A channel not in a message keeps the value last received.
    /// </summary>
    public class VBoxSerialStream
    {
        /// <summary>The text a VBOX message starts with.</summary>
        public const string Header = "$VBOX3i";

        /// <summary>Where the channel mask starts, counted from the header's first byte.</summary>
        public const int MaskOffset = 8;

        /// <summary>Where the channels' fields start, counted from the header's first byte.</summary>
        public const int DataOffset = 3 + 14;

        /// <summary>The CRC after the fields.</summary>
        public const int ChecksumLength = 2;

        /// <summary>
        /// The bytes of each channel of the mask, bit 0 first; the same widths as 123's
        /// <c>CalculateStandardChannelsMessageLength</c>.
        /// </summary>
        public static readonly int[] ChannelWidths =
        {
            1, 3, 4, 4, 2, 2, 3, 2, 2, 2, 4, 4, 4, 4, 4, 4,
            1, 1, 2, 2, 2, 2, 2, 2, 4, 4, 2, 3, 4, 2, 2, 2,
        };

        private static readonly byte[] HeaderBytes = Encoding.ASCII.GetBytes(Header);

        private readonly List<byte> buffer = new List<byte>();
        private readonly VBoxData vbox = new VBoxData { KalmanFilterCode = -1 };
        private readonly CanData can = new CanData();

        /// <summary>Raised with the messages found in the bytes of one <see cref="Add"/>.</summary>
        public event EventHandler<VBoxSerialMessageEventArgs> MessagesReceived;

        /// <summary>Messages dropped because their CRC did not match.</summary>
        public long ChecksumErrors { get; private set; }

        /// <summary>
        /// The length of a whole message with the channel mask given: header and mask bytes, the
        /// fields and the CRC.
        /// </summary>
        public static int MessageLength(uint channels)
        {
            int length = DataOffset + ChecksumLength;
            for (int bit = 0; bit < 32; bit++)
            {
                if ((channels & (1u << bit)) != 0)
                {
                    length += ChannelWidths[bit];
                }
            }

            return length;
        }

        /// <summary>
        /// Forgets bytes not yet read; the next message is numbered 1 again.
        /// </summary>
        public void Reset()
        {
            lock (this.buffer)
            {
                this.buffer.Clear();
                VBoxSerialMessage.ResetMessageCount();
            }
        }

        /// <summary>
        /// Takes the bytes received and returns the whole messages found so far (also passed to
        /// <see cref="MessagesReceived"/>); a message cut short waits for the next bytes.
        /// </summary>
        public VBoxSerialMessage[] Add(IEnumerable<byte> received)
        {
            var messages = new List<VBoxSerialMessage>();
            lock (this.buffer)
            {
                this.buffer.AddRange(received);
                while (true)
                {
                    int start = this.FindHeader();
                    if (start < 0)
                    {
                        // Keeps a header's start that may go on in the next bytes.
                        this.buffer.RemoveRange(0, Math.Max(0, this.buffer.Count - (HeaderBytes.Length - 1)));
                        break;
                    }

                    this.buffer.RemoveRange(0, start);
                    if (this.buffer.Count < DataOffset)
                    {
                        break;
                    }

                    uint channels = (uint)ReadFromMessage(this.buffer, MaskOffset, 4);
                    int length = MessageLength(channels);
                    if (this.buffer.Count < length)
                    {
                        break;
                    }

                    if (Checksum.Check(this.buffer, (uint)length, PolynomialUnitType.User))
                    {
                        this.UpdateVBoxData(channels);
                        messages.Add(new VBoxSerialMessage(this.vbox, this.can));
                    }
                    else
                    {
                        this.ChecksumErrors++;
                    }

                    this.buffer.RemoveRange(0, length);
                }
            }

            if (messages.Count > 0)
            {
                this.MessagesReceived?.Invoke(this, new VBoxSerialMessageEventArgs(messages.ToArray()));
            }

            return messages.ToArray();
        }

        private int FindHeader()
        {
            for (int i = 0; i + HeaderBytes.Length <= this.buffer.Count; i++)
            {
                int j = 0;
                while (j < HeaderBytes.Length && this.buffer[i + j] == HeaderBytes[j])
                {
                    j++;
                }

                if (j == HeaderBytes.Length)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>Reads count bytes high byte first.</summary>
        private static int ReadFromMessage(List<byte> data, int startIndex, int count)
        {
            int value = 0;
            while (count-- > 0)
            {
                value <<= 8;
                value |= data[startIndex++];
            }

            return value;
        }

        /// <summary>
        /// The standard channels' fields in bit order, scaled as 123's <c>UpdateVBoxData</c> does;
        /// the fields it keeps only as numbered extra channels are passed over.
        /// </summary>
        private void UpdateVBoxData(uint channels)
        {
            int readIndex = DataOffset;
            for (int bit = 0; bit < 32; bit++)
            {
                if ((channels & (1u << bit)) == 0)
                {
                    continue;
                }

                int raw = ReadFromMessage(this.buffer, readIndex, ChannelWidths[bit]);
                readIndex += ChannelWidths[bit];
                switch (bit)
                {
                    case 0:
                        // Bit 7 DGPS, bit 6 brake trigger, bit 5 dual antenna; the rest the satellites.
                        this.vbox.Dgps = (raw & 0x80) != 0;
                        this.vbox.BrakeTrigger = (raw & 0x40) != 0;
                        this.vbox.DualAntenna = (raw & 0x20) != 0;
                        this.vbox.Satellites = (byte)(raw & 0x1F);
                        break;
                    case 1:
                        this.vbox.UtcTime = raw / 100.0;
                        break;
                    case 2:
                        this.vbox.LatitudeYMinutes = raw / 100000.0;
                        break;
                    case 3:
                        // Longitude comes with the opposite sign.
                        this.vbox.LongitudeXMinutes = -(raw / 100000.0);
                        break;
                    case 4:
                        this.vbox.SpeedKilometresPerHour = raw / 100.0 / SpeedConstants.KilometresPerHourToKnots;
                        break;
                    case 5:
                        this.vbox.Heading = raw / 100.0;
                        break;
                    case 6:
                        // 24 bits with their sign.
                        this.vbox.HeightMetres = ((raw & 0x00800000) != 0 ? raw - 0x01000000 : raw) / 100.0;
                        break;
                    case 7:
                        this.vbox.VerticalVelocityKilometresPerHour = (short)raw / 100.0 / SpeedConstants.KilometresPerHourToMetresPerSecond;
                        break;
                    case 8:
                        this.vbox.LongitudinalAccelerationG = (short)raw / 100.0;
                        break;
                    case 9:
                        this.vbox.LateralAccelerationG = (short)raw / 100.0;
                        break;
                    case 16:
                        this.vbox.GlonassSatellites = (byte)raw;
                        break;
                    case 17:
                        this.vbox.GpsSatellites = (byte)raw;
                        break;
                    case 21:
                        this.vbox.SerialNumber = (short)raw;
                        break;
                    case 22:
                        this.vbox.KalmanFilterCode = (short)raw;
                        break;
                    case 23:
                        this.vbox.SolutionType = new SolutionType((short)raw);
                        break;
                    case 24:
                        this.vbox.SpeedQualityKilometersPerHour = (uint)raw / 100.0 / SpeedConstants.KilometresPerHourToKnots;
                        break;
                    case 28:
                        this.vbox.TriggerEventTimeSeconds = BitConverter.ToSingle(BitConverter.GetBytes(raw), 0);
                        break;
                }
            }
        }
    }
}
