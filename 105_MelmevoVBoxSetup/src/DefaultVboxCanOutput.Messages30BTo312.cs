/*
 * Supplies default CAN output layouts for eight consecutive standard-frame identifiers (IsExtended
 * = false), 779 to 786, with one static property per identifier. Each getter builds a
 * VBoxCanChannel from the numeric identifier and an array of VBoxCanInformation entries. Each
 * entry pairs a CanChannelDisplayNames value with a CanFullSignal that gives the signal's
 * position, width, format and scaling in an 8-byte frame, followed by an empty string and false.
 * Nothing is cached or shared between the properties, so reads can happen in any order and each
 * read returns newly built objects.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    internal static partial class DefaultVboxCanOutput
    {
        /// <summary>
        /// The property name gives the identifier in hexadecimal and the body gives it in decimal:
        /// 0x30B is 3 × 256 + 11 = 779. Both signals are 32-bit signed values in Metres with Scale
        /// 0.01 and Offset 0. Under the usual CAN rule of raw × Scale + Offset, a raw count of
        /// 12345 reads as 123.45 Metres.
        /// </summary>
        internal static VBoxCanChannel Default0x30B
        {
            // This is an expression-bodied getter, so every access builds a new channel and new
            // signals. A caller that edits the returned object does not change what later reads of
            // this property return. The 779 passed here is repeated in each signal's Identifier,
            // so all three values must be changed together.
            get => new VBoxCanChannel(
                779,
                new[]
                {
                    new VBoxCanInformation(
                        CanChannelDisplayNames.LngRsv_tg1,
                        new CanFullSignal
                        {
                            Name = "LngRsv_tg1",
                            Scale = 0.01,
                            Units = "Metres",
                            Length = 32,
                            StartBit = 24,
                            Identifier = 779,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                    new VBoxCanInformation(
                        CanChannelDisplayNames.LatRsv_tg1,
                        new CanFullSignal
                        {
                            Name = "LatRsv_tg1",
                            Scale = 0.01,
                            Units = "Metres",
                            Length = 32,
                            StartBit = 56,
                            Identifier = 779,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                });
        }

        /// <summary>
        /// 0x30C is 780. The layout matches 0x30B: two 32-bit signed Metres values at start bits 24
        /// and 56 with Scale 0.01. Only the identifier and the signal names differ.
        /// </summary>
        internal static VBoxCanChannel Default0x30C
        {
            // The two signal lengths add up to 32 + 32 = 64 bits, the full 8 bytes given by
            // DataLengthCode 8. Adding a third signal to this frame would need one of the existing
            // ones to be shortened.
            get => new VBoxCanChannel(
                780,
                new[]
                {
                    new VBoxCanInformation(
                        CanChannelDisplayNames.LngSsv_tg1,
                        new CanFullSignal
                        {
                            Name = "LngSsv_tg1",
                            Scale = 0.01,
                            Units = "Metres",
                            Length = 32,
                            StartBit = 24,
                            Identifier = 780,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                    new VBoxCanInformation(
                        CanChannelDisplayNames.LatSsv_tg1,
                        new CanFullSignal
                        {
                            Name = "LatSsv_tg1",
                            Scale = 0.01,
                            Units = "Metres",
                            Length = 32,
                            StartBit = 56,
                            Identifier = 780,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                });
        }

        /// <summary>
        /// 0x30D is 781. Three widths share this frame: a 32-bit Angle_tg1 in Deg at Scale 0.01, an
        /// 8-bit Status_tg1 at Scale 1 in RTK units, and a 24-bit LKTime_sv in Seconds at Scale
        /// 0.01. Together they use 32 + 8 + 24 = 64 bits.
        /// </summary>
        internal static VBoxCanChannel Default0x30D
        {
            // A worked example for the time field: with Scale 0.01 and Offset 0, a raw value of
            // 250 stands for 2.5 Seconds. If read as unsigned, the 24-bit width limits the raw
            // value to 16,777,215, which is 167,772.15 Seconds. The Scale-1 status passes its raw
            // byte through unchanged, so its values run from 0 to 255.
            get => new VBoxCanChannel(
                781,
                new[]
                {
                    new VBoxCanInformation(
                        CanChannelDisplayNames.Angle_tg1,
                        new CanFullSignal
                        {
                            Name = "Angle_tg1",
                            Scale = 0.01,
                            Units = "Deg",
                            Length = 32,
                            StartBit = 24,
                            Identifier = 781,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                    new VBoxCanInformation(
                        CanChannelDisplayNames.Status_tg1,
                        new CanFullSignal
                        {
                            Name = "Status_tg1",
                            Scale = 1,
                            Units = "RTK",
                            Length = 8,
                            StartBit = 32,
                            Identifier = 781,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Unsigned32Bit,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                    new VBoxCanInformation(
                        CanChannelDisplayNames.LkTime_sv,
                        new CanFullSignal
                        {
                            Name = "LKTime_sv",
                            Scale = 0.01,
                            Units = "Seconds",
                            Length = 24,
                            StartBit = 56,
                            Identifier = 781,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Unsigned32Bit,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                });
        }

        /// <summary>
        /// 0x30E is 782. This is the same two-signal Metres layout at Scale 0.01 used by 0x30B and
        /// 0x30C. Nothing here shares that layout between the properties, so a change to it has to
        /// be repeated by hand in each of them.
        /// </summary>
        internal static VBoxCanChannel Default0x30E
        {
            // The signal Identifier fields repeat the literal 782 rather than reading the
            // constructor argument. Changing this frame's identifier therefore means editing three
            // places in this getter.
            get => new VBoxCanChannel(
                782,
                new[]
                {
                    new VBoxCanInformation(
                        CanChannelDisplayNames.LngRtg_tg1,
                        new CanFullSignal
                        {
                            Name = "LngRtg_tg1",
                            Scale = 0.01,
                            Units = "Metres",
                            Length = 32,
                            StartBit = 24,
                            Identifier = 782,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                    new VBoxCanInformation(
                        CanChannelDisplayNames.LatRtg_tg1,
                        new CanFullSignal
                        {
                            Name = "LatRtg_tg1",
                            Scale = 0.01,
                            Units = "Metres",
                            Length = 32,
                            StartBit = 56,
                            Identifier = 782,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                });
        }

        /// <summary>
        /// 0x30F is 783. It holds a 32-bit signed time at Scale 1, an 8-bit Status_sv and a 16-bit
        /// Integer16Bit yaw difference in Deg at Scale 0.01. Their widths total 32 + 8 + 16 = 56 of
        /// the frame's 64 bits.
        /// </summary>
        internal static VBoxCanChannel Default0x30F
        {
            // A worked example for the yaw difference: Scale 0.01 and Offset 0 turn a raw value of
            // -450 into -4.50 Deg. Read as signed, the 16-bit width limits the raw value to
            // -32768..32767, which is -327.68 to 327.67 Deg. The time signal beside it has Scale
            // 1, so its decoded seconds are whole numbers.
            get => new VBoxCanChannel(
                783,
                new[]
                {
                    new VBoxCanInformation(
                        CanChannelDisplayNames.T2Csv_tg1,
                        new CanFullSignal
                        {
                            Name = "T2Csv-tg1",
                            Scale = 1,
                            Units = "Seconds",
                            Length = 32,
                            StartBit = 24,
                            Identifier = 783,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                    new VBoxCanInformation(
                        CanChannelDisplayNames.Status_sv,
                        new CanFullSignal
                        {
                            Name = "Status_sv",
                            Scale = 1,
                            Units = "RTK",
                            Length = 8,
                            StartBit = 32,
                            Identifier = 783,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Unsigned32Bit,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                    new VBoxCanInformation(
                        CanChannelDisplayNames.YawDif_tg1,
                        new CanFullSignal
                        {
                            Name = "Yawdif-tg1",
                            Scale = 0.01,
                            Units = "Deg",
                            Length = 16,
                            StartBit = 56,
                            Identifier = 783,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Integer16Bit,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                });
        }

        /// <summary>
        /// 0x310 is 784. It is the only default in this group with a single signal: a 32-bit signed
        /// speed in km/h at Scale 1. Decoded speeds therefore step in whole km/h.
        /// </summary>
        internal static VBoxCanChannel Default0x310
        {
            // Only 32 of the frame's 64 bits are described here, starting at bit 24.
            // DataLengthCode still stays at 8, as it does for every other frame in this group.
            get => new VBoxCanChannel(
                784,
                new[]
                {
                    new VBoxCanInformation(
                        CanChannelDisplayNames.Spd_sv,
                        new CanFullSignal
                        {
                            Name = "Spd_sv",
                            Scale = 1,
                            Units = "km/h",
                            Length = 32,
                            StartBit = 24,
                            Identifier = 784,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                });
        }

        /// <summary>
        /// 0x311 is 785. It has two 32-bit signed values at start bits 24 and 56. Unlike 0x30B,
        /// 0x30C and 0x30E, its Metres value uses Scale 1, as does the acceleration in g, so raw
        /// counts are taken as whole units.
        /// </summary>
        internal static VBoxCanChannel Default0x311
        {
            // The trailing empty string and false are passed the same way for every entry in this
            // group. Entries differ only in their display name and their CanFullSignal.
            get => new VBoxCanChannel(
                785,
                new[]
                {
                    new VBoxCanInformation(
                        CanChannelDisplayNames.LatRreftg1,
                        new CanFullSignal
                        {
                            Name = "LatRreftg1",
                            Scale = 1,
                            Units = "Metres",
                            Length = 32,
                            StartBit = 24,
                            Identifier = 785,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                    new VBoxCanInformation(
                        CanChannelDisplayNames.Accel_tg1,
                        new CanFullSignal
                        {
                            Name = "Accel_tg1",
                            Scale = 1,
                            Units = "g",
                            Length = 32,
                            StartBit = 56,
                            Identifier = 785,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                });
        }

        /// <summary>
        /// 0x312 is 786. It carries two 32-bit signed time values in Seconds at Scale 1. They start
        /// at bits 24 and 56, like the other two-signal frames.
        /// </summary>
        internal static VBoxCanChannel Default0x312
        {
            // With Scale 1 and Offset 0, decoded seconds equal the raw integer, so a raw 3 reads
            // as 3 Seconds. These signals have no hundredth-of-a-second step, unlike LKTime_sv in
            // 0x30D.
            get => new VBoxCanChannel(
                786,
                new[]
                {
                    new VBoxCanInformation(
                        CanChannelDisplayNames.SepTim_tg1,
                        new CanFullSignal
                        {
                            Name = "SepTim_tg1",
                            Scale = 1,
                            Units = "Seconds",
                            Length = 32,
                            StartBit = 24,
                            Identifier = 786,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                    new VBoxCanInformation(
                        CanChannelDisplayNames.T2Ctg_tg1,
                        new CanFullSignal
                        {
                            Name = "T2Ctg_tg1",
                            Scale = 1,
                            Units = "Seconds",
                            Length = 32,
                            StartBit = 56,
                            Identifier = 786,
                            Offset = 0,
                            DataLengthCode = 8,
                            DataFormat = DataFormat.Intel32BitSigned,
                            ByteOrder = ByteOrder.MSB,
                            IsExtended = false,
                            Maximum = 0,
                            Minimum = 0,
                        },
                        "",
                        false),
                });
        }
    }
}
