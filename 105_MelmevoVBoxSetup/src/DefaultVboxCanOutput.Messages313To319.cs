/*
 * Supplies default CAN output definitions for the seven consecutive standard-frame messages 787 to
 * 793, written 0x313 to 0x319 in the property names. Each static property getter builds an array
 * of CanFullSignal values giving each value's bit position, width, number format and scaling in an
 * 8-byte frame. It then pairs each signal with a CanChannelDisplayNames entry in a
 * VBoxCanInformation and wraps them in a VBoxCanChannel under the same identifier. The properties
 * share no state and need no call order, since each read runs its getter again and builds new
 * objects.
 */
namespace Melmevo.VBox.Setup
{
    using Melmevo.DataSource;

    /// <summary>
    /// Contains the default CAN signal objects for kalman filter
    /// </summary>
    internal static partial class DefaultVboxCanOutput
    {
        /// <summary>
        /// Channel for identifier 787 carrying four wheel slip angles. Every signal uses
        /// DataLengthCode 8 and IsExtended false, so it describes a standard frame; 787 fits within
        /// the 11-bit standard identifier range of 0 to 2047.
        /// </summary>
        internal static VBoxCanChannel Default0x313
        {
            // The start bits 8, 24, 40 and 56 step by 16, the same as each signal's Length, so no
            // two of the four slip signals share bits.
            get
            {
                // RLTEST-142 - Updated scale for 0x313 output CH 4 to Kalman_Slip_RR to 0.01 from 0.1
                var sensorOutputSlip = new CanFullSignal[]
                {
                    new CanFullSignal
                    {
                        // Under the usual physical = raw × Scale + Offset rule, a signed 16-bit
                        // raw value of 0xFF6A (-150) decodes to -1.50 deg. The range is -327.68 to
                        // 327.67 deg.
                        Name = "Slip_FL",
                        Units = "deg",
                        Identifier = 787,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed2sComplement,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 8,
                        Length = 16
                    },
                    new CanFullSignal
                    {
                        Name = "Slip_FR",
                        Units = "deg",
                        Identifier = 787,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed2sComplement,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal
                    {
                        Name = "Slip_RL",
                        Units = "deg",
                        Identifier = 787,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed2sComplement,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 40,
                        Length = 16
                    },
                    new CanFullSignal
                    {
                        Name = "Slip_RR",
                        Units = "deg",
                        Identifier = 787,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed2sComplement,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 56,
                        Length = 16
                    }
                };

                // The first argument repeats the Identifier set on every signal, so changing one
                // means changing both. The entries pair display names with sensorOutputSlip by
                // index (FL 0, FR 1, RL 2, RR 3), so reordering the array alone would put a value
                // under the wrong name.
                return new VBoxCanChannel(
                        787,
                        new[]
                        {
                            new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_FL, sensorOutputSlip[0], string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_FR, sensorOutputSlip[1], string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_RL, sensorOutputSlip[2], string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_RR, sensorOutputSlip[3], string.Empty, false)
                        });
            }
        }

        /// <summary>
        /// Channel for identifier 788, mixing a centre-of-gravity slip angle with navigation
        /// values: satellite count, time since midnight and heading.
        /// </summary>
        internal static VBoxCanChannel Default0x314
        {
            // Each signal here carries the Group "Robot_Nav" and the identifier 788 of this
            // message.
            get
            {
                // Only Slip_COG is signed here; the other four signals are unsigned.
                // Robot_Nav_Satellites is a single byte with scale 1, so it reads directly as a
                // count from 0 to 255.
                var sensorOutputSlip = new CanFullSignal[]
                {
                    new CanFullSignal
                    {
                        // Encoded like the 0x313 wheel slips (signed 16 bits, scale 0.01), so the
                        // same -327.68 to 327.67 deg range applies.
                        Name = "Slip_COG",
                        Units = "deg",
                        Identifier = 788,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed2sComplement,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 8,
                        Length = 16,
                        Group = "Robot_Nav"
                    },
                    new CanFullSignal
                    {
                        Name = "Robot_Nav_Satellites",
                        Units = "Sats",
                        Identifier = 788,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1.0,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 16,
                        Length = 8,
                        Group = "Robot_Nav"
                    },
                    new CanFullSignal
                    {
                        Name = "Time since midnight GPS",
                        Units = "Seconds",
                        Identifier = 788,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 40,
                        Length = 24,
                        Group = "Robot_Nav"
                    },
                    new CanFullSignal
                    {
                        Name = "Robot_Nav_Heading",
                        Units = "degrees",
                        Identifier = 788,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 56,
                        Length = 16,
                        Group = "Robot_Nav"
                    },
                    new CanFullSignal
                    {
                        Name = "Robot_Nav_True_Heading_2",
                        Units = "degrees",
                        Identifier = 788,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 56,
                        Length = 16,
                        Group = "Robot_Nav"
                    }
                };

                // The time signal has 24 bits at scale 0.01, so its maximum is 16,777,215 × 0.01 =
                // 167,772.15 s, which covers the 86,400 s of a day; a raw 4,320,000 gives 43,200
                // s. Both heading signals are unsigned 16 bits at 0.01, which reach 655.35
                // degrees. They have identical start bit, length, format and scale, so they decode
                // to the same value, and editing one layout without the other makes them differ.
                return new VBoxCanChannel(
                    788,
                    new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_CoG, sensorOutputSlip[0], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSatellites, sensorOutputSlip[1], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.GpsTime, sensorOutputSlip[2], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavHeading, sensorOutputSlip[3], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.TrueHeading2_Deg, sensorOutputSlip[4], string.Empty, false)
                    });
            }
        }

        /// <summary>
        /// Channel for identifier 789 carrying two position differences, Latdif_tg1 and Lngdif_tg1,
        /// in minutes.
        /// </summary>
        internal static VBoxCanChannel Default0x315
        {
            // Unlike the 0x314 and 0x317 to 0x319 signals, these set no Group, so Group keeps
            // whatever CanFullSignal gives it by default.
            get
            {
                // RLTEST-142 - Updated scale for 0x315 output CH 1 & 2 to Latdif_tg1 and Lngdif_tg1 from 1.0E-5 to 1.0
                var sensorOutputSlip = new CanFullSignal[]
                {
                    new CanFullSignal
                    {
                        // With Float format, Scale 1 and Offset 0, the decoded number passes
                        // through unchanged: a raw float of 0.25 stays 0.25 minutes. Length 32 is
                        // the width of a single-precision float, and the two signals start at bits
                        // 24 and 56.
                        Name = "Latdif_tg1",
                        Units = "Minutes",
                        Identifier = 789,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal
                    {
                        Name = "Lngdif_tg1",
                        Units = "Minutes",
                        Identifier = 789,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 56,
                        Length = 32
                    }
                };

                // Index 0 maps to Latdif_tg1 and index 1 to Lngdif_tg1, matching the array order
                // above.
                return new VBoxCanChannel(
                    789,
                    new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.Latdif_tg1, sensorOutputSlip[0], string.Empty, false),
                        new VBoxCanInformation(CanChannelDisplayNames.Lngdif_tg1, sensorOutputSlip[1], string.Empty, false)
                    });
            }
        }

        /// <summary>
        /// Channel for identifier 790 carrying a single yaw rate in Deg/s.
        /// </summary>
        internal static VBoxCanChannel Default0x316
        {
            // Built as a single CanFullSignal rather than an array, with the same float layout as
            // Latdif_tg1 (start bit 24, 32 bits, scale 1, no Group).
            get
            {
                // RLTEST-142 - Updated scale for 0x316 output CH 1 to YawRat_tg1 from 1.0E-5 to 1.0
                var sensorOutputSlip = new CanFullSignal
                {
                    Name = "YawRat_tg1",
                    Units = "Deg/s",
                    Identifier = 790,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Float,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0.0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 24,
                    Length = 32
                };

                // The constructor takes a collection even for one signal, so the lone signal is
                // wrapped in a one-element array.
                return new VBoxCanChannel(
                    790,
                    new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.YawRat_tg1, sensorOutputSlip, string.Empty, false)
                    });
            }
        }

        /// <summary>
        /// Channel for identifier 791 carrying absolute latitude and longitude in degrees, grouped
        /// as VBOX_10.
        /// </summary>
        internal static VBoxCanChannel Default0x317
        {
            // Both coordinates are signed 32-bit integers, at start bits 24 and 56, with a
            // fixed-point scale of 1e-7 degree per count.
            get
            {
                // RLTEST-142 - Updated scale for 0x317 output CH 1 & 2 to Latitude_deg and Longitude_deg from 1.0E-5 to 0.0000001
                var sensorOutputSlip = new CanFullSignal[]
                {
                    new CanFullSignal
                    {
                        // A raw 515,000,000 gives 515,000,000 × 0.0000001 = 51.5°. The signed
                        // 32-bit range of ±2,147,483,647 counts covers ±214.7483647°, which is
                        // enough for latitude (±90) and longitude (±180). Negative raw values
                        // decode to negative degrees.
                        Name = "Latitude_deg",
                        Units = "°",
                        Identifier = 791,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed2sComplement,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.0000001,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 24,
                        Length = 32,
                        Group = "VBOX_10"
                    },
                    new CanFullSignal
                    {
                        Name = "Longitude_deg",
                        Units = "°",
                        Identifier = 791,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed2sComplement,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.0000001,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 56,
                        Length = 32,
                        Group = "VBOX_10"
                    }
                };

                // The first argument repeats Identifier 791. Index 0 is shown as LatitudeDegrees
                // and index 1 as LongitudeDegrees.
                return new VBoxCanChannel(
                        791,
                        new[]
                        {
                            new VBoxCanInformation(CanChannelDisplayNames.LatitudeDegrees, sensorOutputSlip[0], string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.LongitudeDegrees, sensorOutputSlip[1], string.Empty, false)
                        });
            }
        }

        /// <summary>
        /// Channel for identifier 792 carrying two distances in metres, grouped as VBOX_11.
        /// </summary>
        internal static VBoxCanChannel Default0x318
        {
            get
            {
                // Both signals use Scale 7.8125e-005, which is exactly 1/12800 metre per count.
                // Only their number format differs.
                var sensorOutputSlip = new CanFullSignal[]
                {
                    new CanFullSignal
                    {
                        // Unsigned 32 bits: a raw 12,800 gives 1 m, and the maximum 4,294,967,295
                        // gives about 335,544.32 m. Distance_speed is signed, so it can decode
                        // negative distances, with a range of about ±167,772.16 m.
                        Name = "Distance_Corrected",
                        Units = "Metres",
                        Identifier = 792,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 7.8125e-005,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 24,
                        Length = 32,
                        Group = "VBOX_11"
                    },
                    new CanFullSignal
                    {
                        Name = "Distance_speed",
                        Units = "Metres",
                        Identifier = 792,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed2sComplement,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 7.8125e-005,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 56,
                        Length = 32,
                        Group = "VBOX_11"
                    }
                };
                // Index 0 is shown as TriggerDistanceCorrected and index 1 as
                // DistanceFromStartToEndSpeed. The identifier 792 must match the signals'
                // Identifier.
                return new VBoxCanChannel(
                        792,
                        new[]
                        {
                            new VBoxCanInformation(CanChannelDisplayNames.TriggerDistanceCorrected, sensorOutputSlip[0], string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.DistanceFromStartToEndSpeed, sensorOutputSlip[1], string.Empty, false)
                        });
            }
        }

        /// <summary>
        /// Channel for identifier 793 carrying a deceleration test result: start speed, end speed,
        /// elapsed time and a lap marker flag, all grouped as VBOX_12.
        /// </summary>
        internal static VBoxCanChannel Default0x319
        {
            get
            {
                // Three 16-bit unsigned values sit at start bits 8, 24 and 40, 16 apart, followed
                // by a single-bit flag at bit 56.
                var sensorOutputSlip = new CanFullSignal[]
                {
                    new CanFullSignal
                    {
                        // Unsigned 16 bits at 0.01 gives 0 to 655.35 km/h; a raw 10,000 decodes to
                        // 100.00 km/h. End_Speed uses the same encoding, and Decel_Time uses it
                        // for seconds, reaching 655.35 s. Lap_Marker has Length 1 and Scale 1, so
                        // it can only decode to 0 or 1.
                        Name = "Start_Speed",
                        Units = "Km/h",
                        Identifier = 793,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 8,
                        Length = 16,
                        Group = "VBOX_12"
                    },
                    new CanFullSignal
                    {
                        Name = "End_Speed",
                        Units = "Km/h",
                        Identifier = 793,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 24,
                        Length = 16,
                        Group = "VBOX_12"
                    },
                    new CanFullSignal
                    {
                        Name = "Decel_Time",
                        Units = "Secs",
                        Identifier = 793,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 40,
                        Length = 16,
                        Group = "VBOX_12"
                    },
                    new CanFullSignal
                    {
                        Name = "Lap_Marker",
                        Units = "On",
                        Identifier = 793,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0.0,
                        Maximum = 0.0,
                        Minimum = 0.0,
                        StartBit = 56,
                        Length = 1,
                        Group = "VBOX_12"
                    }
                };

                // Index 2, Decel_Time, is shown as DecelTestTime. Index 3, the one-bit Lap_Marker,
                // is shown under the Status display name. The identifier 793 matches every
                // signal's Identifier.
                return new VBoxCanChannel(
                        793,
                        new[]
                        {
                            new VBoxCanInformation(CanChannelDisplayNames.StartSpeed, sensorOutputSlip[0], string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.EndSpeed, sensorOutputSlip[1], string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.DecelTestTime, sensorOutputSlip[2], string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.Status, sensorOutputSlip[3], string.Empty, false)
                        });
            }
        }
    }
}
