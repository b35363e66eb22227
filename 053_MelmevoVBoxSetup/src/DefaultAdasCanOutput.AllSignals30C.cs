/*
 * Defines the CAN message with identifier 0x30C as a ready-made VBox CAN channel holding ten
 * signals. The getter first builds an array of signal definitions, then wraps each one, by array
 * position, together with a display name from DefaultAdasChannelsDisplayNames, and hands the ten
 * wrapped entries to a new VBoxCanChannel. Every signal uses the same identifier, an eight-byte
 * data length, a standard frame, unsigned Intel byte order, a 32-bit length, a scale of 1 and an
 * offset of 0. The signals differ only in name, units and start bit, which alternates between 24
 * and 56 down the list.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    public static partial class DefaultAdasCanOutput
    {
        #region CAN 0x30C
        /// <summary>
        /// Private and static, so it can be reached only from inside DefaultAdasCanOutput,
        /// including its other partial parts. Its value is rebuilt on each read rather than cached.
        /// </summary>
        private static VBoxCanChannel Adas0x30C
        { 
            // Nothing is stored between calls. Each access allocates a new signal array, new
            // VBoxCanInformation objects and a new VBoxCanChannel, so separate reads return
            // separate instances. Changing one returned channel does not affect the next read.
            get
            {
                // The position of each entry matters. The return statement below takes
                // fullSignals[0] through fullSignals[9] by index, so inserting, removing or
                // reordering an entry here shifts every later display name onto the wrong signal.
                // Any change here needs the matching change below.
                CanFullSignal[] fullSignals = new CanFullSignal[]
                {
                    new CanFullSignal()
                    {
                        // Only the name, units and start bit change from entry to entry. With
                        // Scale 1 and Offset 0, the usual CAN rule physical = raw × scale + offset
                        // leaves the raw value unchanged, so a raw 120 reads as 120 km/h.
                        // IsExtended false marks an 11-bit standard identifier; 0x30C is 780,
                        // which fits under the 11-bit limit of 0x7FF (2047). DataLengthCode 8
                        // declares eight data bytes, the classical CAN maximum. The Identifier
                        // repeats the 0x30C that is passed to VBoxCanChannel at the end of the
                        // getter.
                        Name = "LngSsv_tg1",
                        Units = "km/h",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "LatSsv_tg1",
                        Units = "km/h",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "TTC_FL",
                        Units = "Seconds",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "Lat_Spd_FR",
                        Units = "km/h",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "LngRef_tg1",
                        Units = "Metres",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "LatRef_tg1",
                        Units = "Metres",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "LngRef_tg2",
                        Units = "Metres",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "LatRef_tg2",
                        Units = "Metres",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "LngRef_tg3",
                        Units = "Metres",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "LatRef_tg3",
                        Units = "Metres",
                        Identifier = 0x30C,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };
                // Builds the channel for identifier 0x30C from ten entries, each pairing a display
                // name with the signal at the same index. For example, the third entry pairs
                // TTC_FL with fullSignals[2], whose units are Seconds. The display names do not
                // always match the signal names: LngSsv_tg1_kmh is paired with the signal named
                // LngSsv_tg1. Every entry passes the same empty string and false as its last two
                // arguments.
                return new VBoxCanChannel(0x30C, new VBoxCanInformation[]
                {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngSsv_tg1_kmh, fullSignals[0], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatSsv_tg1_kmh, fullSignals[1], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.TTC_FL, fullSignals[2], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Lat_Spd_FR_kmh, fullSignals[3], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRef_tg1, fullSignals[4], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRef_tg1, fullSignals[5], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRef_tg2, fullSignals[6], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRef_tg2, fullSignals[7], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRef_tg3, fullSignals[8], "", false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRef_tg3, fullSignals[9], "", false)
                });
            }
        }
        #endregion
    }
}
