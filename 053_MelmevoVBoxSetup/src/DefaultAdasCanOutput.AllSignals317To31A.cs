using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Provides default configuration for ADAS (Advanced Driver Assistance Systems) CAN (Controller Area Network) output channels
    /// </summary>
    public static partial class DefaultAdasCanOutput
    {
        /// <summary>
        /// Gets the ADAS CAN channel configuration for messages with identifier 0x317 (791 decimal)
        /// </summary>
        /// <remarks>
        /// This channel configuration defines range, relative speed and reference signals
        /// used in ADAS output. All signals use the same data format with direct scaling (Scale = 1)
        /// and zero offset. The signals are positioned in specific bit positions within the CAN message payload.
        /// </remarks>
        private static VBoxCanChannel Adas0x317
        {
            // The getter builds new signal and channel objects on every read. A caller that edits
            // the returned channel does not change the defaults seen by the next read.
            get
            {
                // The signals are declared in a fixed order because the return statement below
                // picks them out by array index.
                CanFullSignal[] canSignals = new CanFullSignal[]
                {
                    // Range_tg2 - 32-bit value at start bit 24 (byte 3) with 32 bits length  
                    new CanFullSignal
                    {
                        // The Name string is this signal's own label. The text shown to the user
                        // comes from DefaultAdasChannelsDisplayNames in the return statement, so
                        // renaming one does not rename the other.
                        Name = "Range_tg2",
                        Units = "Metres",
                        Identifier = (uint)0x317,
                        DataLengthCode = 8,  // 8 bytes CAN message payload
                        IsExtended = false,  // Standard CAN 
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,  // Direct value interpretation
                        Offset = 0,  // No offset needed
                        Maximum = 0,  // No range limits

                        Minimum = 0,
                        StartBit = 24,  // Begins at byte 3 (bits 24-31)
                        Length = 32,  // 4 byte value
                    },

                    // RelSpd_tg2 - 32-bit value at start bit 56 (byte 7) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "RelSpd_tg2",
                        Units = "km/h",
                        Identifier = (uint)0x317,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    },

                    // LngRef_tg3 - 32-bit value at start bit 24 (byte 3) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "LngRef_tg3",
                        Units = "Metres",
                        Identifier = (uint)0x317,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },

                    // LatRef_tg3 - 32-bit value at start bit 56 (byte 7) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "LatRef_tg3",
                        Units = "Metres",
                        Identifier = (uint)0x317,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };

                // Each display name is paired with a signal by array index, so this list must
                // follow the order of canSignals above. Inserting or reordering a signal without
                // updating these indexes attaches the wrong name to a signal.
                return new VBoxCanChannel((uint)0x317, new VBoxCanInformation[] {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Range_tg2, canSignals[0],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.RelSpd_tg2_kmh, canSignals[1], "",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRef_tg3,canSignals[2],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRef_tg3,canSignals[3],"",false),
                });
            }
        }

        /// <summary>
        /// Gets the ADAS CAN channel configuration for messages with identifier 0x318 (792 decimal)
        /// </summary>
        /// <remarks>
        /// This channel configuration defines reference signals, angle information,
        /// status indicators, and LK time. All signals use
        /// appropriate scaling and bit positioning within the CAN payload.
        /// </remarks>
        private static VBoxCanChannel Adas0x318
        {
            // The getter builds a new set of objects on every read, so each caller gets its own
            // editable copy of these defaults.
            get
            {
                // The position of each entry in this array decides which display name it receives
                // below. The five entries map to indexes 0 to 4.
                CanFullSignal[] canSignals = new CanFullSignal[]
                {
                    // LngRsv_tg2 - 32-bit value at start bit 24 (byte 3) with 32 bits length
                    new CanFullSignal
                    {
                        // These signals use the usual scaled form, physical value = raw × Scale +
                        // Offset. With Scale = 1 and Offset = 0, a raw reading of 250 stays 250
                        // Metres. For the LK time entries further down, Scale = 0.01 turns a raw
                        // 150 into 1.5 Seconds.
                        Name = "LngRsv_tg2",
                        Units = "Metres",
                        Identifier = (uint)0x318,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },

                    // LatRsv_tg2 - 32-bit value at start bit 56 (byte 7) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "LatRsv_tg2",
                        Units = "Metres",
                        Identifier = (uint)0x318,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    },

                    // Angle target 3 - 32-bit value at start bit 24 (byte 3) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "Angle_tg3",
                        Units = "°",
                        Identifier = (uint)0x318,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },

                    // Status of target 3 - 8 bits at start bit 32 (byte 4)
                    new CanFullSignal
                    {
                        Name = "Status_tg3",
                        Units = "RTK",
                        Identifier = (uint)0x318,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned1ByteInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale=1,
                        Offset = 0,
                        Maximum=0,
                        Minimum=0,
                        StartBit = 32,
                        Length = 8
                    },

                    // LK time for target 3 - at start bit 56 (byte 7) with 24 bits length
                    new CanFullSignal
                    {
                        Name = "LKTime_tg3",
                        Units = "Seconds",
                        Identifier = (uint)0x318,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned1ByteInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale =0.01,  // Time resolution of 0.01 seconds
                        Offset = 0,
                        Maximum =0,
                        Minimum=0,
                        StartBit = 56,
                        Length = 24,  // 24-bit time value
                    }
                };

                // Each display name is paired with canSignals by index, so this order must match
                // the array above. LkTime_tg3 takes index 4 and is the last of the five signals.
                return new VBoxCanChannel((uint)0x318, new VBoxCanInformation[] {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngRsv_tg2, canSignals[0],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatRsv_tg2_metres, canSignals[1], "",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Angle_tg3,canSignals[2],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_tg3,canSignals[3],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LkTime_tg3,canSignals[4],"",false),
                });
            }
        }
        /// <summary>
        /// Gets the ADAS CAN channel configuration for messages with identifier 0x319 (793 decimal)
        /// </summary>
        /// <remarks>
        /// This channel configuration defines speed signals
        /// as well as reference distances. All signals use direct interpretation
        /// and no scaling or offset adjustments.
        /// </remarks>
        private static VBoxCanChannel Adas0x319
        {
            // The getter builds a new set of objects on every read, so callers can change the
            // result without affecting later reads.
            get
            {
                // The position of each entry in this array decides which display name it receives
                // below. The four entries map to indexes 0 to 3.
                CanFullSignal[] canSignals = new CanFullSignal[]
                {
                    // LngSsv_tg2 - 32-bit value at start bit 24 (byte 3) with 32 bits length
                    new CanFullSignal
                    {
                        // The Name string is this signal's own label. The text shown to the user
                        // comes from DefaultAdasChannelsDisplayNames in the return statement, so
                        // the two can be changed separately.
                        Name = "LngSsv_tg2",
                        Units = "km/h",
                        Identifier = (uint)0x319,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },

                    // LatSsv_tg2 - 32-bit value at start bit 56 (byte 7) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "LatSsv_tg2",
                        Units = "km/h",
                        Identifier = (uint)0x319,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    },

                    // LnRtg1_tg3 - 32-bit value at start bit 24 (byte 3) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "LnRtg1_tg3",
                        Units = "Metres",
                        Identifier = (uint)0x319,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },

                    // LaRtg1_tg3 - 32-bit value at start bit 56 (byte 7) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "LaRtg1_tg3",
                        Units = "Metres",
                        Identifier = (uint)0x319,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };

                // The display names bind to canSignals by position, so indexes 0 to 3 must stay in
                // the same order as the array above.
                return new VBoxCanChannel((uint)0x319, new VBoxCanInformation[] {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LngSsv_tg2_kmh, canSignals[0],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LatSsv_tg2_kmh, canSignals[1], "",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LnRtg1_tg3,canSignals[2],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LaRtg1_tg3,canSignals[3],"",false),
                });
            }
        }
        /// <summary>
        /// Gets the ADAS CAN channel configuration for messages with identifier 0x31A (794 decimal)
        /// </summary>
        /// <remarks>
        /// This channel configuration defines angle, status indicators, LK time, and multiple speed
        /// measurements. Time values use specific scaling and
        /// other signals use direct interpretation.
        /// </remarks>
        private static VBoxCanChannel Adas0x31A
        {
            // The getter builds a new set of objects on every read, so each caller gets
            // independent instances of these defaults.
            get
            {
                // The position of each entry in this array decides which display name it receives
                // below. The five entries map to indexes 0 to 4.
                CanFullSignal[] canSignals = new CanFullSignal[]
                {
                    // Angle target 2 - 32-bit value at start bit 24 (byte 3) with 32 bits length
                    new CanFullSignal
                    {
                        // With Scale = 1 and Offset = 0, the raw integer is shown as is. A raw 45
                        // reads as 45 Degrees. The LK time entry below uses Scale = 0.01, so a raw
                        // 2500 reads as 25 Seconds.
                        Name = "Angle_tg2",
                        Units = "Degrees",
                        Identifier = (uint)0x31A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },

                    // Status of target 2 - at start bit 32 (byte 4) with 8 bits length
                    new CanFullSignal
                    {
                        Name ="Status_tg2",
                        Units = "RTK",
                        Identifier = (uint)0x31A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned1ByteInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum=0,
                        StartBit = 32,
                        Length = 8,
                    },

                    // LK time for target 2 - 24 bits at start bit 56 (byte 7)
                    new CanFullSignal
                    {
                        Name = "LKTime_tg2",
                        Units = "Seconds",
                        Identifier = (uint)0x31A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned1ByteInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,  // Time with resolution of 0.01 seconds
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 24,  // 24-bit time value
                    },

                    // Target speed 1 - 32-bit value at start bit 24 (byte 3) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "Spd_tg1",
                        Units = "km/h",
                        Identifier = (uint)0x31A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },

                    // Target speed 2 - 32-bit value at start bit 56 (byte 7) with 32 bits length
                    new CanFullSignal
                    {
                        Name = "Spd_tg2",
                        Units = "km/h",
                        Identifier = (uint)0x31A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned32BitInteger,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };

                // The display names bind to canSignals by position, so indexes 0 to 4 must track
                // the array order above. Spd_tg1 and Spd_tg2 rely on being fourth and fifth.
                return new VBoxCanChannel((uint)0x31A, new VBoxCanInformation[] {
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Angle_tg2, canSignals[0],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Status_tg2, canSignals[1], "",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.LkTime_tg2,canSignals[2],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Spd_tg1,canSignals[3],"",false),
                    new VBoxCanInformation(DefaultAdasChannelsDisplayNames.Spd_tg2,canSignals[4],"",false),
                });
            }
        }
    }
}
