/*
 * Describes the default layout of two 8-byte CAN frames, with identifiers 0x30F and 0x310, as
 * private read-only properties of a static class that is split across files. Each property builds
 * a VBoxCanChannel from its identifier and an array of VBoxCanInformation entries. Each entry
 * pairs a display name from DefaultAdasChannelsDisplayNames with a CanFullSignal that gives the
 * signal's name, units, bit position, width, number format and scaling. Every signal repeats its
 * channel's identifier, so changing a channel's identifier means changing each of its signals too.
 * All entries use standard 11-bit frames, Intel byte order and zero offset, and all but one have a
 * scale of 1.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Default ADAS2 CAN Output.
    /// </summary>
    public static partial class DefaultAdasCanOutput
    {
        /// <summary>
        /// Because this is an expression-bodied property, each read builds a new channel and a new
        /// signal array, so a caller that edits what it gets back leaves the next read unchanged.
        /// StartBit 0x18 with Length 0x20 is a 32-bit field starting at bit 24, which is byte 3
        /// counting from zero. The Character status entries are one byte wide, at bit 0x20 (byte
        /// 4), 0x28 (byte 5) or 0x30 (byte 6). Yawdif_tg1 is the only signed, scaled entry: under
        /// the usual raw × Scale + Offset rule, a 16-bit raw value of -250 read at bit 0x38 becomes
        /// -2.5 degrees.
        /// </summary>
        private static VBoxCanChannel Adas0x30F => new VBoxCanChannel(0x30F,
            new[]
            {
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.T2Csv_tg1,
                    new CanFullSignal
                    {
                        Name = "T2Csv_tg1",
                        Units = "Seconds",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.LittleEndianUnsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x18,
                        Length = 0x20
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_sv,
                    new CanFullSignal
                    {
                        Name = "Status_sv",
                        Units = "RTK",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Character,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x20,
                        Length = 0x08
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Yawdif_tg1,
                    new CanFullSignal
                    {
                        Name = "Yawdif_tg1",
                        Units = "Degrees",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.LittleEndianSigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x38,
                        Length = 0x10
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatSpd_RL_kmh,
                    new CanFullSignal
                    {
                        Name = "LatSpd_RL",
                        Units = "km/h",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.LittleEndianUnsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x18,
                        Length = 0x20
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatSpd_RR_kmh,
                    new CanFullSignal
                    {
                        Name = "LatSpd_RR",
                        Units = "km/h",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.LittleEndianUnsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x38,
                        Length = 0x20
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LaneR_sv,
                    new CanFullSignal
                    {
                        Name = "LaneR_sv",
                        Units = "Metres",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.LittleEndianUnsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x18,
                        Length = 0x20
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LaneR_tg1,
                    new CanFullSignal
                    {
                        Name = "LaneR_tg1",
                        Units = "Metres",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.LittleEndianUnsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x18,
                        Length = 0x20
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LaneR_tg2,
                    new CanFullSignal
                    {
                        Name = "LaneR_tg2",
                        Units = "Metres",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.LittleEndianUnsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x18,
                        Length = 0x20
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LaneR_tg3,
                    new CanFullSignal
                    {
                        Name = "LaneR_tg3",
                        Units = "Metres",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.LittleEndianUnsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x18,
                        Length = 0x20
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_tg1,
                    new CanFullSignal
                    {
                        Name = "Status_tg1",
                        Units = "RTK",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Character,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x28,
                        Length = 0x08
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_tg2,
                    new CanFullSignal
                    {
                        Name = "Status_tg2",
                        Units = "RTK",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Character,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x28,
                        Length = 0x08
                    },
                    string.Empty, false),
                new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_tg3,
                    new CanFullSignal
                    {
                        Name = "Status_tg3",
                        Units = "RTK",
                        Identifier = 0x30F,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Character,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0x30,
                        Length = 0x08
                    },
                    string.Empty, false)
            });

        /// <summary>
        /// Built the same way as the 0x30F channel, this channel has eight entries. Each is an
        /// unsigned 32-bit little-endian value with a scale of 1 and zero offset, so the raw count
        /// is already the value in its unit: a raw 57 for Spd_sv reads as 57 km/h. Entries start
        /// either at bit 0x18 (24, byte 3 counting from zero) or at bit 0x38 (56, byte 7). As
        /// above, each read of the property returns newly built objects, and every signal's
        /// Identifier is kept equal to the 0x310 passed to the channel.
        /// </summary>
        private static VBoxCanChannel Adas0x310 => new VBoxCanChannel(0x310, new[]
        {
            new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Spd_tg1, new CanFullSignal
            {
                Name = "Spd_tg1",
                Units = "km/h",
                Identifier = 0x310,
                DataLengthCode = 0x8,
                IsExtended = false,
                DataFormat = DataFormat.LittleEndianUnsigned,
                ByteOrder = ByteOrder.Intel,
                Scale = 1,
                Offset = 0,
                Maximum = 0,
                Minimum = 0,
                StartBit = 0x18,
                Length = 0x20
            }, string.Empty, false),
            new VBoxCanInformation(DefaultAdasChannelsDisplayNames.T2C2sv_tg1, new CanFullSignal
            {
                Name = "T2C2sv_tg1",
                Units = "Seconds",
                Identifier = 0x310,
                DataLengthCode = 0x8,
                IsExtended = false,
                DataFormat = DataFormat.LittleEndianUnsigned,
                ByteOrder = ByteOrder.Intel,
                Scale = 1,
                Offset = 0,
                Maximum = 0,
                Minimum = 0,
                StartBit = 0x38,
                Length = 0x20
            }, string.Empty, false),
            new VBoxCanInformation(DefaultAdasChannelsDisplayNames.TTC_RL, new CanFullSignal
            {
                Name = "TTLC_RL",
                Units = "Seconds",
                Identifier = 0x310,
                DataLengthCode = 0x8,
                IsExtended = false,
                DataFormat = DataFormat.LittleEndianUnsigned,
                ByteOrder = ByteOrder.Intel,
                Scale = 1,
                Offset = 0,
                Maximum = 0,
                Minimum = 0,
                StartBit = 0x18,
                Length = 0x20
            }, string.Empty, false),
            new VBoxCanInformation(DefaultAdasChannelsDisplayNames.TTC_RR, new CanFullSignal
            {
                Name = "TTLC_RR",
                Units = "Seconds",
                Identifier = 0x310,
                DataLengthCode = 0x8,
                IsExtended = false,
                DataFormat = DataFormat.LittleEndianUnsigned,
                ByteOrder = ByteOrder.Intel,
                Scale = 1,
                Offset = 0,
                Maximum = 0,
                Minimum = 0,
                StartBit = 0x38,
                Length = 0x20
            }, string.Empty, false),
            new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Range_tg2, new CanFullSignal
            {
                Name = "Range_tg2",
                Units = "Metres",
                Identifier = 0x310,
                DataLengthCode = 0x8,
                IsExtended = false,
                DataFormat = DataFormat.LittleEndianUnsigned,
                ByteOrder = ByteOrder.Intel,
                Scale = 1,
                Offset = 0,
                Maximum = 0,
                Minimum = 0,
                StartBit = 0x18,
                Length = 0x20
            }, string.Empty, false),
            new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LaneR_tg2, new CanFullSignal
            {
                Name = "LaneR_tg2",
                Units = "Metres",
                Identifier = 0x310,
                DataLengthCode = 0x8,
                IsExtended = false,
                DataFormat = DataFormat.LittleEndianUnsigned,
                ByteOrder = ByteOrder.Intel,
                Scale = 1,
                Offset = 0,
                Maximum = 0,
                Minimum = 0,
                StartBit = 0x38,
                Length = 0x20
            }, string.Empty, false),
            new VBoxCanInformation(DefaultAdasChannelsDisplayNames.TTC1_tg3, new CanFullSignal
            {
                Name = "TTC1_tg3",
                Units = "Seconds",
                Identifier = 0x310,
                DataLengthCode = 0x8,
                IsExtended = false,
                DataFormat = DataFormat.LittleEndianUnsigned,
                ByteOrder = ByteOrder.Intel,
                Scale = 1,
                Offset = 0,
                Maximum = 0,
                Minimum = 0,
                StartBit = 0x38,
                Length = 0x20
            }, string.Empty, false),
            new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Spd_sv, new CanFullSignal
            {
                Name = "Spd_sv",
                Units = "km/h",
                Identifier = 0x310,
                DataLengthCode = 0x8,
                IsExtended = false,
                DataFormat = DataFormat.LittleEndianUnsigned,
                ByteOrder = ByteOrder.Intel,
                Scale = 1,
                Offset = 0,
                Maximum = 0,
                Minimum = 0,
                StartBit = 0x18,
                Length = 0x20
            }, string.Empty, false)
        });
    }
}
