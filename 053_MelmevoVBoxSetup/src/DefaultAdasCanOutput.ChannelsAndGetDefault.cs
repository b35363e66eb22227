/*
 * Builds the default CAN output definitions for a fixed set of ADAS channel identifiers:
 * 0x30A–0x312, 0x315–0x321 and 0x325–0x328. Each private property creates one to three
 * CanFullSignal descriptions and wraps them in VBoxCanInformation entries inside a VBoxCanChannel
 * for its identifier. GetDefault is the only public entry point. It switches on the identifier to
 * a per-identifier Default method, which returns the matching property, and the result is the same
 * for every AdasMode. An identifier outside the list shows a message box and yields an empty
 * channel with identifier 0.
 */
using System;
using System.Windows;

namespace Melmevo.VBox.Setup
{
    public static class DefaultAdasCanOutput
    {
        /// <summary>
        /// Channel 0x30A uses identifier 0x30A for both the signal and the channel: one unsigned
        /// 8-bit field at start bit 24.
        /// </summary>
        private static VBoxCanChannel Adas0x30A
        {
            // This getter runs on every read and constructs a new signal and a new VBoxCanChannel,
            // so no channel instance is shared between calls.
            get
            {
                // The one-element array only holds the signal. Every following line writes element
                // 0, and only that element is passed on.
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.SBW;
                signals[0].Units = string.Empty;
                signals[0].Identifier = 0x30A;
                // DataLengthCode 8 is used by every definition in this class.
                signals[0].DataLengthCode = 8;
                // Every default here uses a standard identifier, with IsExtended false.
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                // With scale 1 and offset 0, the raw value is taken as it stands.
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x30A, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x30B has a timestamp signal with Identifier 0x30A, the same identifier as the
        /// 0x30A channel's signal; it occupies 24 bits from start bit 56.
        /// </summary>
        private static VBoxCanChannel Adas0x30B
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.SBW_TIMESTAMP;
                signals[0].Units = "Seconds";
                signals[0].Identifier = 0x30A;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                // Read as raw × Scale + Offset, a raw count of 250 gives 2.5 seconds, and the
                // largest 24-bit raw value, 16777215, gives 167772.15 seconds.
                signals[0].Scale = 0.01;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 56;
                signals[0].Length = 24;

                return new VBoxCanChannel(0x30B, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x30C reads an 8-bit field at start bit 24 of identifier 0x30C. It is the first
        /// of three channels whose signals share that identifier.
        /// </summary>
        private static VBoxCanChannel Adas0x30C
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LaneState_Lft;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x30C;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x30C, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x30D takes the next byte-wide field of identifier 0x30C, at start bit 32.
        /// </summary>
        private static VBoxCanChannel Adas0x30D
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LaneDetectLft;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x30C;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 32;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x30D, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x30E completes the 0x30C group with the 24-bit timestamp at start bit 56, at
        /// 0.01 seconds per count.
        /// </summary>
        private static VBoxCanChannel Adas0x30E
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LdwTimestamp_Lft;
                signals[0].Units = "Seconds";
                signals[0].Identifier = 0x30C;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 0.01;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 56;
                signals[0].Length = 24;

                return new VBoxCanChannel(0x30E, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x30F starts the group whose signals carry identifier 0x30D: 8 bits at start bit
        /// 24.
        /// </summary>
        private static VBoxCanChannel Adas0x30F
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LaneState_Rgt;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x30D;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x30F, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x310 reads the field at start bit 32 of identifier 0x30D.
        /// </summary>
        private static VBoxCanChannel Adas0x310
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LaneDetect_Rgt;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x30D;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 32;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x310, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x311 holds the 24-bit timestamp of identifier 0x30D at start bit 56, again at
        /// 0.01 seconds per count.
        /// </summary>
        private static VBoxCanChannel Adas0x311
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LdwTimestamp_Rgt;
                signals[0].Units = "Seconds";
                signals[0].Identifier = 0x30D;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 0.01;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 56;
                signals[0].Length = 24;

                return new VBoxCanChannel(0x311, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x312 carries two VBoxCanInformation entries, both from identifier 0x30E: 8 bits
        /// at start bit 24, then 8 bits at start bit 32, in that array order.
        /// </summary>
        private static VBoxCanChannel Adas0x312
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LdwDetect_Lft;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x30E;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 8;

                // A second holder array is built the same way for the second field; only the name
                // and start bit differ from the first.
                DataSource.CanFullSignal[] signals2 = { new DataSource.CanFullSignal() };
                signals2[0].Name = DefaultAdasChannelsDisplayNames.LdwState_Lft;
                signals2[0].Units = "N/A";
                signals2[0].Identifier = 0x30E;
                signals2[0].DataLengthCode = 8;
                signals2[0].IsExtended = false;
                signals2[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals2[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals2[0].Scale = 1;
                signals2[0].Offset = 0;
                signals2[0].Maximum = 0;
                signals2[0].Minimum = 0;
                signals2[0].StartBit = 32;
                signals2[0].Length = 8;

                // The multi-signal VBoxCanChannel constructor takes the information entries as an
                // array, here with two elements.
                return new VBoxCanChannel(0x312, new VBoxCanInformation[] { new VBoxCanInformation(signals[0], string.Empty, false), new VBoxCanInformation(signals2[0], string.Empty, false) });
            }
        }

        /// <summary>
        /// Channel 0x315 reads the byte at start bit 48 of identifier 0x30E, the field after the
        /// two used by channel 0x312.
        /// </summary>
        private static VBoxCanChannel Adas0x315
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LaneState_Rgt;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x30E;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 48;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x315, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Start bit 56 with 24 bits, the same timestamp layout as the other sources.
        /// </summary>
        private static VBoxCanChannel Adas0x316
        {
            // Channel 0x316 reads its timestamp from identifier 0x30F, at 0.01 seconds per count.
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LdwTimestamp_Rgt;
                signals[0].Units = "Seconds";
                signals[0].Identifier = 0x30F;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 0.01;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 56;
                signals[0].Length = 24;

                return new VBoxCanChannel(0x316, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x317 pairs two 8-bit fields of identifier 0x30F, at start bits 24 and 32.
        /// </summary>
        private static VBoxCanChannel Adas0x317
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LdwDetect_Rgt;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x30F;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 8;

                DataSource.CanFullSignal[] signals2 = { new DataSource.CanFullSignal() };
                signals2[0].Name = DefaultAdasChannelsDisplayNames.LdwState_Rgt;
                signals2[0].Units = "N/A";
                signals2[0].Identifier = 0x30F;
                signals2[0].DataLengthCode = 8;
                signals2[0].IsExtended = false;
                signals2[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals2[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals2[0].Scale = 1;
                signals2[0].Offset = 0;
                signals2[0].Maximum = 0;
                signals2[0].Minimum = 0;
                signals2[0].StartBit = 32;
                signals2[0].Length = 8;

                return new VBoxCanChannel(0x317, new VBoxCanInformation[] { new VBoxCanInformation(signals[0], string.Empty, false), new VBoxCanInformation(signals2[0], string.Empty, false) });
            }
        }

        /// <summary>
        /// Channel 0x318 takes the byte at start bit 48 of identifier 0x30F.
        /// </summary>
        private static VBoxCanChannel Adas0x318
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LaneState_Rt2;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x30F;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 48;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x318, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x319 reads the 24-bit field at start bit 56 of identifier 0x30F, in seconds at
        /// 0.01 per count.
        /// </summary>
        private static VBoxCanChannel Adas0x319
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LdwTimestamp_Rt2;
                signals[0].Units = "Seconds";
                signals[0].Identifier = 0x30F;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 0.01;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 56;
                signals[0].Length = 24;

                return new VBoxCanChannel(0x319, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x31A reads the byte at start bit 32 of identifier 0x30F.
        /// </summary>
        private static VBoxCanChannel Adas0x31A
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.LaneDetect_Rt2;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x30F;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 32;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x31A, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x31B has three entries from identifier 0x312. Their array order is start bits
        /// 24, 48 and 32, so the entries are not sorted by bit position.
        /// </summary>
        private static VBoxCanChannel Adas0x31B
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.ApaSysType;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x312;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 8;

                DataSource.CanFullSignal[] signals2 = { new DataSource.CanFullSignal() };
                signals2[0].Name = DefaultAdasChannelsDisplayNames.ApaSysMode;
                signals2[0].Units = "N/A";
                signals2[0].Identifier = 0x312;
                signals2[0].DataLengthCode = 8;
                signals2[0].IsExtended = false;
                signals2[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals2[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals2[0].Scale = 1;
                signals2[0].Offset = 0;
                signals2[0].Maximum = 0;
                signals2[0].Minimum = 0;
                signals2[0].StartBit = 48;
                signals2[0].Length = 8;

                // This third field, at start bit 32, is listed last in the array even though its
                // bits lie between the other two.
                DataSource.CanFullSignal[] signals3 = { new DataSource.CanFullSignal() };
                signals3[0].Name = DefaultAdasChannelsDisplayNames.BsmLeft;
                signals3[0].Units = "N/A";
                signals3[0].Identifier = 0x312;
                signals3[0].DataLengthCode = 8;
                signals3[0].IsExtended = false;
                signals3[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals3[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals3[0].Scale = 1;
                signals3[0].Offset = 0;
                signals3[0].Maximum = 0;
                signals3[0].Minimum = 0;
                signals3[0].StartBit = 32;
                signals3[0].Length = 8;

                return new VBoxCanChannel(0x31B, new VBoxCanInformation[] { new VBoxCanInformation(signals[0], string.Empty, false), new VBoxCanInformation(signals2[0], string.Empty, false), new VBoxCanInformation(signals3[0], string.Empty, false) });
            }
        }

        /// <summary>
        /// Channel 0x31C reads an 8-bit field at start bit 32 of identifier 0x312.
        /// </summary>
        private static VBoxCanChannel Adas0x31C
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.BsmRight;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x312;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 32;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x31C, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x31D reads the 24-bit field at start bit 56 of identifier 0x312, at 0.01
        /// seconds per count.
        /// </summary>
        private static VBoxCanChannel Adas0x31D
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.ApaTimestamp;
                signals[0].Units = "Seconds";
                signals[0].Identifier = 0x312;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 0.01;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 56;
                signals[0].Length = 24;

                return new VBoxCanChannel(0x31D, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x31E reads a full 32-bit unsigned field from start bit 24 of identifier 0x315,
        /// in metres with scale 1.
        /// </summary>
        private static VBoxCanChannel Adas0x31E
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.FcwCorridorWidth;
                signals[0].Units = "Metres";
                signals[0].Identifier = 0x315;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 32;

                return new VBoxCanChannel(0x31E, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x31F reads a 12-bit field at start bit 60 of identifier 0x315; it is the only
        /// default in this class with a non-zero offset.
        /// </summary>
        private static VBoxCanChannel Adas0x31F
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.PropBrakingDeceleration;
                signals[0].Units = "m/s²";
                signals[0].Identifier = 0x315;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                // Read as raw × Scale + Offset, raw 0 gives −120 m/s², each raw step adds 0.01,
                // and raw 1000 gives −110.
                signals[0].Scale = 0.01;
                signals[0].Offset = -120;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 60;
                signals[0].Length = 12;

                return new VBoxCanChannel(0x31F, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x320 carries three 8-bit fields of identifier 0x316, at start bits 32, 40 and
        /// 48, in that array order.
        /// </summary>
        private static VBoxCanChannel Adas0x320
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.FcwHWarning;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x316;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 32;
                signals[0].Length = 8;

                
                // Each field gets its own holder array and CanFullSignal; the three differ only in
                // name and start bit.
                DataSource.CanFullSignal[] signals2 = { new DataSource.CanFullSignal() };
                signals2[0].Name = DefaultAdasChannelsDisplayNames.FcwPartialBrakingFault;
                signals2[0].Units = "N/A";
                signals2[0].Identifier = 0x316;
                signals2[0].DataLengthCode = 8;
                signals2[0].IsExtended = false;
                signals2[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals2[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals2[0].Scale = 1;
                signals2[0].Offset = 0;
                signals2[0].Maximum = 0;
                signals2[0].Minimum = 0;
                signals2[0].StartBit = 40;
                signals2[0].Length = 8;

                DataSource.CanFullSignal[] signals3 = { new DataSource.CanFullSignal() };
                signals3[0].Name = DefaultAdasChannelsDisplayNames.FcwFullBraking;
                signals3[0].Units = "N/A";
                signals3[0].Identifier = 0x316;
                signals3[0].DataLengthCode = 8;
                signals3[0].IsExtended = false;
                signals3[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals3[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals3[0].Scale = 1;
                signals3[0].Offset = 0;
                signals3[0].Maximum = 0;
                signals3[0].Minimum = 0;
                signals3[0].StartBit = 48;
                signals3[0].Length = 8;

                return new VBoxCanChannel(0x320, new VBoxCanInformation[] { new VBoxCanInformation(signals[0], string.Empty, false), new VBoxCanInformation(signals2[0], string.Empty, false), new VBoxCanInformation(signals3[0], string.Empty, false) });
            }
        }

        /// <summary>
        /// Channel 0x321 reads the 24-bit timestamp of identifier 0x316 at start bit 56.
        /// </summary>
        private static VBoxCanChannel Adas0x321
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.FcwTimestamp;
                signals[0].Units = "Seconds";
                signals[0].Identifier = 0x316;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 0.01;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 56;
                signals[0].Length = 24;

                return new VBoxCanChannel(0x321, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x325 reads the byte at start bit 32 of identifier 0x318.
        /// </summary>
        private static VBoxCanChannel Adas0x325
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.FcwWarningSensitivity;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x318;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 32;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x325, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x326 reads the byte at start bit 24 of identifier 0x31A.
        /// </summary>
        private static VBoxCanChannel Adas0x326
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = DefaultAdasChannelsDisplayNames.FcwPartialBraking;
                signals[0].Units = "N/A";
                signals[0].Identifier = 0x31A;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 8;

                return new VBoxCanChannel(0x326, new VBoxCanInformation(signals[0], string.Empty, false));
            }
        }

        /// <summary>
        /// Channel 0x327 mixes identifiers: a 32-bit float from 0x312, plus an 8-bit field and a
        /// 24-bit timestamp from 0x30D.
        /// </summary>
        private static VBoxCanChannel Adas0x327
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                // The signal's Name is a literal string. The display name passed to
                // VBoxCanInformation further down comes from DefaultAdasChannelsDisplayNames.
                signals[0].Name = "Angle_tg2";
                signals[0].Units = "\u00B0";
                signals[0].Identifier = 0x312;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                // Unsigned32bitFloat with Length 32 reads the field as a 32-bit float, and scale 1
                // leaves it as read.
                signals[0].DataFormat = DataSource.DataFormat.Unsigned32bitFloat;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 32;

                DataSource.CanFullSignal[] signals2 = { new DataSource.CanFullSignal() };
                signals2[0].Name = "Status_tg2";
                signals2[0].Units = "RTK";
                signals2[0].Identifier = 0x30D;
                signals2[0].DataLengthCode = 8;
                signals2[0].IsExtended = false;
                signals2[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals2[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals2[0].Scale = 1;
                signals2[0].Offset = 0;
                signals2[0].Maximum = 0;
                signals2[0].Minimum = 0;
                signals2[0].StartBit = 32;
                signals2[0].Length = 8;

                DataSource.CanFullSignal[] signals3 = { new DataSource.CanFullSignal() };
                signals3[0].Name = "LKTime_tg2";
                signals3[0].Units = "Seconds";
                signals3[0].Identifier = 0x30D;
                signals3[0].DataLengthCode = 8;
                signals3[0].IsExtended = false;
                signals3[0].DataFormat = DataSource.DataFormat.Unsigned;
                signals3[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals3[0].Scale = 0.01;
                signals3[0].Offset = 0;
                signals3[0].Maximum = 0;
                signals3[0].Minimum = 0;
                signals3[0].StartBit = 56;
                signals3[0].Length = 24;

                // Unlike the earlier channels, this uses the VBoxCanInformation overload that
                // takes a display name as its first argument.
                return new VBoxCanChannel(0x327, new VBoxCanInformation[] { new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Angle_tg2, signals[0], string.Empty, false), new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_tg2, signals2[0], string.Empty, false), new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LkTime_tg2, signals3[0], string.Empty, false) });
            }
        }

        /// <summary>
        /// Channel 0x328 reads two 32-bit floats in metres from identifier 0x30A, at start bits 24
        /// and 56. These are the same two positions CanPassThrough uses for its float outputs.
        /// </summary>
        private static VBoxCanChannel Adas0x328
        {
            get
            {
                DataSource.CanFullSignal[] signals = { new DataSource.CanFullSignal() };
                signals[0].Name = "LnRtg1_tg2";
                signals[0].Units = "Metres";
                signals[0].Identifier = 0x30A;
                signals[0].DataLengthCode = 8;
                signals[0].IsExtended = false;
                signals[0].DataFormat = DataSource.DataFormat.Unsigned32bitFloat;
                signals[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals[0].Scale = 1;
                signals[0].Offset = 0;
                signals[0].Maximum = 0;
                signals[0].Minimum = 0;
                signals[0].StartBit = 24;
                signals[0].Length = 32;

                DataSource.CanFullSignal[] signals2 = { new DataSource.CanFullSignal() };
                signals2[0].Name = "LaRtg1_tg2";
                signals2[0].Units = "Metres";
                signals2[0].Identifier = 0x30A;
                signals2[0].DataLengthCode = 8;
                signals2[0].IsExtended = false;
                signals2[0].DataFormat = DataSource.DataFormat.Unsigned32bitFloat;
                signals2[0].ByteOrder = DataSource.ByteOrder.MotorolaMsb;
                signals2[0].Scale = 1;
                signals2[0].Offset = 0;
                signals2[0].Maximum = 0;
                signals2[0].Minimum = 0;
                signals2[0].StartBit = 56;
                signals2[0].Length = 32;

                // Both entries use the named overload, each with its own display name.
                return new VBoxCanChannel(0x328, new VBoxCanInformation[] { new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LnRtg1_tg2, signals[0], string.Empty, false), new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LaRtg1_tg2, signals2[0], string.Empty, false) });
            }
        }

        /// <summary>
        /// Returns the default definition for one identifier; only the 26 identifiers in the cases
        /// below are recognised. mode is passed on, but each Default method returns the same
        /// definition for every AdasMode.
        /// </summary>
        public static VBoxCanChannel GetDefault(int identifier, AdasMode mode)
        {
            switch (identifier)
            {
                case 0x30A:
                    return Default0x30A(mode);
                case 0x30B:
                    return Default0x30B(mode);
                case 0x30C:
                    return Default0x30C(mode);
                case 0x30D:
                    return Default0x30D(mode);
                case 0x30E:
                    return Default0x30E(mode);
                case 0x30F:
                    return Default0x30F(mode);
                case 0x310:
                    return Default0x310(mode);
                case 0x311:
                    return Default0x311(mode);
                case 0x312:
                    return Default0x312(mode);
                case 0x315:
                    return Default0x315(mode);
                case 0x316:
                    return Default0x316(mode);
                case 0x317:
                    return Default0x317(mode);
                case 0x318:
                    return Default0x318(mode);
                case 0x319:
                    return Default0x319(mode);
                case 0x31A:
                    return Default0x31A(mode);
                case 0x31B:
                    return Default0x31B(mode);
                case 0x31C:
                    return Default0x31C(mode);
                case 0x31D:
                    return Default0x31D(mode);
                case 0x31E:
                    return Default0x31E(mode);
                case 0x31F:
                    return Default0x31F(mode);
                case 0x320:
                    return Default0x320(mode);
                case 0x321:
                    return Default0x321(mode);
                case 0x325:
                    return Default0x325(mode);
                case 0x326:
                    return Default0x326(mode);
                case 0x327:
                    return Default0x327(mode);
                case 0x328:
                    return Default0x328(mode);

                // Any other identifier, such as 0x313 or 0x322, shows a modal message box and then
                // returns an empty channel instead of throwing.
                default:
                    // "X2" prints uppercase hexadecimal with at least two digits, so 0x313 appears
                    // as 0x313 and 5 as 0x05.
                    MessageBox.Show("DefaultAdasCanOutput.GetDefault" + Environment.NewLine +
                        "No default value for specified identifier 0x" + identifier.ToString("X2") + ".");
                    // The fallback channel has identifier 0 and an empty information array.
                    return new VBoxCanChannel(0x00, new VBoxCanInformation[] { });
            }
        }

        /// <summary>
        /// Returns a freshly built 0x30A definition; the result is the same for every AdasMode.
        /// </summary>
        private static VBoxCanChannel Default0x30A(AdasMode mode)
        {
            // Placeholders only
            return Adas0x30A;
        }

        /// <summary>
        /// Returns a new 0x30B timestamp definition whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x30B(AdasMode mode)
        {
            // Placeholders only
            return Adas0x30B;
        }

        /// <summary>
        /// Returns a new 0x30C definition with its single byte field, the same for any mode.
        /// </summary>
        private static VBoxCanChannel Default0x30C(AdasMode mode)
        {
            // Placeholders only
            return Adas0x30C;
        }

        /// <summary>
        /// Returns a new 0x30D definition; every AdasMode yields the same one.
        /// </summary>
        private static VBoxCanChannel Default0x30D(AdasMode mode)
        {
            // Placeholders only
            return Adas0x30D;
        }

        /// <summary>
        /// Returns a new 0x30E timestamp definition, the same for any mode.
        /// </summary>
        private static VBoxCanChannel Default0x30E(AdasMode mode)
        {
            // Placeholders only
            return Adas0x30E;
        }

        /// <summary>
        /// Returns a new 0x30F definition whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x30F(AdasMode mode)
        {
            // Placeholders only
            return Adas0x30F;
        }

        /// <summary>
        /// Returns a new 0x310 definition, the same for every mode.
        /// </summary>
        private static VBoxCanChannel Default0x310(AdasMode mode)
        {
            // Placeholders only
            return Adas0x310;
        }

        /// <summary>
        /// Returns a new 0x311 timestamp definition whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x311(AdasMode mode)
        {
            // Placeholders only
            return Adas0x311;
        }

        /// <summary>
        /// Returns a fresh 0x312 definition with its two information entries, the same for any
        /// mode.
        /// </summary>
        private static VBoxCanChannel Default0x312(AdasMode mode)
        {
            // Placeholders only
            return Adas0x312;
        }

        /// <summary>
        /// Returns a new 0x315 definition whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x315(AdasMode mode)
        {
            // Placeholders only
            return Adas0x315;
        }

        /// <summary>
        /// Returns a new 0x316 timestamp definition, the same for every mode.
        /// </summary>
        private static VBoxCanChannel Default0x316(AdasMode mode)
        {
            // Placeholders only
            return Adas0x316;
        }

        /// <summary>
        /// Returns a fresh 0x317 definition with two information entries, whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x317(AdasMode mode)
        {
            // Placeholders only
            return Adas0x317;
        }

        /// <summary>
        /// Returns a new 0x318 definition, the same for any mode.
        /// </summary>
        private static VBoxCanChannel Default0x318(AdasMode mode)
        {
            // Placeholders only
            return Adas0x318;
        }

        /// <summary>
        /// Returns a new 0x319 timestamp definition whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x319(AdasMode mode)
        {
            // Placeholders only
            return Adas0x319;
        }

        /// <summary>
        /// Returns a new 0x31A definition, the same for every mode.
        /// </summary>
        private static VBoxCanChannel Default0x31A(AdasMode mode)
        {
            // Placeholders only
            return Adas0x31A;
        }

        /// <summary>
        /// Returns a fresh 0x31B definition with three information entries, whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x31B(AdasMode mode)
        {
            // Placeholders only
            return Adas0x31B;
        }

        /// <summary>
        /// Returns a new 0x31C definition, the same for any mode.
        /// </summary>
        private static VBoxCanChannel Default0x31C(AdasMode mode)
        {
            // Placeholders only
            return Adas0x31C;
        }

        /// <summary>
        /// Returns a new 0x31D timestamp definition whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x31D(AdasMode mode)
        {
            // Placeholders only
            return Adas0x31D;
        }

        /// <summary>
        /// Returns a new 0x31E definition with its 32-bit field, the same for every mode.
        /// </summary>
        private static VBoxCanChannel Default0x31E(AdasMode mode)
        {
            // Placeholders only
            return Adas0x31E;
        }

        /// <summary>
        /// Returns a new 0x31F definition with its offset field, whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x31F(AdasMode mode)
        {
            // Placeholders only
            return Adas0x31F;
        }

        /// <summary>
        /// Returns a fresh 0x320 definition with three information entries, the same for any mode.
        /// </summary>
        private static VBoxCanChannel Default0x320(AdasMode mode)
        {
            // Placeholders only
            return Adas0x320;
        }

        /// <summary>
        /// Returns a new 0x321 timestamp definition whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x321(AdasMode mode)
        {
            // Placeholders only
            return Adas0x321;
        }

        /// <summary>
        /// Returns a new 0x325 definition, the same for every mode.
        /// </summary>
        private static VBoxCanChannel Default0x325(AdasMode mode)
        {
            // Placeholders only
            return Adas0x325;
        }

        /// <summary>
        /// Returns a new 0x326 definition whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x326(AdasMode mode)
        {
            // Placeholders only
            return Adas0x326;
        }

        /// <summary>
        /// Returns a fresh 0x327 definition with three named entries, the same for any mode.
        /// </summary>
        private static VBoxCanChannel Default0x327(AdasMode mode)
        {
            // Placeholders only
            return Adas0x327;
        }

        /// <summary>
        /// Returns a fresh 0x328 definition with two named float entries, whatever the mode.
        /// </summary>
        private static VBoxCanChannel Default0x328(AdasMode mode)
        {
            // Placeholders only
            return Adas0x328;
        }

    }
}
