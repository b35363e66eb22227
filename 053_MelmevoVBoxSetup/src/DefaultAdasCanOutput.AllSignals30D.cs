/*
 * Builds the default CAN output channel for identifier 0x30D as part of the partial
 * DefaultAdasCanOutput class. A private property getter first declares twelve signal layouts, then
 * pairs each one by array index with a display name from DefaultAdasChannelsDisplayNames to make
 * VBoxCanInformation entries. It then wraps those entries in a VBoxCanChannel. No state is shared
 * between calls, because every read of the property builds new arrays and objects. The one
 * ordering rule is that the two arrays must stay aligned index for index.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a default set of output channels and signals for CAN ADAS module.
    /// </summary>
    public static partial class DefaultAdasCanOutput
    {
        /// <summary>
        /// Gets the ADAS channel for the 0x30D identifier.
        /// </summary>
        private static VBoxCanChannel Adas0x30D
        {
            // Nothing is cached here. Each get allocates twelve CanFullSignal objects, twelve
            // VBoxCanInformation objects and one VBoxCanChannel, so changing one returned channel
            // does not affect the next read. This also means a caller that compares two reads gets
            // different instances.
            get
            {
                // Every entry uses Identifier 0x30D with an 8-byte payload (DataLengthCode 0x8).
                // IsExtended is false, so the identifier is a standard 11-bit frame ID, and 0x30D
                // (781) is within the 0x7FF limit. Layouts repeat across entries: every Angle and
                // TTC entry is a 32-bit Float at StartBit 24 or 56. Every Status entry is 8 bits
                // at StartBit 32. Every LKTime entry is 24 bits at StartBit 56. Position in this
                // array matters, because the channel list below picks entries by index.
                CanFullSignal[] signalsChannelsIds =
                {
                    new CanFullSignal()
                    {
                        // This entry is a 32-bit Float read with Motorola (big-endian) byte order
                        // from StartBit 24, so the 32 bits are treated as a single-precision
                        // value. With Scale 1 and Offset 0, the usual raw × Scale + Offset
                        // conversion leaves the value unchanged. The Unsigned entries that follow
                        // use the same conversion, so an 8-bit Status field ranges 0 to 255. A
                        // 24-bit LKTime field ranges 0 to 16,777,215. LKTime_sv alone uses Scale
                        // .01, so a raw 250 becomes 2.5 seconds and the 24-bit maximum becomes
                        // 167,772.15 seconds.
                        Name = "Angle_tg1",
                        Units = "Degrees",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32,
                    },
                    new CanFullSignal()
                    {
                        Name = "Status_tg1",
                        Units = "RTK",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 8,
                    },
                    new CanFullSignal()
                    {
                        Name = "LKTime_tg1",
                        Units = "Seconds",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 24,
                    },
                    new CanFullSignal()
                    {
                        Name = "TTC_FR",
                        Units = "Seconds",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32,
                    },
                    new CanFullSignal()
                    {
                        Name = "Angle",
                        Units = "Degrees",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32,
                    },
                    new CanFullSignal()
                    {
                        Name = "Angle_tg2",
                        Units = "Degrees",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32,
                    },
                    new CanFullSignal()
                    {
                        Name = "Status_tg2",
                        Units = "RTK",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 8,
                    },
                    new CanFullSignal()
                    {
                        Name = "LKTime_tg2",
                        Units = "Seconds",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 24,
                    },
                    new CanFullSignal()
                    {
                        Name = "Angle_tg3",
                        Units = "Degrees",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32,
                    },
                    new CanFullSignal()
                    {
                        Name = "Status_tg3",
                        Units = "RTK",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 8,
                    },
                    new CanFullSignal()
                    {
                        Name = "LKTime_tg3",
                        Units = "Seconds",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 24,
                    },
                    new CanFullSignal()
                    {
                        Name = "LKTime_sv",
                        Units = "Seconds",
                        Identifier = 0x30D,
                        DataLengthCode = 0x8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = .01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 24,
                    },
                };

                // Each display name is matched to a signal by a fixed index, from 0 (Angle_tg1) to
                // 11 (LkTime_sv). Inserting, removing or reordering an entry in the signal array
                // without the same edit here will attach names to the wrong layouts. An index past
                // 11 throws IndexOutOfRangeException when the property is read. All twelve entries
                // pass the same empty string and false for the last two arguments.
                VBoxCanInformation[] channels =
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Angle_tg1, signalsChannelsIds[0], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_tg1, signalsChannelsIds[1], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LkTime_tg1, signalsChannelsIds[2], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.TTC_FR, signalsChannelsIds[3], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Angle, signalsChannelsIds[4], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Angle_tg2, signalsChannelsIds[5], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_tg2, signalsChannelsIds[6], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LkTime_tg2, signalsChannelsIds[7], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Angle_tg3, signalsChannelsIds[8], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_tg3, signalsChannelsIds[9], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LkTime_tg3, signalsChannelsIds[10], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LkTime_sv, signalsChannelsIds[11], "", false),
                };

                // The lowercase hex literal 0x30d is the same value as the 0x30D set on every
                // signal above. Keep the two in step if either one changes, so that the channel
                // and its signals refer to the same frame.
                return new VBoxCanChannel(0x30d, channels);
            }
        }
    }
}
