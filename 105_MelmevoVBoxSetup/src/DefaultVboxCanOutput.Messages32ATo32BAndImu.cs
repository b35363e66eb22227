/*
 * Builds default VBox CAN output definitions for eight standard-identifier frames: a heading,
 * speed and quality frame; a GPS day and device frame; four IMU frames carrying 32-bit floats; an
 * error word; and a three-axis rate frame. Each static property getter first fills a local array
 * of CanFullSignal descriptions. It then wraps them, by array index, in VBoxCanInformation entries
 * and returns a VBoxCanChannel keyed by the same identifier the signals carry. Nothing is cached
 * or shared between the properties, so every read yields new objects.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    static partial class DefaultVboxCanOutput
    {
        /// <summary>
        /// Frame 0x32A, decimal 810. The identifier appears both in every signal's Identifier and
        /// as the channel's first constructor argument, so changing one needs the same change in
        /// the other. All signals in this file set IsExtended false with an 8-byte length code, and
        /// every identifier used is below 2048 (0x7FF), the 11-bit standard-frame limit.
        /// </summary>
        internal static VBoxCanChannel Default0x32A
        {
            // Runs on every access and allocates new signal and channel objects, so a caller that
            // edits the returned channel does not alter what the next read returns.
            get
            {
                // Array order matters: the return statement below picks signals by position.
                // Inserting or reordering entries here shifts which display name each signal is
                // paired with.
                CanFullSignal[] canFullSignals =
                {
                    new CanFullSignal()
                    {
                        // Signed 16-bit field with Scale 0.01. If the value is taken as raw times
                        // Scale plus Offset, raw counts from -32768 to 32767 cover -327.68 to
                        // 327.67 degrees, so a raw 9000 reads as 90.00 degrees.
                        Name = "RobotHead_Elririx",
                        Units = "degrees",
                        Identifier = 810,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Speed_kmh_Elririx",
                        Units = "km/h",
                        Identifier = 810,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Position_Quality_Elririx",
                        Units = string.Empty,
                        Identifier = 810,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "Solution_Type_Elririx",
                        Units = string.Empty,
                        Identifier = 810,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 8
                    }
                };

                // The four entries are built in the same order as the array. The third argument is
                // empty and the fourth false for each of them, and the channel identifier 810 is
                // kept equal to the signals' Identifier.
                return new VBoxCanChannel(
                    810,
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavHeadingElririx, canFullSignals[0], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeed, canFullSignals[1], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, canFullSignals[2], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.SolutionType, canFullSignals[3], string.Empty, false),
                    });
            }
        }

        /// <summary>
        /// Frame 0x32B, decimal 811, carrying two GPS day bytes, a differential age byte, a serial
        /// number and a device type field.
        /// </summary>
        internal static VBoxCanChannel Default0x32B
        {
            get
            {
                // The two day fields are separate one-byte unsigned signals at start bits 0 and 8.
                // Nothing in this getter joins them into one number, so each reaches its channel
                // entry on its own.
                CanFullSignal[] canFullSignals =
                {
                    new CanFullSignal()
                    {
                        // With Scale 1 and an 8-bit unsigned field, the value range is 0 to 255
                        // and a raw byte of 200 reads as 200. GPSDayL and DiffAge have the same
                        // format.
                        Name = "GPSDayH",
                        Units = string.Empty,
                        Identifier = 811,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "GPSDayL",
                        Units = string.Empty,
                        Identifier = 811,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "DiffAge",
                        Units = string.Empty,
                        Identifier = 811,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 16,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "SerialNumber",
                        Units = string.Empty,
                        Identifier = 811,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 44,
                        Length = 20
                    },
                    new CanFullSignal()
                    {
                        Name = "VBoxType",
                        Units = string.Empty,
                        Identifier = 811,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 48,
                        Length = 2
                    },
                };

                // VBoxType is the only entry in this file built with true as the fourth argument;
                // every other VBoxCanInformation here passes false. The serial number field is 20
                // bits wide, so it spans 0 to 1,048,575, while the 2-bit type field spans 0 to 3.
                return new VBoxCanChannel(
                    811,
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.GPSDayH, canFullSignals[0], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.GPSDayL, canFullSignals[1], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.DiffAge, canFullSignals[2], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.SerialNumber, canFullSignals[3], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.VBoxType, canFullSignals[4], string.Empty, true)
                    });
            }
        }

        /// <summary>
        /// Frame 0x600, decimal 1536, the first of four consecutive IMU frames, 0x600 to 0x603.
        /// Their signals are 32-bit IEEE 754 floats with Scale 1 and Offset 0, so under raw times
        /// Scale plus Offset the float taken from the frame is the value itself.
        /// </summary>
        internal static VBoxCanChannel Default0x600
        {
            get
            {
                // Both signals set Group to "IMU_1". The Group values IMU_1 to IMU_4 follow frame
                // order 0x600 to 0x603, and signals outside these four frames set no Group at all.
                CanFullSignal[] canFullSignals =
                {
                    new CanFullSignal()
                    {
                        // The two floats in this frame have start bits 24 and 56, each 32 bits
                        // long. The same pair of start bits recurs in 0x601 and 0x602, and 0x603
                        // uses only start bit 24.
                        Name = "Yaw_Rate",
                        Units = "deg/s",
                        Identifier = 1536,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.IEEE754Float,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32,
                        Group = "IMU_1",
                    },
                    new CanFullSignal()
                    {
                        Name = "X_Accel",
                        Units = "g",
                        Identifier = 1536,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.IEEE754Float,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32,
                        Group = "IMU_1",
                    },
                };
                // Yaw rate takes index 0 and X acceleration index 1, matching the order of the
                // array above. The channel identifier 1536 is kept equal to the signals'
                // Identifier.
                return new VBoxCanChannel(
                    1536,
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.YawRate_DegPerSec, canFullSignals[0], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.XAcceleration, canFullSignals[1], string.Empty, false), 
                    });
            }
        }

        /// <summary>
        /// Frame 0x601, decimal 1537, carrying Y acceleration and temperature, both grouped as
        /// IMU_2.
        /// </summary>
        internal static VBoxCanChannel Default0x601
        {
            get
            {
                CanFullSignal[] canFullSignals = new CanFullSignal[]
                {
                    new CanFullSignal()
                    {
                        // Units are g with Scale 1, so a float of 0.5 in the frame reads as 0.5 g.
                        Name = "Y_Accel",
                        Units = "g",
                        Identifier = 1537,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.IEEE754Float,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32,
                        Group = "IMU_2",
                    },
                    new CanFullSignal()
                    {
                        Name = "Temperature",
                        Units = "°C",
                        Identifier = 1537,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.IEEE754Float,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32,
                        Group = "IMU_2",
                    },
                };

                // The temperature entry uses the °C unit string while its neighbour is in g, so
                // the entries of one channel need not share units. Only the identifier and the
                // array position tie them together.
                return new VBoxCanChannel(
                    1537,
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.YAcceleration, canFullSignals[0], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.TemperatureDegC, canFullSignals[1], string.Empty, false), 
                    });
            }
        }

        /// <summary>
        /// Frame 0x602, decimal 1538, holding pitch and roll rates in deg/s, both grouped as IMU_3.
        /// </summary>
        internal static VBoxCanChannel Default0x602
        {
            get
            {
                CanFullSignal[] canFullSignals = new CanFullSignal[]
                {
                    new CanFullSignal()
                    {
                        Name = "Pitch_Rate",
                        Units = "deg/s",
                        Identifier = 1538,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.IEEE754Float,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32,
                        Group = "IMU_3",
                    },
                    new CanFullSignal()
                    {
                        Name = "Roll_Rate",
                        Units = "deg/s",
                        Identifier = 1538,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.IEEE754Float,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32,
                        Group = "IMU_3",
                    },
                };

                // Index 0 is pitch rate and index 1 is roll rate. Swapping the array entries
                // without swapping these lines would attach each display name to the other axis.
                return new VBoxCanChannel(
                    1538,
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.PitchRate, canFullSignals[0], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.RollRate, canFullSignals[1], string.Empty, false), 
                    });
            }
        }

        /// <summary>
        /// Frame 0x603, decimal 1539, the only IMU frame here with a single signal: Z acceleration
        /// at start bit 24, grouped as IMU_4.
        /// </summary>
        internal static VBoxCanChannel Default0x603
        {
            get
            {
                CanFullSignal[] canFullSignals = new CanFullSignal[]
                {
                    new CanFullSignal()
                    {
                        Name = "Z_Accel",
                        Units = "g",
                        Identifier = 1539,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.IEEE754Float,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32,
                        Group = "IMU_4",
                    },
                };
                // Returns a one-entry channel. The signal still declares DataLengthCode 8, so the
                // frame length does not depend on how many signals are listed.
                return new VBoxCanChannel(
                    1539,
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.ZAcceleration, canFullSignals[0], string.Empty, false),
                    });
            }
        }

        /// <summary>
        /// Frame 0x66, decimal 102, a single signed 32-bit error word with Scale 1. The reported
        /// value is the raw integer, from -2147483648 to 2147483647.
        /// </summary>
        internal static VBoxCanChannel Default0x66
        {
            get
            {
                CanFullSignal[] canFullSignals = new CanFullSignal[]
                {
                    new CanFullSignal()
                    {
                        // Uses Motorola, the big-endian byte order, as does frame 0x6B, whereas
                        // the signals of 0x32A, 0x32B and the IMU frames use Intel order.
                        Name = "Errors",
                        Units = string.Empty,
                        Identifier = 102,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 32,
                    }
                };

                return new VBoxCanChannel(
                    102,
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.Errors, canFullSignals[0], string.Empty, false),
                    });
            }
        }

        /// <summary>
        /// Frame 0x6B, decimal 107, carrying three signed 16-bit angular rates in consecutive
        /// 16-bit slots at start bits 0, 16 and 32.
        /// </summary>
        internal static VBoxCanChannel Default0x6B
        {
            get
            {
                CanFullSignal[] canFullSignals = new CanFullSignal[]
                {
                    new CanFullSignal()
                    {
                        // With Scale 0.01 the span is -327.68 to 327.67 °/s, so a raw value of
                        // -1500 reads as -15.00 °/s. The pitch and yaw entries use the same
                        // format.
                        Name = "IMU roll rate",
                        Units = "°/s",
                        Identifier = 107,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 16,
                    },
                    new CanFullSignal()
                    {
                        Name = "IMU pitch rate",
                        Units = "°/s",
                        Identifier = 107,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 16,
                        Length = 16,
                    },
                    new CanFullSignal()
                    {
                        Name = "IMU yaw rate",
                        Units = "°/s",
                        Identifier = 107,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Motorola,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 16,
                    },
                };
                // Entries follow roll, pitch and yaw at indices 0, 1 and 2, matching the array
                // order. The identifier 107 passed here equals each signal's Identifier.
                return new VBoxCanChannel(
                    107,
                    new VBoxCanInformation[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.ImuRollRate, canFullSignals[0], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.ImuPitchRate, canFullSignals[1], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.ImuYawRate, canFullSignals[2], string.Empty, false),
                    });
            }
        }        
    }
}
