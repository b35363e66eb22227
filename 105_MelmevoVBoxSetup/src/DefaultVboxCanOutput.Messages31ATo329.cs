/*
 * Supplies default CAN output message definitions for identifiers 0x31A to 0x329 as static
 * properties of the partial class DefaultVboxCanOutput. Inside each getter, an array of
 * CanFullSignal objects describes the raw layout of the signals in one 8-byte standard-frame
 * message: bit position, length, sign, byte order and scaling. Where a populated VBoxCanChannel is
 * returned, it pairs the message identifier with VBoxCanInformation entries, and each entry
 * attaches a display name to a signal picked from that array by index. Every read builds its
 * signal objects anew, so no state is shared between properties or between calls.
 */
namespace Melmevo.VBox.Setup
{
    using Properties;
    using Melmevo.DataSource;
    
    internal static partial class DefaultVboxCanOutput
    {
        /// <summary>
        /// Message 0x31A is decimal 794 (3·256 + 1·16 + 10), which is the value used both for
        /// Identifier and for the channel id.
        /// </summary>
        internal static VBoxCanChannel Default0x31A
        {
            get
            {
                // Scale 0.01 turns raw counts into units, so a raw lap time of 12345 reads as
                // 123.45 Secs, and the 16-bit unsigned field tops out at 65535, which is 655.35
                // Secs. RadiusOfTurn is signed 32-bit, so its range is about ±21,474,836.47 m.
                // Maximum and Minimum are 0 for every signal in this file.
                var fullSignals = new CanFullSignal[]
                {
                    new CanFullSignal { Name = "Lap_time", Units = "Secs", Identifier = 794, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 8, Length = 16, Group = "VBOX_13" },
                    new CanFullSignal { Name = "Split_Time", Units = "Secs", Identifier = 794, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 16, Group = "VBOX_13" },
                    new CanFullSignal { Name = "RadiusOfTurn", Units = "m", Identifier = 794, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Signed, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32, Group = "VBOX_13" }
                };
                // The first argument must match the signals' Identifier. Entries pick signals from
                // fullSignals by position, so reordering the array without updating the indexes
                // would attach names to the wrong signals.
                return new VBoxCanChannel(
                    794, 
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.LapTime, fullSignals[0], "", false),
                        new VBoxCanInformation(CanChannelDisplayNames.SplitTime, fullSignals[1], "", false),
                        new VBoxCanInformation(CanChannelDisplayNames.RadiusOfTurn, fullSignals[2], "", false)
                    }
                );
            }
        }
        
        /// <summary>
        /// Message 0x31E is decimal 798. Only this message and 0x31A set Group on their signals, to
        /// VBOX_14 and VBOX_13 respectively.
        /// </summary>
        internal static VBoxCanChannel Default0x31E
        {
            get
            {
                // The four satellite counts are unsigned 8-bit fields at scale 1.0, so each reads
                // directly as a count from 0 to 255. The speed signal takes its unit text from
                // BaseModulesResources rather than from a literal.
                var fullSignals = new CanFullSignal[] 
                {
                    new CanFullSignal { Name = "High resolution speed", Units = BaseModulesResources.KilometresPerHour, Identifier = 798, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Double, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32, Group = "VBOX_14" },
                    new CanFullSignal { Name = "GPS sats", Units = "", Identifier = 798, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 32, Length = 8, Group = "VBOX_14" },
                    new CanFullSignal { Name = "GLONASS sats", Units = "", Identifier = 798, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 40, Length = 8, Group = "VBOX_14" },
                    new CanFullSignal { Name = "Galileo sats", Units = "", Identifier = 798, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 48, Length = 8, Group = "VBOX_14" },
                    new CanFullSignal { Name = "BeiDou sats", Units = "", Identifier = 798, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 8, Group = "VBOX_14" }
                };

                // These display names are literal strings rather than CanChannelDisplayNames
                // members. They are independent of the signal Name: "Glonass sats" is shown for
                // the signal named "GLONASS sats".
                return new VBoxCanChannel(
                    798, 
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation("High resolution speed (km/h)", fullSignals[0], "", false),
                        new VBoxCanInformation("GPS sats", fullSignals[1], "", false),
                        new VBoxCanInformation("Glonass sats", fullSignals[2], "", false),
                        new VBoxCanInformation("Galileo sats", fullSignals[3], "", false),
                        new VBoxCanInformation("BeiDou sats", fullSignals[4], "", false)
                    }
                    );
            }
        }

        internal static VBoxCanChannel Default0x322
        {
            get
            {
                // Message 0x322 is decimal 802. It holds two signed 32-bit fields, one in ms and
                // one in ns, at scale 1.0, with no Group set.
                var fullSignals = new CanFullSignal[] 
                {
                    new CanFullSignal { Name = "Trig_time_Pt1", Units = "ms", Identifier = 802, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Signed, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 },
                    new CanFullSignal { Name = "Trig_time_Pt2", Units = "ns", Identifier = 802, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Signed, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 }
                };
                return default(VBoxCanChannel);
            }
        }

        internal static VBoxCanChannel Default0x323
        {
            get
            {
                // Message 0x323 is decimal 803. It holds three unsigned 16-bit angles at scale
                // 0.01, so a raw 9000 reads as 90.00. Units is left empty for all three.
                var fullSignals = new CanFullSignal[] 
                {
                    new CanFullSignal { Name = "Heading_imu", Units = "", Identifier = 803, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 8, Length = 16 },
                    new CanFullSignal { Name = "Roll_imu", Units = "", Identifier = 803, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 16 },
                    new CanFullSignal { Name = "Pitch_imu", Units = "", Identifier = 803, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 0.01, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 40, Length = 16 }
                };
                return default(VBoxCanChannel);
            }
        }

        internal static VBoxCanChannel Default0x324
        {
            get
            {
                // Message 0x324 is decimal 804. Dant_Mode is a single bit at StartBit 0, so it can
                // only be 0 or 1, which matches its On/Off unit. MP_Type_Number is one unsigned
                // byte, from 0 to 255.
                var fullSignals = new CanFullSignal[] 
                {
                    new CanFullSignal { Name = "Dant_Mode", Units = "On/Off", Identifier = 804, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 0, Length = 1 },
                    new CanFullSignal { Name = "MP_Type_Number", Units = "", Identifier = 804, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 8, Length = 8 },
                    new CanFullSignal { Name = "FW_Version", Units = "", Identifier = 804, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 }
                };
                // The FirmwareVersion display name is attached to the FW_Version signal at index
                // 2. As elsewhere, names are bound to signals by array position.
                return new VBoxCanChannel(
                    804, 
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.Dant_Mode, fullSignals[0], "", false),
                        new VBoxCanInformation(CanChannelDisplayNames.MP_Type_Number, fullSignals[1], "", false),
                        new VBoxCanInformation(CanChannelDisplayNames.FirmwareVersion, fullSignals[2], "", false)
                    }
                    );
            }
        }

        /// <summary>
        /// Message 0x329 is decimal 809, the highest identifier here. It still fits the 11-bit
        /// standard range, which goes up to 2047, as IsExtended = false requires.
        /// </summary>
        internal static VBoxCanChannel Default0x329
        {
            get
            {
                // The X and Y positions are unsigned 32-bit fields at scale 1.0 with no unit text.
                // Their values pass through as raw counts from 0 to 4,294,967,295.
                var fullSignals = new CanFullSignal[] 
                {
                    new CanFullSignal { Name = "X Position", Units = "", Identifier = 809, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 24, Length = 32 },
                    new CanFullSignal { Name = "Y Position", Units = "", Identifier = 809, DataLengthCode = 8, IsExtended = false, DataFormat = DataFormat.Unsigned, ByteOrder = ByteOrder.Intel, Scale = 1.0, Offset = 0, Maximum = 0, Minimum = 0, StartBit = 56, Length = 32 }
                };
                // The channel id 809 must stay in step with the Identifier set on both signals
                // above.
                return new VBoxCanChannel(
                    809, 
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.XPosition, fullSignals[0], "", false),
                        new VBoxCanInformation(CanChannelDisplayNames.YPosition, fullSignals[1], "", false)
                    }
                    );
            }
        }
    }
}
