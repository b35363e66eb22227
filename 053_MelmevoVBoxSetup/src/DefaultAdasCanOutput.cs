/*
 * Builds the default CAN output channel definitions for two ADAS message identifiers, 0x30A and
 * 0x30B, as ready-made VBoxCanChannel objects. Each property getter fills an array of
 * CanFullSignal descriptions. It then wraps each description in a VBoxCanInformation with a
 * display name from DefaultAdasChannelsDisplayNames and passes them all to the channel
 * constructor. The properties are private to this partial class, so only its other parts can read
 * them. Nothing is cached: every read of a property constructs a new array, new signals and a new
 * channel.
 */
using Melmevo.DataSource;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Default ADAS set up Channels
    /// </summary>
    public static partial class DefaultAdasCanOutput
    {
        /// <summary>Adas 0x30A details</summary>
        private static VBoxCanChannel Adas0x30A
        {
            // Returns a freshly built channel on each access, so a caller that changes the result
            // does not affect later reads.
            get
            {
                // The array length must match the number of assignments below; an index past the
                // end would throw IndexOutOfRangeException when the getter runs.
                var fullSignalList = new CanFullSignal[7];
                // Every signal for this identifier repeats the same frame settings: an 8-byte
                // standard (not extended) frame, a 32-bit little-endian Intel float, scale 1,
                // offset 0, and minimum and maximum both 0. So the decoded value passes through
                // scaling unchanged, and only name, units and start bit differ from line to line.
                fullSignalList[0] = new CanFullSignal { Name = "Range_tg1", Units = "Metres", Identifier = 0x30A, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 };
                fullSignalList[1] = new CanFullSignal { Name = "RelSpd_tg1", Units = "km/h", Identifier = 0x30A, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 };
                fullSignalList[2] = new CanFullSignal { Name = "Range_FL", Units = "Metres", Identifier = 0x30A, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 };
                fullSignalList[3] = new CanFullSignal { Name = "Range_FR", Units = "Metres", Identifier = 0x30A, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 };
                fullSignalList[4] = new CanFullSignal { Name = "LaneR_tg1", Units = "Metres", Identifier = 0x30A, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 };
                fullSignalList[5] = new CanFullSignal { Name = "Range_tg2", Units = "Metres", Identifier = 0x30A, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 };
                // The last index is 6, the seventh signal, which fills the array sized 7 exactly.
                fullSignalList[6] = new CanFullSignal { Name = "Range_tg3", Units = "Metres", Identifier = 0x30A, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 };

                // The channel is given 0x30A, the same value each signal carries in Identifier.
                // Each VBoxCanInformation pairs a display name with the signal at the same array
                // index, so reordering the signals or the names alone would attach a value to the
                // wrong label.
                return new VBoxCanChannel(0x30A,
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Range_tg1, fullSignalList[0]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.RelSpd_tg1_kmh, fullSignalList[1]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Range_FL, fullSignalList[2]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Range_FR, fullSignalList[3]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LaneR_tg1, fullSignalList[4]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Range_tg2, fullSignalList[5]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Range_tg3, fullSignalList[6]));
            }
        }

        /// <summary>Adas 0x30B details</summary>
        private static VBoxCanChannel Adas0x30B
        {
            // Like the 0x30A getter, builds a new channel on every access, with nothing shared
            // between calls.
            get
            {
                // Sized for the eight signals of identifier 0x30B; adding a signal means growing
                // this array and adding a matching constructor argument below.
                var fullSignalList = new CanFullSignal[8];
                // Same frame layout as the 0x30A signals but with Identifier 0x30B; each start bit
                // is either 24 or 56, and the length is always 32.
                fullSignalList[0] = new CanFullSignal { Name = "LngRsv_tg1", Units = "Metres", Identifier = 0x30B, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 };
                fullSignalList[1] = new CanFullSignal { Name = "LatRsv_tg1", Units = "Metres", Identifier = 0x30B, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 };
                fullSignalList[2] = new CanFullSignal { Name = "Lat_Spd_FL", Units = "km/h", Identifier = 0x30B, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 };
                // Status has no units text but is still read as a 32-bit float like the other
                // signals.
                fullSignalList[3] = new CanFullSignal { Name = "Status", Units = "", Identifier = 0x30B, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 };
                fullSignalList[4] = new CanFullSignal { Name = "LngRsv_tg2", Units = "Metres", Identifier = 0x30B, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 };
                fullSignalList[5] = new CanFullSignal { Name = "LngRsv_tg3", Units = "Metres", Identifier = 0x30B, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 };
                fullSignalList[6] = new CanFullSignal { Name = "LatRsv_tg3", Units = "Metres", Identifier = 0x30B, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 };
                fullSignalList[7] = new CanFullSignal { Name = "LatRsv_tg2", Units = "Metres", Identifier = 0x30B, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.IntelFloat32, ByteOrder = ByteOrder.LittleEndian, Scale = 1, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 };

                // The display names follow the array order. For example, index 2, the signal named
                // Lat_Spd_FL, is shown under Lat_Spd_Lt_kmh, and index 7, LatRsv_tg2, comes after
                // LatRsv_tg3 at index 6.
                return new VBoxCanChannel(0x30B,
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRsv_tg1, fullSignalList[0]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRsv_tg1, fullSignalList[1]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Lat_Spd_Lt_kmh, fullSignalList[2]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status, fullSignalList[3]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRsv_tg2, fullSignalList[4]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRsv_tg3, fullSignalList[5]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRsv_tg3, fullSignalList[6]),
                                          new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRsv_tg2, fullSignalList[7]));
            }
        }

    }
}
