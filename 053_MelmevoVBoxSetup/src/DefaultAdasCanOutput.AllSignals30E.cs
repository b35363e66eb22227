/*
 * Builds the CAN output definition for standard identifier 0x30E, made of ten ADAS signals that
 * are each a 32-bit Motorola float in metres. Signal names and display names are kept in two
 * parallel arrays and joined by index. Each signal is then wrapped in a VBoxCanInformation, and
 * the set is returned as one VBoxCanChannel. Every read of the property builds new arrays and
 * objects.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains the default CAN output definitions for ADAS data.
    /// </summary>
    public static partial class DefaultAdasCanOutput
    {
        /// <summary>
        /// Gets a Server Channel that will Transmit ADAS Data on identifier 0x30E.
        /// </summary>
        private static VBoxCanChannel Adas0x30E
        {
            get
            {
                // One constant feeds both each signal's Identifier and the returned channel, so
                // the two cannot disagree.
                const int adasIdentifier = 0x30E;

                // Order matters here: entry i is matched with entry i of displayNames, and whether
                // i is even or odd picks its start bit.
                string[] signalNames =
                {
                    "LngRtg_tg1",
                    "LatRtg_tg1",
                    "Range_RL",
                    "Range_RR",
                    "LnRtg1_tg1",
                    "LaRtg1_tg1",
                    "LnRtg1_tg2",
                    "LaRtg1_tg2",
                    "LnRtg1_tg3",
                    "LaRtg1_tg3"
                };

                // This array must match signalNames in length and order; if it were shorter, the
                // loop that fills canInformation would throw IndexOutOfRangeException.
                var displayNames = new[]
                {
                    DefaultAdasChannelsDisplayNames.LngRtg_tg1,
                    DefaultAdasChannelsDisplayNames.LatRtg_tg1,
                    DefaultAdasChannelsDisplayNames.Range_RL,
                    DefaultAdasChannelsDisplayNames.Range_RR,
                    DefaultAdasChannelsDisplayNames.LnRtg1_tg1,
                    DefaultAdasChannelsDisplayNames.LaRtg1_tg1,
                    DefaultAdasChannelsDisplayNames.LnRtg1_tg2,
                    DefaultAdasChannelsDisplayNames.LaRtg1_tg2,
                    DefaultAdasChannelsDisplayNames.LnRtg1_tg3,
                    DefaultAdasChannelsDisplayNames.LaRtg1_tg3
                };

                var signals = new CanFullSignal[signalNames.Length];
                // The start bit depends on whether the index is even or odd: index 0 gives 24,
                // index 1 gives 56, and index 2 gives 24 again.
                for (int index = 0; index < signalNames.Length; index++)
                {
                    // Two 32 bit values per message: the first occupies bytes 0-3, the second bytes 4-7.
                    byte startBit = index % 2 == 0 ? (byte)24 : (byte)56;

                    // With scale 1 and offset 0, the decoded float value is used unchanged.
                    signals[index] = new CanFullSignal
                    {
                        Name = signalNames[index],
                        Units = "Metres",
                        Identifier = adasIdentifier,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1d,
                        Offset = 0d,
                        Maximum = 0d,
                        Minimum = 0d,
                        StartBit = startBit,
                        Length = 32
                    };
                }

                var canInformation = new VBoxCanInformation[signals.Length];
                for (int index = 0; index < signals.Length; index++)
                {
                    canInformation[index] = new VBoxCanInformation(displayNames[index], signals[index], string.Empty, false);
                }

                return new VBoxCanChannel(adasIdentifier, canInformation);
            }
        }
    }
}
