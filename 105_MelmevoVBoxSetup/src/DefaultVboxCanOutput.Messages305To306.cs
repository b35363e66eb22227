/*
 * Builds the default CAN definitions for two VBox frames, identifiers 773 (0x305) and 774 (0x306),
 * as static properties of a partial class. Each getter first fills an array of CanFullSignal
 * objects that say where a value sits in the eight-byte standard frame and how to scale it. It
 * then wraps them in a VBoxCanChannel whose VBoxCanInformation entries pair a display name with
 * the array element at the matching index. The two properties share no state, and several signals
 * reuse one raw field, differing only in Scale so the same quantity comes out in different units.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Class containing Default CAN messages and Channels for VBox Speed Sensor with Kalman filter.
    /// </summary>
    internal static partial class DefaultVboxCanOutput
    {
        /// <summary>
        /// Gets the default 0x305 CAN channel.
        /// </summary>
        internal static VBoxCanChannel Default0x305
        {
            // Each read builds new signal, information and channel objects rather than returning a
            // cached instance.
            get
            {
                // All six signals carry Identifier 773 (the decimal form of 0x305), DataLengthCode
                // 8, a standard non-extended identifier, unsigned Intel (little-endian) data and
                // Group VBOX_5. The last four share StartBit 56 and Length 16, so they read one
                // raw speed count. The knots signal scales it at 0.01 knot per count, and the
                // others apply standard factors to that base: 0.01 × 1.852 = 0.01852 km/h, 0.01 ×
                // 1.15078 = 0.0115078 mph, 0.01 × 0.514444 = 0.00514444 m/s. A raw 5000 thus reads
                // 50 knots or 92.6 km/h.
                CanFullSignal[] fullSignalArray = new CanFullSignal[6]
                {
                    // Distance_SinceReset
                    new CanFullSignal()
                    {
                        // Offset is 0 throughout, so each physical value is simply the raw count
                        // times Scale. Distance uses a 32-bit field with Scale 7.8125e-05, so a
                        // raw 12800 decodes to 12800 × 0.000078125 = 1 metre. Trigger time uses
                        // 0.01 s per count, so a raw 1500 reads 15 seconds.
                        Name = "Distance_SinceReset",
                        Units = "Metres",
                        Identifier = 773,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 7.8125e-05,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32,
                        Group = "VBOX_5"
                    },

                    // Trigger_time
                    new CanFullSignal()
                    {
                        Name = "Trigger_time",
                        Units = "Secs",
                        Identifier = 773,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16,
                        Group = "VBOX_5"
                    },

                    // Trigger_Speed_knots
                    new CanFullSignal()
                    {
                        Name = "Trigger_Speed_knots",
                        Units = "Knots",
                        Identifier = 773,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16,
                        Group = "VBOX_5"
                    },

                    // Trigger_Speed_kmh
                    new CanFullSignal()
                    {
                        Name = "Trigger_Speed_kmh",
                        Units = "km/h",
                        Identifier = 773,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01852,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16,
                        Group = "VBOX_5"
                    },

                    // Trigger_Speed_mph
                    new CanFullSignal()
                    {
                        Name = "Trigger_Speed_mph",
                        Units = "mph",
                        Identifier = 773,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.0115078,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16,
                        Group = "VBOX_5"
                    },

                    // Trigger_Speed_ms
                    new CanFullSignal()
                    {
                        Name = "Trigger_Speed_ms",
                        Units = "m/s",
                        Identifier = 773,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.00514444,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16,
                        Group = "VBOX_5"
                    }
                };

                // The VBoxCanInformation entries refer to fullSignalArray by position. The array
                // order above must stay distance, time, then knots, km/h, mph and m/s; reordering
                // one list without the other attaches a display name to the wrong signal. The
                // channel identifier 773 matches the signals' Identifier. The third argument is an
                // empty string for every entry, and the last is true only for the four speed
                // entries.
                VBoxCanChannel defaultCanChannel = new VBoxCanChannel(773, new VBoxCanInformation[]
                {
                            new VBoxCanInformation(CanChannelDisplayNames.Distance, fullSignalArray[0] , string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.TriggerTime, fullSignalArray[1], string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedKnots, fullSignalArray[2] , string.Empty, true),
                            new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedKmh, fullSignalArray[3], string.Empty, true),
                            new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedMph, fullSignalArray[4], string.Empty, true),
                            new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedMs, fullSignalArray[5], string.Empty, true)
                });

                // Callers receive the channel with its six entries in the order listed above.
                return defaultCanChannel;
            }
        }

        /// <summary>
        /// Gets the default 0x306 CAN channel.
        /// </summary>
        internal static VBoxCanChannel Default0x306
        {
            // As with Default0x305, each read builds fresh objects; this frame uses identifier
            // 774, the decimal form of 0x306.
            get
            {
                // Seven signals share standard identifier 774, eight data bytes, Intel order and
                // Group VBOX_6. All are signed, so negative raw values decode as negative speeds
                // or angles. The first four share StartBit 8 and Length 16 and differ only in
                // Scale. Heading, slip and pitch each take their own 16-bit field, at StartBit 24,
                // 40 and 56.
                CanFullSignal[] fullSignalArray = new CanFullSignal[7]
                {
                    // Speed_Quality_kmh
                    new CanFullSignal()
                    {
                        // The speed-quality field counts 0.01 km/h per step, and the other units
                        // apply standard factors to that base: 0.01 × 0.6213712 = 0.006213712 mph,
                        // 0.01 × 0.539957 = 0.00539957 knots, 0.01 ÷ 3.6 ≈ 0.00277778 m/s. A raw
                        // 1000 reads 10 km/h, about 6.21 mph. The three angles use 0.01 degree per
                        // count, so a raw −1500 slip reads −15 degrees.
                        Name = "Speed_Quality_kmh",
                        Units = "km/h",
                        Identifier = 774,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16,
                        Group = "VBOX_6"
                    },
                        
                    // Speed_Quality_mph
                    new CanFullSignal()
                    {
                        Name = "Speed_Quality_mph",
                        Units = "mph",
                        Identifier = 774,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.006213712,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16,
                        Group = "VBOX_6"
                    },

                    // Speed_Quality_knots
                    new CanFullSignal()
                    {
                        Name = "Speed_Quality_knots",
                        Units = "knots",
                        Identifier = 774,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.00539957,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16,
                        Group = "VBOX_6"
                    },

                    // Speed_Quality_mps
                    new CanFullSignal()
                    {
                        Name = "Speed_Quality_mps",
                        Units = "m/s",
                        Identifier = 774,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.00277778,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16,
                        Group = "VBOX_6"
                    },

                    // True_Heading
                    new CanFullSignal()
                    {
                        Name = "True_Heading",
                        Units = "degrees",
                        Identifier = 774,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16,
                        Group = "VBOX_6"
                    },

                    // Slip_Angle
                    new CanFullSignal()
                    {
                        Name = "Slip_Angle",
                        Units = "degrees",
                        Identifier = 774,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16,
                        Group = "VBOX_6"
                    },

                    // Pitch_Angle
                    new CanFullSignal()
                    {
                        Name = "Pitch_Angle",
                        Units = "degrees",
                        Identifier = 774,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16,
                        Group = "VBOX_6"
                    }
                };

                // Entries index fullSignalArray by position, so the seven-element order must
                // match: four speed-quality units, then heading, slip and pitch. The last argument
                // is true for the four speed-quality entries and false for the three angles. The
                // channel identifier 774 matches the signals' Identifier, so the two must be
                // changed together.
                VBoxCanChannel defaultCanChannel = new VBoxCanChannel(774, new VBoxCanInformation[]
                {
                            new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityKmh, fullSignalArray[0] , string.Empty, true),
                            new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityMph, fullSignalArray[1], string.Empty, true),
                            new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityKnots, fullSignalArray[2] , string.Empty, true),
                            new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityMs, fullSignalArray[3], string.Empty, true),
                            new VBoxCanInformation(CanChannelDisplayNames.TrueHeadingDeg, fullSignalArray[4] , string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.SlipAngleDeg, fullSignalArray[5] , string.Empty, false),
                            new VBoxCanInformation(CanChannelDisplayNames.PitchAngleDeg, fullSignalArray[6] , string.Empty, false)
                });

                // Returns the newly built channel holding seven entries in the order above.
                return defaultCanChannel;
            }
        }
    }
}
