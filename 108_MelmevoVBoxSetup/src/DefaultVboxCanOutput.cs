/*
 * Builds the default CAN output channel definitions for one device family. Each static property
 * getter fills a local array with CanFullSignal descriptions for one 8-byte frame with a standard
 * identifier. It then pairs each signal with a display-name key in a VBoxCanInformation and
 * returns them in a new VBoxCanChannel under the same identifier. Nothing is cached or shared
 * between properties, so every read returns fresh objects and the getters can be called in any
 * order. Frame 0x308 has four alternative layouts and 0x309 and 0x323 have two each; only the
 * property names tell them apart, so the caller picks one. Every signal here uses data length 8, a
 * standard identifier, little-endian byte order and a zero offset.
 */
using System;
using Melmevo.DataSource;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Used to assign default CAN values for VBOX3i Devices
    /// </summary>
    internal static class DefaultVboxCanOutput
    {
        /// <summary>
        /// Default channel 0x301 (769) - 8 bytes per frame.
        /// Bytes [0] = Satellite count (uint8)
        /// Bytes [1:3] = Time since midnight (uint 24)
        /// Bytes [4:7] = Latitude (int32)
        /// </summary>
        internal static VBoxCanChannel Default0x301
        {
            // Each read allocates new CanFullSignal objects and a new VBoxCanChannel. A caller
            // that edits the returned channel therefore does not change what the next read
            // returns.
            get
            {
                // The array length must cover the highest index assigned below. Adding a fourth
                // signal without growing the array throws IndexOutOfRangeException, and a slot
                // left unassigned would reach the return as null.
                CanFullSignal[] signals = new CanFullSignal[3];

                // StartBit 0 with Length 8 covers bits 0 to 7, the whole of byte 0. Maximum 12
                // sits well below the 255 an 8-bit field can carry. Scale 1 with Offset 0 means
                // the raw count is the reported value.
                signals[0] = new CanFullSignal
                {
                    Name = BaseModulesResources.Satellites,
                    Units = "",
                    Identifier = 0x301,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 12,
                    Minimum = 0,
                    StartBit = 0,
                    Length = 8
                };
                // A 24-bit unsigned count in hundredths of a second: raw 4500000 × 0.01 gives
                // 45000 seconds. StartBit 24 is 8 × 3, the first bit of byte 3, which is the last
                // byte of the summary's range [1:3]. Maximum and Minimum are both 0 here, while
                // the neighbouring signals carry a range.
                signals[1] = new CanFullSignal
                {
                    Name = BaseModulesResources.TimeSinceMidnight,
                    Units = BaseModulesResources.Seconds,
                    Identifier = 0x301,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 24
                };
                // A signed 32-bit raw value at 0.00001 minute per count. The limits are the int32
                // extremes scaled: 2147483647 × 0.00001 = 21474.83647 and −2147483648 × 0.00001 =
                // −21474.83648. StartBit 56 is 8 × 7, byte 7 being the end of bytes [4:7]. Units
                // is a literal here, while the other two signals take theirs from
                // BaseModulesResources.
                signals[2] = new CanFullSignal
                {
                    Name = BaseModulesResources.Latitude,
                    Units = "Minutes",
                    Identifier = 0x301,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.00001,
                    Offset = 0,
                    Maximum = 21474.83647,
                    Minimum = -21474.83648,
                    StartBit = 56,
                    Length = 32
                };
                // The channel identifier 0x301 must equal the Identifier set on every signal
                // above. Display-name keys pair with array entries by position, so reordering the
                // array without reordering these arguments attaches names to the wrong signals.
                return new VBoxCanChannel(0x301,
                    new VBoxCanInformation(CanChannelDisplayNames.Satellites, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.UtcTime, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.Latitude, signals[2]));
            }
        }

        /// <summary>
        /// Default channel 0x302 (770) - 8 bytes per frame.
        /// Bytes [0:3] = Longitude (int32)
        /// Bytes [4:5] = Velocity (uint16)
        /// Bytes [6:7] = Heading (uint16)
        /// </summary>
        internal static VBoxCanChannel Default0x302
        {
            // The longitude signal built here has the same format, scale, units and limits as the
            // latitude of Default0x301; only its name, identifier and StartBit differ.
            get
            {
                // Three entries, filled at indexes 0 to 2 and passed to the constructor in that
                // order.
                CanFullSignal[] signals = new CanFullSignal[3];

                // Bytes [0:3] end at byte 3, hence StartBit 24. The limits are the same
                // int32-derived ±21474.8-minute bounds as the Default0x301 latitude.
                signals[0] = new CanFullSignal
                {
                    Name = BaseModulesResources.Longitude,
                    Units = "Minutes",
                    Identifier = 0x302,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.00001,
                    Offset = 0,
                    Maximum = 21474.83647,
                    Minimum = -21474.83648,
                    StartBit = 24,
                    Length = 32
                };
                // Scale 0.01 gives knots, 0.01 knot per count. The maximum is
                // 65535 × 0.01 = 655.35.
                signals[1] = new CanFullSignal
                {
                    Name = BaseModulesResources.Velocity,
                    Units = BaseModulesResources.Knots,
                    Identifier = 0x302,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 655.35,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 16
                };
                // Unsigned hundredths of a degree. Maximum 359.99 corresponds to raw 35999, one
                // count short of a full 360-degree turn at this scale. StartBit 56 is 8 × 7 for
                // bytes [6:7].
                signals[2] = new CanFullSignal
                {
                    Name = BaseModulesResources.Heading,
                    Units = BaseModulesResources.Degrees,
                    Identifier = 0x302,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 359.99,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16
                };
                // The velocity goes under the SpeedKnots key, matching its Knots units. The
                // arguments follow signals[0], [1] and [2] in order.
                return new VBoxCanChannel(0x302,
                    new VBoxCanInformation(CanChannelDisplayNames.Longitude, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedKnots, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.Heading, signals[2]));
            }
        }

        /// <summary>
        /// Default channel 0x303 (771) - 8 bytes per frame.
        /// Bytes [0:2] = Altitude (int 24)
        /// Bytes [3:4] = Vertical Velocity (int16)
        /// Bytes [7] = Brake trigger and DGPS flags
        /// </summary>
        internal static VBoxCanChannel Default0x303
        {
            // Signals occupy bytes 0 to 4 and byte 7 only; this channel places nothing in bytes 5
            // and 6.
            get
            {
                // Four slots: altitude, vertical velocity and two single-bit flags.
                CanFullSignal[] signals = new CanFullSignal[4];

                // A signed 24-bit altitude in hundredths of a metre. Bytes [0:2] end at byte 2, so
                // StartBit is 16 (8 × 2). Raw 12345 decodes to 123.45 m.
                signals[0] = new CanFullSignal
                {
                    Name = BaseModulesResources.AltitudeWGS84,
                    Units = BaseModulesResources.Metres,
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 42949672.95,
                    Minimum = 0,
                    StartBit = 16,
                    Length = 24
                };
                // A signed 16-bit vertical velocity at 0.01 m/s per count. Bytes [3:4] end at byte
                // 4, so StartBit is 32. Raw −150 decodes to −1.5 m/s under the raw × Scale rule.
                signals[1] = new CanFullSignal
                {
                    Name = BaseModulesResources.VerticalVelocity,
                    Units = BaseModulesResources.MetresPerSecond,
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 655.36,
                    Minimum = 0,
                    StartBit = 32,
                    Length = 16
                };
                // A single-bit flag. StartBit 60 is 7 × 8 + 4, bit 4 of byte 7, the flag byte
                // named in the summary. Scale 1 leaves the value as 0 or 1, which the On/Off unit
                // label describes.
                signals[2] = new CanFullSignal
                {
                    Name = "Brake_trigger",
                    Units = "On/Off",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 60,
                    Length = 1
                };
                // The neighbouring flag at bit 61 (7 × 8 + 5) in the same byte 7. Changing either
                // flag's StartBit must keep the two one-bit fields from overlapping.
                signals[3] = new CanFullSignal
                {
                    Name = "DGPS",
                    Units = "On/Off",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 61,
                    Length = 1
                };

                // One argument per array entry. The two flags go under the generic Status1 and
                // Status2 keys rather than keys named after them.
                return new VBoxCanChannel(0x303,
                    new VBoxCanInformation(CanChannelDisplayNames.Altitude, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_ms, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.Status1, signals[2]),
                    new VBoxCanInformation(CanChannelDisplayNames.Status2, signals[3]));
            }
        }

        /// <summary>
        /// Default Channel 0x304 (772) - 8 bytes per frame.
        /// Bytes [0:3] = Trigger Distance (uint32)
        /// Bytes [4:5] = Long. Accel (int16)
        /// Bytes [6:7] = Lat. Accel (int16)
        /// </summary>
        internal static VBoxCanChannel Default0x304
        {
            // This layout fills all eight bytes: one 32-bit field followed by two 16-bit fields.
            get
            {
                // Three entries; the constructor below takes them in index order.
                CanFullSignal[] signals = new CanFullSignal[3];

                // An unsigned 32-bit distance in bytes [0:3], so StartBit is 24. Scale 0.000078125
                // is 1/12800 metre per count. The uint32 ceiling 4294967295 × 0.000078125 ≈
                // 335544.32, which Maximum rounds down to 335544.
                signals[0] = new CanFullSignal
                {
                    Name = "Trig_Dist",
                    Units = "Metres",
                    Identifier = 0x304,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.000078125,
                    Offset = 0,
                    Maximum = 335544,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };
                // A signed 16-bit acceleration at 0.01 G per count. The limits are the int16
                // extremes scaled: 32767 × 0.01 = 327.67 and −32768 × 0.01 = −327.68. Bytes [4:5]
                // give StartBit 40.
                signals[1] = new CanFullSignal
                {
                    Name = "Longitudinal_acceleration",
                    Units = "G",
                    Identifier = 0x304,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 327.67,
                    Minimum = -327.68,
                    StartBit = 40,
                    Length = 16
                };
                // Identical to the longitudinal signal except for its name and StartBit 56 for
                // bytes [6:7]. Raw −45 decodes to −0.45 G.
                signals[2] = new CanFullSignal
                {
                    Name = "Lateral_acceleration",
                    Units = "G",
                    Identifier = 0x304,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 327.67,
                    Minimum = -327.68,
                    StartBit = 56,
                    Length = 16
                };

                // The keys pair with the distance and the two accelerations in array order.
                return new VBoxCanChannel(0x304,
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerDistance, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.LongitudinalAccelG, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.LateralAccelG, signals[2]));
            }
        }

        /// <summary>
        /// Default Channel 0x305 (773) - 8 bytes per frame.
        /// Bytes [0:3] = Distance (uint32)
        /// Bytes [4:5] = Trig Time (uint16)
        /// Bytes [6:7] = Trigger Speed (uint16)
        /// </summary>
        internal static VBoxCanChannel Default0x305
        {
            // The byte layout matches Default0x304: a 32-bit field at StartBit 24, then 16-bit
            // fields at 40 and 56. The distance signal also has the same scale and limits as
            // Trig_Dist there, but the two are built separately, so editing one does not change
            // the other.
            get
            {
                // Three entries, indexes 0 to 2.
                CanFullSignal[] signals = new CanFullSignal[3];

                // The same 1/12800-metre scale and 335544 ceiling as the trigger distance of
                // Default0x304. Raw 1280000 decodes to 100 m.
                signals[0] = new CanFullSignal
                {
                    Name = "Distance",
                    Units = "Metres",
                    Identifier = 0x305,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.000078125,
                    Offset = 0,
                    Maximum = 335544,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };
                // Unsigned hundredths of a second. 65535 × 0.01 = 655.35 s is the largest time the
                // 16-bit field can hold, which is why Maximum is 655.35.
                signals[1] = new CanFullSignal
                {
                    Name = "Trigger_Time",
                    Units = "Secs",
                    Identifier = 0x305,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 655.35,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 16
                };
                // Unsigned 0.01-knot counts, with the same scaling and 655.35 ceiling as the
                // Velocity signal of Default0x302. Raw 2500 decodes to 25 knots.
                signals[2] = new CanFullSignal
                {
                    Name = "Trigger_Velocity",
                    Units = "Knots",
                    Identifier = 0x305,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 655.35,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16
                };

                // Distance, time and speed keys, in the same order as the array.
                return new VBoxCanChannel(0x305,
                    new VBoxCanInformation(CanChannelDisplayNames.Distance, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerTime, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedKnots, signals[2]));
            }
        }
        /// <summary>
        /// Default Channel 0x306 (774) - 8 bytes per frame.
        /// Bytes [0:1] = Velocity Quality (int16)
        /// Bytes [2:3] = True Heading (uint16)
        /// Bytes [4:5] = Slip Angle (int16)
        /// Bytes [6:7] = Pitch Angle (int16)
        /// </summary>
        internal static VBoxCanChannel Default0x306
        {
            // This layout fills all eight bytes with four 16-bit fields, ending at bytes 1, 3, 5
            // and 7, which gives StartBits 8, 24, 40 and 56.
            get
            {
                // Four entries; every one must be set before the return.
                CanFullSignal[] signals = new CanFullSignal[4];

                // Signed 16-bit at 0.01 per count in bytes [0:1], so StartBit is 8. Maximum and
                // Minimum are both 0, as in every signal of this frame.
                signals[0] = new CanFullSignal
                {
                    Name = "Velocity_Quality",
                    Units = "km/h",
                    Identifier = 0x306,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 8,
                    Length = 16
                };
                // Unsigned hundredths of a degree in bytes [2:3], StartBit 24. Raw 9000 decodes to
                // 90 degrees.
                signals[1] = new CanFullSignal
                {
                    Name = "True_Heading",
                    Units = "degrees",
                    Identifier = 0x306,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 16
                };
                // Signed, so negative angles decode below zero: raw −250 becomes −2.5 degrees.
                // Bytes [4:5], StartBit 40.
                signals[2] = new CanFullSignal
                {
                    Name = "Slip_Angle",
                    Units = "degrees",
                    Identifier = 0x306,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 16
                };
                // Bytes [6:7], StartBit 56, in the same signed 0.01-degree format as the slip
                // angle above.
                signals[3] = new CanFullSignal
                {
                    Name = "Pitch_Angle",
                    Units = "degrees",
                    Identifier = 0x306,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16
                };

                // Four keys paired by position with signals[0] to [3]. The TrueHeading key here is
                // distinct from the TrueHeading2_Deg key used by Default0x314.
                return new VBoxCanChannel(0x306,
                    new VBoxCanInformation(CanChannelDisplayNames.VelocityQuality, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.TrueHeading, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle, signals[2]),
                    new VBoxCanInformation(CanChannelDisplayNames.PitchAngle, signals[3]));
            }
        }

        /// <summary>
        /// Default Channel 0x307 (775) - 8 bytes per frame.
        /// Bytes [0:1] = Lateral Velocity (int16-knots)
        /// Bytes [2:3] = Yaw Rate (int16)
        /// Bytes [4:5] = Roll Angle (int16)
        /// Bytes [6:7] = Longitudinal Velocity (int16-knots)
        /// </summary>
        internal static VBoxCanChannel Default0x307
        {
            // Four 16-bit signed fields again fill the frame: two velocities in knots around an
            // angular rate and an angle.
            get
            {
                // Four entries, indexes 0 to 3.
                CanFullSignal[] signals = new CanFullSignal[4];

                // Signed 16-bit at 0.005399568 knot per count. Raw 1000 decodes to about 5.4
                // knots, and the int16 extremes give roughly ±176.9 knots. Bytes [0:1], StartBit
                // 8.
                signals[0] = new CanFullSignal
                {
                    Name = "Lateral_Velocity_knots",
                    Units = "knots",
                    Identifier = 0x307,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.005399568,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 8,
                    Length = 16
                };
                // Signed hundredths of a degree per second in bytes [2:3], StartBit 24. Raw −1200
                // decodes to −12 deg/s.
                signals[1] = new CanFullSignal
                {
                    Name = "Yaw_Rate",
                    Units = "deg/s",
                    Identifier = 0x307,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 16
                };
                // Roll is the only signal in this frame with a range. ±180 degrees at 0.01 per
                // count needs raw ±18000, well inside int16. Bytes [4:5], StartBit 40.
                signals[2] = new CanFullSignal
                {
                    Name = "Roll_Angle",
                    Units = "degrees",
                    Identifier = 0x307,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 180,
                    Minimum = -180,
                    StartBit = 40,
                    Length = 16
                };
                // The same scale as the lateral velocity, placed at bytes [6:7], StartBit 56. Raw
                // −2000 decodes to about −10.8 knots.
                signals[3] = new CanFullSignal
                {
                    Name = "Longitudinal_Velocity_knots",
                    Units = "knots",
                    Identifier = 0x307,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.005399568,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16
                };

                // Keys follow the array order: lateral velocity, yaw rate, roll, longitudinal
                // velocity.
                return new VBoxCanChannel(0x307,
                    new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityKnots, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.YawRate, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.RollAngle, signals[2]),
                    new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityKnots, signals[3]));
            }
        }

        /// <summary>
        /// Default Channel 0x308 (776) - 8 bytes per frame.
        /// Bytes [0][3:0] = Status
        /// Bytes [0:7][7:4] = Latitude (48 bit) (int48)
        /// </summary>
        internal static VBoxCanChannel Default0x308
        {
            // The first of four getters that return a channel on identifier 0x308. All four set
            // the same identifier, so only the choice of getter decides which layout applies.
            get
            {
                // Two entries: a status field and a 48-bit latitude.
                CanFullSignal[] signals = new CanFullSignal[2];

                // A twelve-bit unsigned status with Scale 1; Maximum 1 and Minimum 0 bound the
                // decoded value. The same definition appears in Default0x308_ElririxMode, and
                // under the name Status_KF on identifier 0x323 in Default0x323_fw2_5.
                signals[0] = new CanFullSignal
                {
                    Name = "Kalman_filter_status",
                    Units = "status",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 1,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 12
                };
                // A signed 48-bit latitude at 0.0000001 minute per count, with StartBit 40 and
                // Length 48. Raw 300000000 decodes to 30 minutes. Its step of 1e-7 minute is a
                // hundred times finer than the 1e-5 step of the 32-bit latitude in Default0x301.
                signals[1] = new CanFullSignal
                {
                    Name = "Latitude_48bit",
                    Units = "minutes",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.0000001,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 48
                };
                // The status and latitude go under the KalmanFilterStatus and Latitude_48Bit keys.
                // Default0x308_fw2_5 reuses the latitude key for its identical signal.
                return new VBoxCanChannel(0x308,
                    new VBoxCanInformation(CanChannelDisplayNames.KalmanFilterStatus, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.Latitude_48Bit, signals[1]));
            }
        }

        /// <summary>
        /// Default Channel 0x308 (776) - 8 bytes per frame.
        /// Bytes [0][3:0] = Status
        /// Bytes [4:7] = X Position (float)
        /// </summary>
        internal static VBoxCanChannel Default0x308_ElririxMode
        {
            // Keeps the status signal of Default0x308 unchanged and replaces the 48-bit latitude
            // with an IEEE float X position.
            get
            {
                // Two entries, as in Default0x308.
                CanFullSignal[] signals = new CanFullSignal[2];

                // The same status definition as in Default0x308. Editing one copy without the
                // other leaves the two 0x308 layouts decoding the status differently.
                signals[0] = new CanFullSignal
                {
                    Name = "Kalman_filter_status",
                    Units = "status",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 1,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 12
                };
                // Float_IEEE_Encoded with Length 32 describes a single-precision value. Scale 1
                // and Offset 0 pass the decoded float through unchanged, so the metres come
                // straight from the frame.
                signals[1] = new CanFullSignal
                {
                    Name = "X_Position",
                    Units = "metres",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Float_IEEE_Encoded,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 32,
                    Length = 32
                };
                // The float goes under the XPosition key, which Default0x329 also uses for its
                // integer X position.
                return new VBoxCanChannel(0x308,
                    new VBoxCanInformation(CanChannelDisplayNames.KalmanFilterStatus, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.XPosition, signals[1]));
            }
        }
        /// <summary>
        /// Default Channel 0x308 (776) - 8 bytes per frame. Valid for firmware 2.5
        /// Bytes [0] = Position type
        /// Bytes [1] = Quality of the position
        /// Bytes [2:7] = Latitude (int48)
        /// </summary>
        internal static VBoxCanChannel Default0x308_fw2_5
        {
            // Replaces the 12-bit status of Default0x308 with two separate byte fields, solution
            // type and position quality, and keeps the 48-bit latitude.
            get
            {
                // Three entries; the latitude moves to index 2.
                CanFullSignal[] signals = new CanFullSignal[3];

                // An unsigned 8-bit code with Scale 1, so the raw byte is the value. Maximum 1 and
                // Minimum 0 bound it.
                signals[0] = new CanFullSignal
                {
                    Name = "Solution_Type",
                    Units = "",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 1,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 8
                };
                // The same format as the solution type, at StartBit 48, eight bits below it.
                signals[1] = new CanFullSignal
                {
                    Name = "Position_Quality",
                    Units = "",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 1,
                    Minimum = 0,
                    StartBit = 48,
                    Length = 8
                };
                // Identical to the latitude of Default0x308: same StartBit, length, scale, units
                // and zero limits.
                signals[2] = new CanFullSignal
                {
                    Name = "Latitude_48bit",
                    Units = "minutes",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.0000001,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 48
                };
                // The SolutionType and PositionQuality keys are also used by Default0x32A, so the
                // same display names can come from two different frames.
                return new VBoxCanChannel(0x308,
                    new VBoxCanInformation(CanChannelDisplayNames.SolutionType, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.Latitude_48Bit, signals[2]));
            }
        }

        /// <summary>
        /// Default Channel 0x308 (776) - 8 bytes per frame. Valid for firmware 2.5
        /// Bytes [0] = Position type
        /// Bytes [1] = Quality of the position
        /// Bytes [4:7] = X Position (float)
        /// </summary>
        internal static VBoxCanChannel Default0x308_fw2_5_ElririxMode
        {
            // Combines the two-byte header of Default0x308_fw2_5 with the float X position of
            // Default0x308_ElririxMode.
            get
            {
                // Three entries, in the same order as Default0x308_fw2_5.
                CanFullSignal[] signals = new CanFullSignal[3];

                // A copy of the solution type in Default0x308_fw2_5.
                signals[0] = new CanFullSignal
                {
                    Name = "Solution_Type",
                    Units = "",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 1,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 8
                };
                // A copy of the position quality in Default0x308_fw2_5, at StartBit 48.
                signals[1] = new CanFullSignal
                {
                    Name = "Position_Quality",
                    Units = "",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 1,
                    Minimum = 0,
                    StartBit = 48,
                    Length = 8
                };
                // IEEE float at unit scale, matching Default0x308_ElririxMode.
                signals[2] = new CanFullSignal
                {
                    Name = "X_Position",
                    Units = "metres",
                    Identifier = 0x308,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Float_IEEE_Encoded,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 32,
                    Length = 32
                };
                // Same key order as Default0x308_fw2_5, with XPosition in place of Latitude_48Bit.
                return new VBoxCanChannel(0x308,
                    new VBoxCanInformation(CanChannelDisplayNames.SolutionType, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.XPosition, signals[2]));
            }
        }

        /// <summary>
        /// Default Channel 0x309 (777) - 8 bytes per frame.
        /// Bytes [0:5] = Longitude 48bit (int48)
        /// Bytes [6:7] = Velocity (uint16 m/s)
        /// </summary>
        internal static VBoxCanChannel Default0x309
        {
            // Pairs a 48-bit longitude with a 16-bit speed, filling all eight bytes.
            get
            {
                // Two entries, indexes 0 and 1.
                CanFullSignal[] signals = new CanFullSignal[2];

                // A signed 48-bit longitude in the same 1e-7-minute format as the 48-bit latitude
                // on 0x308. Raw −150000000 decodes to −15 minutes. Bytes [0:5] end at byte 5,
                // hence StartBit 40.
                signals[0] = new CanFullSignal
                {
                    Name = "Longitude_48bit",
                    Units = "minutes",
                    Identifier = 0x309,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.0000001,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 48
                };
                // An unsigned 16-bit speed in bytes [6:7], so StartBit is 56, scaled by
                // 0.005144444 m/s per count. Raw 10000 decodes to about 51.44 m/s.
                signals[1] = new CanFullSignal
                {
                    Name = "Robot_Nav_Speed",
                    Units = "m/s",
                    Identifier = 0x309,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.005144444,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16
                };
                // Default0x309 and Default0x309_ElririxMode register their speed under the same
                // RobotNavSpeedKnots key.
                return new VBoxCanChannel(0x309,
                    new VBoxCanInformation(CanChannelDisplayNames.Longitude_48Bit, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKnots, signals[1]));
            }
        }

        /// <summary>
        /// Default Channel 0x309 (777) - 8 bytes per frame.
        /// Bytes [0:3] = Y Position (float)
        /// Bytes [6:7] = Velocity (uint16 m/s)
        /// </summary>
        internal static VBoxCanChannel Default0x309_ElririxMode
        {
            // Shares its speed signal with Default0x309; only the first field changes, from a
            // 48-bit longitude to a float Y position.
            get
            {
                // Two entries, indexes 0 and 1.
                CanFullSignal[] signals = new CanFullSignal[2];

                // A single-precision float in metres with Scale 1 and Offset 0. It is the Y
                // counterpart of the X position used on 0x308 in the Elririx layouts.
                signals[0] = new CanFullSignal
                {
                    Name = "Y_Position",
                    Units = "metres",
                    Identifier = 0x309,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Float_IEEE_Encoded,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 32,
                    Length = 32
                };
                // A copy of the speed signal in Default0x309, built separately, so a change to one
                // does not reach the other.
                signals[1] = new CanFullSignal
                {
                    Name = "Robot_Nav_Speed",
                    Units = "m/s",
                    Identifier = 0x309,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.005144444,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16
                };
                // The YPosition key is the same one Default0x329 uses for its integer Y position.
                return new VBoxCanChannel(0x309,
                    new VBoxCanInformation(CanChannelDisplayNames.YPosition, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKnots, signals[1]));
            }
        }

        /// <summary>
        /// Default Channel 0x313 (787) - 8 bytes per frame.
        /// Bytes [0:1] = Slip Angle Front Left (int16)
        /// Bytes [2:3] = Slip Angle Front Right (int16)
        /// Bytes [4:5] = Slip Angle Rear Left (int16)
        /// Bytes [6:7] = Slip Angle Rear Right (int16)
        /// </summary>
        internal static VBoxCanChannel Default0x313
        {
            // Four per-wheel slip angles, all in the same signed 0.01-degree format with
            // ±180-degree limits; only the name and StartBit differ.
            get
            {
                // Four entries, one per wheel.
                CanFullSignal[] signals = new CanFullSignal[4];

                // Bytes [0:1], StartBit 8. ±180 degrees needs raw ±18000, inside int16's range of
                // −32768 to 32767.
                signals[0] = new CanFullSignal
                {
                    Name = "Slip_Angle_Front_Left",
                    Units = "Degrees",
                    Identifier = 0x313,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 180,
                    Minimum = -180,
                    StartBit = 8,
                    Length = 16
                };
                // Bytes [2:3], StartBit 24. Raw 345 decodes to 3.45 degrees.
                signals[1] = new CanFullSignal
                {
                    Name = "Slip_Angle_Front_Right",
                    Units = "Degrees",
                    Identifier = 0x313,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 180,
                    Minimum = -180,
                    StartBit = 24,
                    Length = 16
                };
                // Bytes [4:5], StartBit 40. Raw −1000 decodes to −10 degrees.
                signals[2] = new CanFullSignal
                {
                    Name = "Slip_Angle_Rear_Left",
                    Units = "Degrees",
                    Identifier = 0x313,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 180,
                    Minimum = -180,
                    StartBit = 40,
                    Length = 16
                };
                // Bytes [6:7], StartBit 56, the last 16 bits of the 8-byte frame.
                signals[3] = new CanFullSignal
                {
                    Name = "Slip_Angle_Rear_Right",
                    Units = "Degrees",
                    Identifier = 0x313,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 180,
                    Minimum = -180,
                    StartBit = 56,
                    Length = 16
                };
                // Keys follow the wheel order FL, FR, RL, RR, matching signals[0] to [3].
                return new VBoxCanChannel(0x313,
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_FL, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_FR, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_RL, signals[2]),
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_RR, signals[3]));
            }
        }

        /// <summary>
        /// Default Channel 0x314 (788) - 8 bytes per frame.
        /// Bytes [0:1] = Slip Angle CoG (int16)
        /// Bytes [2] = Robot Nav Satellites (uint8)
        /// Bytes [3:5] = UTC Time (uint24)
        /// Bytes [6:7] = Robot Nav True HEading (uint16)
        /// </summary>
        internal static VBoxCanChannel Default0x314
        {
            // Mixes four widths in one frame: 16, 8, 24 and 16 bits, ending at bytes 1, 2, 5 and
            // 7.
            get
            {
                // Four entries, indexes 0 to 3.
                CanFullSignal[] signals = new CanFullSignal[4];

                // Slip_Angle_COG uses the same signed 0.01-degree format and ±180 limits as the
                // wheel slip angles of Default0x313, in bytes [0:1] with StartBit 8.
                signals[0] = new CanFullSignal
                {
                    Name = "Slip_Angle_COG",
                    Units = "Degrees",
                    Identifier = 0x314,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 180,
                    Minimum = -180,
                    StartBit = 8,
                    Length = 16
                };
                // An unsigned byte count at byte 2, StartBit 16. Unlike the satellite count of
                // Default0x301, it carries no Maximum.
                signals[1] = new CanFullSignal
                {
                    Name = "Robot_Nav_Satellites",
                    Units = "",
                    Identifier = 0x314,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 16,
                    Length = 8
                };
                // A 24-bit unsigned count of hundredths of a second in bytes [3:5], StartBit 40.
                // It has the same length and scale as the time signal of Default0x301 and goes
                // under the same UtcTime key. Raw 16777215, the largest 24-bit value, decodes to
                // 167772.15 s.
                signals[2] = new CanFullSignal
                {
                    Name = "Robot_Nav_Time_Since_Midnight",
                    Units = "Seconds",
                    Identifier = 0x314,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 24
                };
                // Unsigned hundredths of a degree in bytes [6:7], StartBit 56. Raw 27000 decodes
                // to 270 degrees.
                signals[3] = new CanFullSignal
                {
                    Name = "Robot_Nav_True_Heading_2",
                    Units = "Degrees",
                    Identifier = 0x314,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16
                };
                // The time goes under UtcTime and the heading under TrueHeading2_Deg, keeping it
                // apart from the TrueHeading key of Default0x306.
                return new VBoxCanChannel(0x314,
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_CoG, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSatellites, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.UtcTime, signals[2]),
                    new VBoxCanInformation(CanChannelDisplayNames.TrueHeading2_Deg, signals[3]));
            }
        }

        /// <summary>
        /// Default Channel 0x322 (802) - 8 bytes per frame.
        /// Bytes [0:7] Trigger UTC Time (64bit)
        /// </summary>
        internal static VBoxCanChannel Default0x322
        {
            // Carries the trigger time as two 32-bit unsigned halves, labelled milliseconds and
            // nanoseconds by their Units. Nothing here combines them into one value.
            get
            {
                // Two entries, one per 32-bit half.
                CanFullSignal[] signals = new CanFullSignal[2];

                // Bytes [0:3], StartBit 24. With Scale 1 the raw count is reported as
                // milliseconds.
                signals[0] = new CanFullSignal
                {
                    Name = "Trigger_Event_UTC_Part_1",
                    Units = "Milliseconds",
                    Identifier = 0x322,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };
                // Bytes [4:7], StartBit 56. The raw count is reported as nanoseconds without
                // scaling.
                signals[1] = new CanFullSignal
                {
                    Name = "Trigger_Event_UTC_Part_2",
                    Units = "Nanoseconds",
                    Identifier = 0x322,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };
                // The two halves go under separate Part1 and Part2 keys in array order.
                return new VBoxCanChannel(0x322,
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerTime_ms_Part1, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerTime_ms_Part2, signals[1]));
            }
        }

        /// <summary>
        /// Default Channel 0x323 (803) - 8 bytes per frame.
        /// Bytes [0:1] = Heading KF (uint16)
        /// Bytes [2:3] = Roll Ang KF (uint16)
        /// Bytes [4:5] = Pitch Ang KF (uint16)
        /// </summary>
        internal static VBoxCanChannel Default0x323
        {
            // Three unsigned angle fields in bytes [0:5]. Bytes 6 and 7 carry nothing in this
            // layout; Default0x323_fw2_5 places a status field there.
            get
            {
                // Three entries, indexes 0 to 2.
                CanFullSignal[] signals = new CanFullSignal[3];

                // Unsigned hundredths in bytes [0:1], StartBit 8. Units is empty, so no unit label
                // goes with the value.
                signals[0] = new CanFullSignal
                {
                    Name = "KF Heading",
                    Units = "",
                    Identifier = 0x323,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 8,
                    Length = 16
                };
                // Unsigned like the heading, in bytes [2:3], StartBit 24. Raw 500 decodes to 5.
                signals[1] = new CanFullSignal
                {
                    Name = "KF Roll",
                    Units = "",
                    Identifier = 0x323,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 16
                };
                // Bytes [4:5], StartBit 40, with the same unsigned 0.01 scaling.
                signals[2] = new CanFullSignal
                {
                    Name = "KF Pitch",
                    Units = "",
                    Identifier = 0x323,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 16
                };
                // The keys name the three angles in array order; Default0x323_fw2_5 reuses all
                // three.
                return new VBoxCanChannel(0x323,
                    new VBoxCanInformation(CanChannelDisplayNames.HeadingKalmanFilter, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.RollKalmanFilter, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.PitchKalmanFilter, signals[2]));
            }
        }
        /// <summary>
        /// Default Channel 0x323 (803) - 8 bytes per frame. Valid for firmware 2.5
        /// Bytes [0:1] = Heading IMU (uint16)
        /// Bytes [2:3] = Roll Ang IMU (uint16)
        /// Bytes [4:5] = Pitch Ang IMU (uint16)
        /// Bytes [6:7][0:11]= Status KF (uint12)
        /// </summary>
        internal static VBoxCanChannel Default0x323_fw2_5
        {
            // Keeps the three angle fields of Default0x323 at the same positions and scale under
            // new signal names, and adds a 12-bit status at StartBit 56.
            get
            {
                // Four entries, one more than Default0x323.
                CanFullSignal[] signals = new CanFullSignal[4];

                // Same position and scaling as the heading in Default0x323; only the name differs.
                signals[0] = new CanFullSignal
                {
                    Name = "Heading_IMU",
                    Units = "",
                    Identifier = 0x323,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 8,
                    Length = 16
                };
                // Matches the roll of Default0x323 in position and scale, at StartBit 24.
                signals[1] = new CanFullSignal
                {
                    Name = "Roll_Ang_IMU",
                    Units = "",
                    Identifier = 0x323,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 16
                };
                // Matches the pitch of Default0x323 in position and scale, at StartBit 40.
                signals[2] = new CanFullSignal
                {
                    Name = "Pitch_Ang_IMU",
                    Units = "",
                    Identifier = 0x323,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 16
                };
                // The same 12-bit, Scale 1, 0-to-1 definition as the status on the 0x308 channels,
                // here on identifier 0x323.
                signals[3] = new CanFullSignal
                {
                    Name = "Status_KF",
                    Units = "status",
                    Identifier = 0x323,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 1,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 12
                };
                // Reuses the three angle keys of Default0x323, so either layout shows under the
                // same names. The fourth key is the KalmanFilterStatus key also used on 0x308.
                return new VBoxCanChannel(0x323,
                    new VBoxCanInformation(CanChannelDisplayNames.HeadingKalmanFilter, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.RollKalmanFilter, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.PitchKalmanFilter, signals[2]),
                    new VBoxCanInformation(CanChannelDisplayNames.KalmanFilterStatus, signals[3]));
            }
        }

        /// <summary>
        /// Default Channel 0x324 (804) - 8 bytes per frame.
        /// Bytes [0]:[1/2/3/4] = Dant Mode (uint 1)
        /// Bytes [1] = MP Type Number (byte)
        /// Bytes [4:7] = FW version (4 bytes)
        /// </summary>
        internal static VBoxCanChannel Default0x324
        {
            // Three fields of very different widths: 1, 8 and 32 bits. Bytes 2 and 3 carry no
            // signal.
            get
            {
                // Three entries, indexes 0 to 2.
                CanFullSignal[] signals = new CanFullSignal[3];

                // A one-bit flag at StartBit 0, the lowest bit of byte 0. Scale 1 gives 0 or 1.
                signals[0] = new CanFullSignal
                {
                    Name = "Dant_Mode",
                    Units = "On/Off",
                    Identifier = 0x324,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 0,
                    Length = 1
                };
                // The whole of byte 1 at StartBit 8, reported as a raw number.
                signals[1] = new CanFullSignal
                {
                    Name = "MP_Type_Number",
                    Units = "",
                    Identifier = 0x324,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 8,
                    Length = 8
                };
                // Bytes [4:7] read as one unsigned 32-bit number at StartBit 56. The version is
                // reported as that single integer, not split into parts.
                signals[2] = new CanFullSignal
                {
                    Name = "FW_Version",
                    Units = "",
                    Identifier = 0x324,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };
                // The keys pair with the flag, type number and version in array order.
                return new VBoxCanChannel(0x324,
                    new VBoxCanInformation(CanChannelDisplayNames.Dant_Mode, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.MP_Type_Number, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.FirmwareVersion, signals[2]));
            }
        }
        /// <summary>
        /// Default Channel 0x329 (809) - 8 bytes per frame.
        /// Bytes [0:3] = X Position (uint32)
        /// Bytes [4:7] = Y Position (uint32)
        /// </summary>
        internal static VBoxCanChannel Default0x329
        {
            // Two unsigned 32-bit positions fill the frame, one per half.
            get
            {
                // Two entries, indexes 0 and 1.
                CanFullSignal[] signals = new CanFullSignal[2];

                // An unsigned 32-bit integer in bytes [0:3], StartBit 24, with Scale 1 and no
                // units. Unlike the float X position on 0x308, it decodes only to whole numbers.
                signals[0] = new CanFullSignal
                {
                    Name = "X Position",
                    Units = "",
                    Identifier = 0x329,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32
                };
                // Bytes [4:7], StartBit 56, in the same format as X.
                signals[1] = new CanFullSignal
                {
                    Name = "Y Position",
                    Units = "",
                    Identifier = 0x329,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32
                };
                // Uses the same XPosition and YPosition keys as the float positions on 0x308 and
                // 0x309 in the Elririx layouts.
                return new VBoxCanChannel(0x329,
                    new VBoxCanInformation(CanChannelDisplayNames.XPosition, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.YPosition, signals[1]));
            }
        }
        /// <summary>
        /// Default Channel 0x32A (810) - 8 bytes per frame.
        /// Bytes [0:1] = RobotHead_Elririx (uint16)
        /// Bytes [2:3] = Speed_kmh_Elririx (uint16)
        /// Bytes [4] = Position_Quality_Elririx (uint8)
        /// Bytes [5] = Solution_Type_Elririx (uint8)
        /// </summary>
        internal static VBoxCanChannel Default0x32A
        {
            // Two 16-bit fields followed by two single bytes, ending at bytes 1, 3, 4 and 5. Bytes
            // 6 and 7 carry no signal.
            get
            {
                // Four entries, indexes 0 to 3.
                CanFullSignal[] signals = new CanFullSignal[4];

                // Unsigned hundredths of a degree in bytes [0:1], StartBit 8. Raw 18000 decodes to
                // 180 degrees.
                signals[0] = new CanFullSignal
                {
                    Name = "RobotHead_Elririx",
                    Units = "Degrees",
                    Identifier = 0x32A,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 8,
                    Length = 16
                };
                // 18.52/1000 is a constant expression, folded at compile time to 0.01852 km/h per
                // count. Raw 5000 decodes to 92.6 km/h. Bytes [2:3], StartBit 24.
                signals[1] = new CanFullSignal
                {
                    Name = "Speed_kmh_Elririx",
                    Units = "km/h",
                    Identifier = 0x32A,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 18.52/1000,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 16
                };
                // Byte 4, StartBit 32, with the raw value unscaled.
                signals[2] = new CanFullSignal
                {
                    Name = "Position_Quality_Elririx",
                    Units = "",
                    Identifier = 0x32A,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 32,
                    Length = 8
                };
                // Byte 5, StartBit 40, with the raw value unscaled.
                signals[3] = new CanFullSignal
                {
                    Name = "Solution_Type_Elririx",
                    Units = "",
                    Identifier = 0x32A,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.LittleEndian,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 8
                };
                // The heading uses its own RobotNavHeadingElririx key, while position quality and
                // solution type share keys with the firmware 2.5 layouts on 0x308.
                return new VBoxCanChannel(0x32A,
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavHeadingElririx, signals[0]),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeed, signals[1]),
                    new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, signals[2]),
                    new VBoxCanInformation(CanChannelDisplayNames.SolutionType, signals[3]));
            }
        }
    }
}
