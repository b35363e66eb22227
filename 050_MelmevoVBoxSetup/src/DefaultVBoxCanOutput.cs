/*
 * Builds fixed decoding definitions for CAN output frames, one static property per frame layout.
 * Each read of a property creates new CanFullSignal objects and wraps them in a new VBoxCanChannel
 * keyed by the frame identifier. Each signal records an 8-byte data length, a standard
 * (non-extended) frame, an integer or single-precision format, a byte order, a scale and a bit
 * position. Each signal is paired with a display name through VBoxCanInformation, matched by its
 * index in the signal array. The properties share no state and need no call order; identifiers
 * 776, 777 and 803 each have more than one definition, and the caller chooses which one to read.
 * Several signals decode the same raw bits in different units by repeating the bit position with
 * another scale.
 */
using Melmevo.DataSource;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A class used to define the default CAN output channels on the VBox 3i.
    /// </summary>
    static class DefaultVboxCanOutput
    {
        #region Identifier 0x301 – 769
        /// <summary>
        /// Frame 769 carries three signals of 8, 24 and 32 bits. Together they take all 64 bits of
        /// the 8-byte payload, so any extra signal added here has to overlap bits that an existing
        /// signal already reads.
        /// </summary>
        internal static VBoxCanChannel Default0x301
        {
            // The getter keeps no cache. Every read builds new signal objects, new information
            // entries and a new channel, so nothing returned here is shared between two reads or
            // two callers.
            get
            {
                // Order matters in this array because the return statement picks entries by index.
                // Inserting, removing or reordering a signal shifts every later index and pairs
                // display names with the wrong definitions unless the list below is changed to
                // match. Latitude here is signed 32-bit at 0.00001 minutes, so raw -3,000,000
                // decodes to -30 minutes, and the raw range covers about ±21,474.84 minutes.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Name and units come from the resource class for the first two
                                // signals, while latitude's unit is the literal "Minutes". The
                                // time field is unsigned 24-bit at 0.01 seconds: raw 4,500,000
                                // decodes to 45,000 seconds, and the largest raw value,
                                // 16,777,215, gives 167,772.15 seconds.
                                Name = BaseModulesResources.Satellites,
                                Units = "",
                                Identifier = 769,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name =  BaseModulesResources.TimeSinceMidnight,
                                Units = BaseModulesResources.Seconds,
                                Identifier = 769,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 24
                            },
                            new CanFullSignal
                            {
                                Name =  BaseModulesResources.Latitude,
                                Units = "Minutes",
                                Identifier = 769,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00001,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 32
                            }
                        };

                // The first constructor argument, 769, must equal the Identifier set on every
                // signal above; the two are written separately and nothing here checks that they
                // agree. The third argument is string.Empty for every entry in this file.
                return new VBoxCanChannel(769, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.Satellites, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.UtcTime, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.Latitude, signals[2], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x302 – 770
        /// <summary>
        /// Frame 770 holds longitude, one speed field offered in four units, and heading. The four
        /// speed signals all read the 16 bits at StartBit 40 with Length 16, so they always show
        /// the same measurement converted by a different scale.
        /// </summary>
        internal static VBoxCanChannel Default0x302
        {
            // Rebuilds the six signals and the channel on every access, in the same way as the
            // other getters, so a caller that changes the returned objects affects only its own
            // copy.
            get
            {
                // Longitude's scale is negative, so the decoded value has the opposite sign of the
                // raw integer: raw 6,000,000 gives -60 minutes. Heading is unsigned 16-bit at 0.01
                // degrees, so raw 18,000 decodes to 180 degrees and the raw range tops out at
                // 655.35.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // The speed scales are all multiples of a 0.01-knot raw step: 0.01
                                // × 1.852 = 0.01852 km/h, 0.01 × 1.15078 = 0.0115078 mph and 0.01
                                // × 0.514444 = 0.00514444 m/s. Raw 5,000 therefore reads 50 knots,
                                // 92.6 km/h, 57.539 mph or 25.7222 m/s, depending on which of the
                                // four signals decodes it.
                                Name =  BaseModulesResources.Longitude,
                                Units = "Minutes",
                                Identifier = 770,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = -0.00001,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 32
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_knots",
                                Units = "Knots",
                                Identifier = 770,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_kmh",
                                Units = "km/h",
                                Identifier = 770,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01852,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_mph",
                                Units = "mph",
                                Identifier = 770,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.0115078,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_ms",
                                Units = "m/s",
                                Identifier = 770,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00514444,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Heading",
                                Units = "Degrees",
                                Identifier = 770,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // Only the four speed entries use the four-argument constructor with true;
                // longitude and heading use the three-argument form. Indices 1 to 4 must stay
                // aligned with the knots, km/h, mph and m/s definitions, in that order.
                return new VBoxCanChannel(770, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.Longitude, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.SpeedKnots, signals[1], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.SpeedKmh, signals[2], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.SpeedMph, signals[3], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.SpeedMs, signals[4], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.Heading, signals[5], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x303 – 771
        /// <summary>
        /// Frame 771 combines signed altitude and vertical velocity with twelve single-bit flags.
        /// Every entry in its returned list passes the true argument, which no earlier frame in
        /// this file does.
        /// </summary>
        internal static VBoxCanChannel Default0x303
        {
            // Builds seventeen signal objects per read, the largest set in the file. A caller that
            // reads this property repeatedly pays for the whole set each time.
            get
            {
                // Altitude is signed 24-bit at 0.01 metres, so raw values run from -8,388,608 to
                // 8,388,607, that is -83,886.08 to 83,886.07 metres; raw 12,345 decodes to 123.45
                // metres. Vertical velocity is signed 16-bit in steps of 0.01 m/s, and the other
                // units scale that step: knots 0.01 × 1.943844, km/h 0.01 × 3.6 = 0.036, mph 0.01
                // × 2.236936. Raw -250 is therefore -2.5 m/s or -9 km/h.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // The twelve flag signals sit at StartBit 48 to 51 and 56 to 63,
                                // each with Length 1 and Scale 1, so each decodes to 0 or 1. No
                                // two flags share a StartBit, so each one reads its own bit.
                                Name = "Altitude",
                                Units = "Metres",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 16,
                                Length = 24
                            },
                            new CanFullSignal
                            {
                                Name = "Vertical_Velocity_ms",
                                Units = "m/s",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Vertical_Velocity_knots",
                                Units = "Knots",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01943844,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Vertical_Velocity_kmh",
                                Units = "km/h",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.036,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Vertical_Velocity_mph",
                                Units = "mph",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.02236936,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "VBOX_Lite",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 48,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "Open_Closed_CANbus",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 49,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "VBOX3",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 50,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "Logging_Status",
                                Units = "On/Off",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 51,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "South",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "East",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 57,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "DGNSS",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 58,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "BrakeTrigger_Active",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 59,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "BrakeTest_Active",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 60,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "Dual_Lock",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 61,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "DANT_Enabled",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 62,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "Alive",
                                Units = "",
                                Identifier = 771,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 63,
                                Length = 1
                            }
                        };

                // Entries 5 to 16 take literal strings as display names instead of
                // CanChannelDisplayNames members, so renaming them means editing these literals.
                // The order must mirror the signal array: index 5 is the flag at StartBit 48 and
                // index 16 the flag at StartBit 63.
                return new VBoxCanChannel(771, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.Altitude, signals[0], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_ms, signals[1], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_knots, signals[2], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_kmh, signals[3], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_mph, signals[4], string.Empty, true),
                        new VBoxCanInformation("VBox Lite", signals[5], string.Empty, true),
                        new VBoxCanInformation("Open/Closed CAN bus", signals[6], string.Empty, true),
                        new VBoxCanInformation("VBOX3", signals[7], string.Empty, true),
                        new VBoxCanInformation("Logging_Status", signals[8], string.Empty, true),
                        new VBoxCanInformation("South", signals[9], string.Empty, true),
                        new VBoxCanInformation("East", signals[10], string.Empty, true),
                        new VBoxCanInformation("DGNSS", signals[11], string.Empty, true),
                        new VBoxCanInformation("BrakeTrigger_Active", signals[12], string.Empty, true),
                        new VBoxCanInformation("BrakeTest_Active", signals[13], string.Empty, true),
                        new VBoxCanInformation("Dual_Lock", signals[14], string.Empty, true),
                        new VBoxCanInformation("DANT_Enabled", signals[15], string.Empty, true),
                        new VBoxCanInformation("Alive", signals[16], string.Empty, true)
                    });
            }
        }
        #endregion

        #region Identifier 0x304 – 772
        /// <summary>
        /// Frame 772 carries a 32-bit trigger distance and two 16-bit accelerations. Their lengths,
        /// 32 + 16 + 16, fill all 64 payload bits.
        /// </summary>
        internal static VBoxCanChannel Default0x304
        {
            // Builds three signals and one channel per call; nothing is retained between calls.
            get
            {
                // Trigger distance is unsigned 32-bit with Scale 7.8125e-05, so 12,800 raw counts
                // make one metre and raw 1,280,000 gives 100 metres; the full raw range reaches
                // about 335,544.32 metres. Both accelerations are signed 16-bit at 0.01 m/s²,
                // spanning -327.68 to 327.67, so raw -981 decodes to -9.81.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // This distance uses the same unsigned 32-bit layout, StartBit 24
                                // and scale as Distance in frame 773. The same raw count therefore
                                // yields the same number of metres in both frames.
                                Name = "Trig_Dist",
                                Units = "Metres",
                                Identifier = 772,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 7.8125e-05,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 32
                            },
                            new CanFullSignal
                            {
                                Name = "Longitudinal_acceleration",
                                Units= "m/s^2",
                                Identifier = 772,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Lateral_acceleration",
                                Units = "m/s^2",
                                Identifier = 772,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // All three entries use the three-argument constructor. Index 0 is the distance, 1
                // the longitudinal and 2 the lateral acceleration, matching the array order above.
                return new VBoxCanChannel(772, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.TriggerDistance, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.LongitudinalAccelMpS2, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.LateralAccelMpS2, signals[2], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x305 – 773
        /// <summary>
        /// Frame 773 reuses 772's distance layout and 770's speed scaling. It holds a 32-bit
        /// distance, a 16-bit trigger time and one trigger-speed field shown in four units.
        /// </summary>
        internal static VBoxCanChannel Default0x305
        {
            // Creates six fresh signals per read, four of which differ only in name, units and
            // scale.
            get
            {
                // Trigger_Time is unsigned 16-bit at 0.01 seconds, so it cannot exceed 655.35
                // seconds; raw 1,234 is 12.34 seconds. The four trigger-speed signals all read
                // StartBit 56 with Length 16 in raw steps of 0.01 knot, the same as frame 770, so
                // raw 3,000 reads 30 knots or 55.56 km/h.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Distance counts 12,800 raw units per metre, so raw 25,600
                                // decodes to 2 metres and the largest unsigned 32-bit value to
                                // about 335,544.32 metres.
                                Name = "Distance",
                                Units = "Metres",
                                Identifier = 773,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 7.8125e-05,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 32
                            },
                            new CanFullSignal
                            {
                                Name = "Trigger_Time",
                                Units = "Secs",
                                Identifier = 773,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Trigger_Speed_knots",
                                Units = "Knots",
                                Identifier = 773,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat =  DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Trigger_Speed_kmh",
                                Units = "km/h",
                                Identifier = 773,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat =  DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01852,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Trigger_Speed_mph",
                                Units = "mph",
                                Identifier = 773,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat =  DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.0115078,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Trigger_Speed_ms",
                                Units = "m/s",
                                Identifier = 773,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat =  DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00514444,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // Only the four trigger-speed entries pass true: index 2 is knots, 3 km/h, 4 mph
                // and 5 m/s. Distance and trigger time at 0 and 1 use the three-argument form.
                return new VBoxCanChannel(773, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.Distance, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.TriggerTime, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedKnots, signals[2], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedKmh,signals[3], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedMph,signals[4], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedMs,signals[5], string.Empty, true)
                    });
            }
        }
        #endregion

        #region Identifier 0x306 – 774
        /// <summary>
        /// Frame 774 pairs a signed speed-quality field in four units with true heading, slip angle
        /// and pitch angle.
        /// </summary>
        internal static VBoxCanChannel Default0x306
        {
            // Rebuilds seven signal objects on each read; the four speed-quality ones share a
            // single raw field.
            get
            {
                // The speed-quality raw step is 0.01 km/h, unlike the knot-based speeds of frames
                // 770 and 773. The other units scale that step: mph 0.01 × 0.6213712, knots 0.01 ÷
                // 1.852 ≈ 0.00539957 and m/s 0.01 ÷ 3.6 ≈ 0.00277778. Raw 1,000 thus reads 10
                // km/h, 6.213712 mph, 5.39957 knots or 2.77778 m/s. Being signed 16-bit, the field
                // covers -327.68 to 327.67 km/h.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // All four Speed_Quality signals share StartBit 8 and Length 16,
                                // which keeps them consistent with each other. Moving the bit
                                // position of one without the others would make the unit variants
                                // report different measurements.
                                Name = "Speed_Quality_kmh",
                                Units = "km/h",
                                Identifier = 774,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_Quality_mph",
                                Units = "mph",
                                Identifier = 774,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.006213712,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_Quality_knots",
                                Units = "Knots",
                                Identifier = 774,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00539957,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_Quality_mps",
                                Units = "m/s",
                                Identifier = 774,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00277778,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "True_Heading",
                                Units = "degrees",
                                Identifier = 774,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Slip_Angle",
                                Units = "degrees",
                                Identifier = 774,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Pitch_Angle",
                                Units = "degrees",
                                Identifier = 774,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };


                // Indices 0 to 3 are the speed-quality unit variants and carry true. Heading, slip
                // and pitch at indices 4 to 6 use the shorter constructor. True heading is
                // unsigned, while slip and pitch are signed, so raw -150 gives -1.5 degrees only
                // for the latter two.
                return new VBoxCanChannel(774, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityKmh, signals[0], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityMph, signals[1], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityKnots, signals[2], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityMs, signals[3], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.TrueHeading, signals[4], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.SlipAngle, signals[5], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.PitchAngle, signals[6], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x307 – 775
        /// <summary>
        /// Frame 775 carries lateral velocity, yaw rate, roll angle and longitudinal velocity. Each
        /// velocity is offered in four units, all decoded from that velocity's own single 16-bit
        /// field.
        /// </summary>
        internal static VBoxCanChannel Default0x307
        {
            // Creates ten signal objects per access, eight of them unit variants of two raw
            // fields.
            get
            {
                // Both velocity fields use a raw step of 0.01 km/h. Knots use 0.00539957, mph
                // 0.00621371 and m/s 0.00277778, the same factors as frame 774, though the mph
                // factor here is written with one digit fewer. Raw -500 is -5 km/h, about -3.107
                // mph or -1.389 m/s.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // The four lateral-velocity signals read StartBit 8 and the four
                                // longitudinal ones StartBit 56. Yaw rate (deg/s) and roll angle
                                // (degrees) sit at StartBit 24 and 40, both signed at 0.01, so raw
                                // 1,500 is 15 deg/s.
                                Name = "Lateral_Velocity_knots",
                                Units = "knots",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00539957,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Lateral_Velocity_kmh",
                                Units = "km/h",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Lateral_Velocity_mph",
                                Units = "mph",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00621371,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Lateral_Velocity_ms",
                                Units = "m/s",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00277778,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Yaw_Rate",
                                Units = "deg/s",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Roll_Angle",
                                Units = "degrees",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Longitudinal_Velocity_knots",
                                Units = "knots",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00539957,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Longitudinal_Velocity_kmh",
                                Units = "km/h",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Longitudinal_Velocity_mph",
                                Units = "mph",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00621371,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Longitudinal_Velocity_ms",
                                Units = "m/s",
                                Identifier = 775,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00277778,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // The unit variants at indices 0 to 3 and 6 to 9 pass true, while yaw rate and
                // roll angle at 4 and 5 do not. Keeping this split correct depends on the array
                // order above staying as it is.
                return new VBoxCanChannel(775, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityKnots, signals[0], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityKmh, signals[1], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityMph, signals[2], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityMs, signals[3], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.YawRate, signals[4], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.RollAngle, signals[5], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityKnots, signals[6], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityKmh,signals[7], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityMph,signals[8], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityMs, signals[9], string.Empty, true)
                    });
            }
        }
        #endregion

        #region Identifier 0x308 – 776
        /// <summary>
        /// Used for SingleGps signalconditioning.
        /// </summary>
        internal static VBoxCanChannel Default0x308
        {
            // Frame 776 has four alternative definitions in this file, all built on identifier
            // 776. Each getter constructs its own copy, and the caller decides which of them to
            // read.
            get
            {
                // Kalman_filter_status is a 12-bit unsigned field (0 to 4,095), and Latitude_48bit
                // a signed 48-bit field at 0.0000001 minutes; together they use 60 of the 64
                // payload bits. Raw 30,000,000,000 decodes to 3,000 minutes.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Frame 769's latitude uses 32 bits at 0.00001 minutes, while this
                                // one has 48 bits at a hundredth of that step, so it resolves
                                // 0.0000001 minutes and still covers about ±14,073,748 minutes.
                                Name = "Kalman_filter_status",
                                Units = "status",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 12
                            },
                            new CanFullSignal
                            {
                                Name = "Latitude_48bit",
                                Units = "minutes",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.0000001,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 48
                            }
                        };

                // Returns two entries, both with the three-argument constructor: index 0 is the
                // status and index 1 the 48-bit latitude.
                return new VBoxCanChannel(776, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.KalmanFilterStatus, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.Latitude_48Bit, signals[1], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x308 – 776 ElririxMode
        /// <summary>
        /// Used for SingleGps signalconditioning with ElririxMode.
        /// </summary>
        internal static VBoxCanChannel Default0x308_ElririxMode
        {
            // Keeps identifier 776 and the same status field as Default0x308, but replaces the
            // 48-bit latitude with a 32-bit single-precision X position.
            get
            {
                // X_Position uses DataFormat.SinglePrecision with Scale 1 and Offset 0, so the
                // decoded number is passed through without rescaling. Its 32 bits plus the 12-bit
                // status add up to 44 payload bits.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // This status definition matches Default0x308's exactly: unsigned,
                                // StartBit 56, 12 bits, Scale 1. Status decoding is therefore the
                                // same whichever of the two definitions is chosen.
                                Name = "Kalman_filter_status",
                                Units = "status",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 12
                            },
                            new CanFullSignal
                            {
                                Name = "X_Position",
                                Units = "metres",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SinglePrecision,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 32
                            }
                        };

                // The XPosition display name given to index 1 is also used by frame 809's
                // definition and by Default0x308_fw2_5_ElririxMode, so channels from different
                // frames can appear under the same name.
                return new VBoxCanChannel(776, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.KalmanFilterStatus, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.XPosition, signals[1], string.Empty)
                    });
            }
        }

        /// <summary>
        /// Used for SingleGps signalconditioning from Firmware 2.5
        /// </summary>
        internal static VBoxCanChannel Default0x308_fw2_5
        {
            // Replaces the 12-bit status with two 8-bit fields, solution type at StartBit 56 and
            // position quality at StartBit 48, and keeps the 48-bit latitude. The lengths 8 + 8 +
            // 48 fill all 64 bits.
            get
            {
                // Both new fields are unsigned single bytes with Scale 1, so they decode to whole
                // numbers from 0 to 255, taken as they are. The latitude entry is identical to the
                // one in Default0x308.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Solution_Type and Position_Quality also appear, suffixed
                                // _Elririx, in frame 810 at StartBit 40 and 32, with the same
                                // 8-bit unsigned layout.
                                Name = "Solution_Type",
                                Units = "",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "Position_Quality",
                                Units = "",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 48,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "Latitude_48bit",
                                Units = "minutes",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.0000001,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 48
                            }
                        };

                // Index 0 is solution type, 1 position quality and 2 latitude. All three use the
                // three-argument constructor.
                return new VBoxCanChannel(776, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.SolutionType, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.Latitude_48Bit, signals[2], string.Empty)
                    });
            }
        }

        /// <summary>
        /// Used for SingleGps signalconditioning from Firmware 2.5  with ElririxMode
        /// </summary>
        internal static VBoxCanChannel Default0x308_fw2_5_ElririxMode
        {
            // Combines the two 8-bit fields of Default0x308_fw2_5 with the single-precision X
            // position of Default0x308_ElririxMode. Its lengths 8 + 8 + 32 cover 48 of the 64
            // bits.
            get
            {
                // Each of the three signals is built exactly as in its counterpart elsewhere in
                // this region, so a change to one of those definitions may need to be repeated
                // here.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Solution_Type at StartBit 56 and Position_Quality at StartBit 48
                                // are each 8 bits, so raw 4 decodes to 4 with no scaling.
                                Name = "Solution_Type",
                                Units = "",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "Position_Quality",
                                Units = "",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 48,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "X_Position",
                                Units = "metres",
                                Identifier = 776,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SinglePrecision,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 32
                            }
                        };

                // Index 0 is solution type, 1 position quality and 2 X position. The display names
                // are the same members used by the other 776 variants.
                return new VBoxCanChannel(776, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.SolutionType, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.XPosition, signals[2], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x309 – 777
        /// <summary>
        /// Used for DualGps signalconditioning.
        /// </summary>
        internal static VBoxCanChannel Default0x309
        {
            // Frame 777 carries the 48-bit longitude and a signed robot-nav speed field at
            // StartBit 56 in four units. The 48 + 16 bits use the whole payload.
            get
            {
                // Longitude_48bit has a positive scale, unlike frame 770's longitude, so its
                // decoded sign follows the raw integer: raw 15,000,000,000 decodes to 1,500
                // minutes. The speed step is 0.01 knot, as in frame 770, but signed here, so raw
                // -200 decodes to -2 knots or -3.704 km/h.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Pairs with Latitude_48bit of frame 776, using the same 48-bit
                                // signed length, StartBit 40 and 0.0000001-minute scale.
                                Name = "Longitude_48bit",
                                Units = "minutes",
                                Identifier = 777,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.0000001,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 48
                            },
                            new CanFullSignal
                            {
                                Name = "Robot_Nav_Speed_knots",
                                Units = "Knots",
                                Identifier = 777,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Robot_Nav_Speed_kmh",
                                Units = "km/h",
                                Identifier = 777,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01852,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Robot_Nav_Speed_mph",
                                Units = "mph",
                                Identifier = 777,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.0115078,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Robot_Nav_Speed_ms",
                                Units = "m/s",
                                Identifier = 777,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.005144444,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // Only the four speed entries pass true: index 1 knots, 2 km/h, 3 mph, 4 m/s. The
                // longitude at index 0 uses the short form.
                return new VBoxCanChannel(777, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.Longitude_48Bit, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKnots, signals[1], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKmh, signals[2], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMph, signals[3], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMs, signals[4], string.Empty, true)
                    });
            }
        }

        /// <summary>
        /// Used for DualGps signalconditioning with ElririxMode.
        /// </summary>
        internal static VBoxCanChannel Default0x309_ElririxMode
        {
            // Replaces the longitude with a 32-bit single-precision Y position and keeps one speed
            // signal at StartBit 56, unsigned, with the factor 0.005144444.
            get
            {
                // Y_Position takes 32 bits at StartBit 32 with Scale 1, so the decoded float is
                // used as it is. For the speed, raw 1,000 times 0.005144444 gives 5.144444.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Y_Position has the same single-precision, 32-bit, Scale 1 shape
                                // as X_Position in the 776 Elririx variants, but sits in frame
                                // 777.
                                Name = "Y_Position",
                                Units = "metres",
                                Identifier = 777,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SinglePrecision,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 32
                            },
                            new CanFullSignal
                            {
                                Name = "Robot_Nav_Speed",
                                Units = "m/s",
                                Identifier = 777,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.005144444,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // Both entries use the three-argument form. Index 0 takes the YPosition display
                // name, also used by frame 809, and index 1 the RobotNavSpeedKnots name.
                return new VBoxCanChannel(777, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.YPosition, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKnots, signals[1], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x313 – 787
        // Contains Slip Angle of the front and rear wheels.
        internal static VBoxCanChannel Default0x313
        {
            // Frame 787 carries four signed 16-bit slip angles at StartBit 8, 24, 40 and 56. Each
            // has a 0.01-degree step, and together they cover the full 64 bits.
            get
            {
                // Each slip angle decodes raw -345 to -3.45 degrees, and the signed 16-bit range
                // limits the value to -327.68 to 327.67 degrees.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // The four definitions differ only in name and StartBit, advancing
                                // by 16 bits each, so a new layout change usually touches all four
                                // together.
                                Name = "Slip_Angle_Front_Left",
                                Units = "Degrees",
                                Identifier = 787,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Slip_Angle_Front_Right",
                                Units = "Degrees",
                                Identifier = 787,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Slip_Angle_Rear_Left",
                                Units = "Degrees",
                                Identifier = 787,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Slip_Angle_Rear_Right",
                                Units = "Degrees",
                                Identifier = 787,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // The display-name suffixes FL, FR, RL and RR must stay in the same order as the
                // signal array: front-left, front-right, rear-left, rear-right.
                return new VBoxCanChannel(787, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_FL, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_FR, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_RL, signals[2], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_RR, signals[3], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x314 – 788
        // Contains Slip Angle of the COG and GPS Time values.
        internal static VBoxCanChannel Default0x314
        {
            // Frame 788 carries the centre-of-gravity slip angle, a satellite count, a
            // time-since-midnight value and a robot-nav heading.
            get
            {
                // The time field is unsigned 24-bit at 0.01 seconds, so raw 4,320,000 decodes to
                // 43,200 seconds (12 hours) and the largest value is 167,772.15 seconds. The
                // satellite count is an 8-bit unsigned value from 0 to 255.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Slip_Angle_COG is signed 16-bit at 0.01 degrees with StartBit 8,
                                // followed by the 8-bit satellite field at StartBit 16. The
                                // heading at StartBit 56 is unsigned and so never decodes below
                                // zero.
                                Name = "Slip_Angle_COG",
                                Units = "Degrees",
                                Identifier = 788,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Robot_Nav_Satellites",
                                Units = "",
                                Identifier = 788,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 16,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "Robot_Nav_Time_Since_Midnight",
                                Units = "Seconds",
                                Identifier = 788,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 24
                            },
                            new CanFullSignal
                            {
                                Name = "RobotHead_Robot_Nav",
                                Units = "Degrees",
                                Identifier = 788,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // Only the time entry at index 2 passes true. Index 3 uses the literal name
                // "RobotHead_Robot_Nav" rather than a CanChannelDisplayNames member. The trailing
                // comma after the last entry is valid in a C# array initializer.
                return new VBoxCanChannel(788, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_CoG, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSatellites, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.GpsTime, signals[2], string.Empty, true),
                        new VBoxCanInformation("RobotHead_Robot_Nav", signals[3], string.Empty),
                    });
            }
        }
        #endregion

        #region Identifier 0x322 – 802
        // Returns the UTC time of trigger event.
        internal static VBoxCanChannel Default0x322
        {
            // Frame 802 splits a trigger timestamp into two unsigned 32-bit parts, one in
            // milliseconds and one in nanoseconds, both at Scale 1.
            get
            {
                // With Scale 1, each part decodes to its raw integer; the millisecond part tops
                // out at 4,294,967,295 ms, about 49.7 days.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // The two parts sit at StartBit 24 and 56 and have equal lengths,
                                // so together they fill the 64-bit payload.
                                Name = "Trigger_Event_UTC_Part_1",
                                Units = "Milliseconds",
                                Identifier = 802,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 32
                            },
                            new CanFullSignal
                            {
                                Name = "Trigger_Event_UTC_Part_2",
                                Units = "Nanoseconds",
                                Identifier = 802,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 32
                            }
                        };

                // The two parts are exposed as separate channels under the TriggerTime_ms_Part1
                // and TriggerTime_ms_Part2 names; nothing in this property merges them into one
                // value.
                return new VBoxCanChannel(802, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.TriggerTime_ms_Part1, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.TriggerTime_ms_Part2, signals[1], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x323 – 803
        // Contains Heading, Roll and Pitch values of the Kalman Filter.
        internal static VBoxCanChannel Default0x323
        {
            // Frame 803, in this variant, carries Kalman-filter heading, roll and pitch plus a
            // 16-bit status, with empty unit strings throughout.
            get
            {
                // Heading is unsigned, so it decodes to 0 through 655.35, while roll and pitch are
                // signed 16-bit at 0.01: raw -1,200 gives -12.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // These signal names contain spaces, unlike most names in this
                                // file, and the status uses a full 16 bits at StartBit 56 with
                                // Scale 1.
                                Name = "KF Heading",
                                Units = "",
                                Identifier = 803,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "KF Roll",
                                Units = "",
                                Identifier = 803,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "KF Pitch",
                                Units = "",
                                Identifier = 803,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Status KF",
                                Units = "",
                                Identifier = 803,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // Index 3 uses the literal "Status KF" as its display name, matching the signal's
                // own name string.
                return new VBoxCanChannel(803, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.HeadingKalmanFilter, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.RollKalmanFilter, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.PitchKalmanFilter, signals[2], string.Empty),
                        new VBoxCanInformation("Status KF", signals[3], string.Empty),
                    });
            }
        }

        // Contains Heading, Roll and Pitch values of the Fw 2.50 Kalman Filter.
        internal static VBoxCanChannel Default0x323_fw2_5
        {
            // An alternative layout for frame 803. It keeps the same bit positions for heading,
            // roll and pitch, fills in "Degrees" units, and shortens the status to 12 bits with
            // the unit "status".
            get
            {
                // Only the fourth signal's bit layout differs from Default0x323: Length 12 instead
                // of 16, so raw status values range 0 to 4,095.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Heading_IMU is unsigned 16-bit at 0.01 degrees at StartBit 8,
                                // the same bits as "KF Heading" in Default0x323, so the same raw
                                // count decodes identically in both.
                                Name = "Heading_IMU",
                                Units = "Degrees",
                                Identifier = 803,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Roll_Ang_IMU",
                                Units = "Degrees",
                                Identifier = 803,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Pitch_Ang_IMU",
                                Units = "Degrees",
                                Identifier = 803,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Status KF",
                                Units = "status",
                                Identifier = 803,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 12
                            }
                        };

                // Uses the same four display names as Default0x323, so the channel names stay the
                // same whichever of the two layouts is read.
                return new VBoxCanChannel(803, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.HeadingKalmanFilter, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.RollKalmanFilter, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.PitchKalmanFilter, signals[2], string.Empty),
                        new VBoxCanInformation("Status KF", signals[3], string.Empty),
                    });
            }
        }
        #endregion

        #region Identifier 0x324 – 804

        /// <summary>
        /// Frame 804 carries a one-bit mode flag, an 8-bit type number and a three-part firmware
        /// version.
        /// </summary>
        internal static VBoxCanChannel Default0x324
        {
            // Builds five signals per call, each with Scale 1, so every value is the raw integer.
            get
            {
                // Dant_Mode is a single bit at StartBit 0 with Units "On/Off", so it decodes to 0
                // or 1. The version parts are 8, 8 and 16 bits wide, so the major and minor values
                // range from 0 to 255 and the build value from 0 to 65,535.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // This flag sits at StartBit 0 with Length 1, the lowest start
                                // position used in any big-endian frame in the file.
                                Name = "Dant_Mode",
                                Units = "On/Off",
                                Identifier = 804,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 1
                            },
                            new CanFullSignal
                            {
                                Name = "MP_Type_Number",
                                Units = "",
                                Identifier = 804,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "FW_Version_Major",
                                Units = "",
                                Identifier = 804,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "FW_Version_Minor",
                                Units = "",
                                Identifier = 804,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "FW_Version_Build",
                                Units = "",
                                Identifier = 804,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 16
                            }
                        };

                // Index 0 is the mode flag, 1 the type number, and 2 to 4 the major, minor and
                // build version parts, matching the array order. All five use the three-argument
                // form.
                return new VBoxCanChannel(804, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.Dant_Mode, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.MP_Type_Number, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.FirmwareVersionMajor, signals[2], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.FirmwareVersionMinor, signals[3], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.FirmwareVersionBuild, signals[4], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x329 – 809
        /// <summary>
        /// Frame 809 carries two 32-bit single-precision positions, X and Y, which together fill
        /// the 64-bit payload.
        /// </summary>
        internal static VBoxCanChannel Default0x329
        {
            // Both signals use Scale 1 and empty unit strings, so the decoded floats are passed on
            // without any unit label or rescaling.
            get
            {
                // X Position sits at StartBit 24 and Y Position at 56, each 32 bits long.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // The names "X Position" and "Y Position" here contain spaces,
                                // while the 776 and 777 variants spell them X_Position and
                                // Y_Position.
                                Name = "X Position",
                                Units = "",
                                Identifier = 809,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SinglePrecision,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 32
                            },
                            new CanFullSignal
                            {
                                Name = "Y Position",
                                Units = "",
                                Identifier = 809,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SinglePrecision,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 56,
                                Length = 32
                            }
                        };

                // Index 0 takes the XPosition and index 1 the YPosition display name, the same
                // members the Elririx variants of frames 776 and 777 use.
                return new VBoxCanChannel(809, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.XPosition, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.YPosition, signals[1], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x32A – 810
        /// <summary>
        /// Frame 810 carries a heading, one speed field in four units, a position-quality byte and
        /// a solution-type byte.
        /// </summary>
        internal static VBoxCanChannel Default0x32A
        {
            // Creates seven signal objects on each read; four of them share one raw speed field.
            get
            {
                // The speed raw step is 0.01 km/h: knots 0.00539957, mph 0.006213712 and m/s
                // 0.00277778, the factors of frame 774. Raw 2,000 reads 20 km/h, 10.79914 knots,
                // 12.427424 mph or 5.55556 m/s. Being unsigned, these speeds never decode below
                // zero.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Heading is unsigned 16-bit at 0.01 degrees at StartBit 8, and
                                // all four speed variants share StartBit 24 with Length 16.
                                Name = "RobotHead_Elririx",
                                Units = "Degrees",
                                Identifier = 810,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_kmh_Elririx",
                                Units = "km/h",
                                Identifier = 810,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_knots_Elririx",
                                Units = "knots",
                                Identifier = 810,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00539957,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_mph_Elririx",
                                Units = "mph",
                                Identifier = 810,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.006213712,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Speed_ms_Elririx",
                                Units = "m/s",
                                Identifier = 810,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.00277778,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 24,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Position_Quality_Elririx",
                                Units = "",
                                Identifier = 810,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "Solution_Type_Elririx",
                                Units = "",
                                Identifier = 810,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 8
                            }
                        };

                // The km/h signal at index 1 is shown under RobotNavSpeed, while indices 2 to 4
                // use the knots, mph and m/s names shared with frame 777. PositionQuality and
                // SolutionType at indices 5 and 6 are the same names the 776 fw2_5 variants use.
                return new VBoxCanChannel(810, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavHeadingElririx, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeed, signals[1], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKnots, signals[2], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMph, signals[3], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMs, signals[4], string.Empty, true),
                        new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, signals[5], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.SolutionType, signals[6], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x32B – 811
        /// <summary>
        /// Frame 811 carries two day bytes, a differential age, a 20-bit serial number and a 2-bit
        /// type value.
        /// </summary>
        internal static VBoxCanChannel Default0x32B
        {
            // Builds five signals per access; only one of them, DiffAge, has a scale other than 1.
            get
            {
                // DiffAge is unsigned 8-bit at 0.1, so raw 25 decodes to 2.5 and the largest value
                // is 25.5. SerialNumber's 20 bits allow 0 to 1,048,575, and VBoxType's 2 bits
                // allow 0 to 3.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // GPSDayH and GPSDayL are decoded as two separate 8-bit values at
                                // StartBit 0 and 8; this property does not combine them into one
                                // number.
                                Name = "GPSDayH",
                                Units = "",
                                Identifier = 811,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "GPSDayL",
                                Units = "",
                                Identifier = 811,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 8,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "DiffAge",
                                Units = "",
                                Identifier = 811,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 0.1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 16,
                                Length = 8
                            },
                            new CanFullSignal
                            {
                                Name = "SerialNumber",
                                Units = "",
                                Identifier = 811,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 40,
                                Length = 20
                            },
                            new CanFullSignal
                            {
                                Name = "VBoxType",
                                Units = "",
                                Identifier = 811,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.BigEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 48,
                                Length = 2
                            }
                        };

                // Only the type entry at index 4 passes true; the other four use the
                // three-argument form.
                return new VBoxCanChannel(811, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.GPSDayH, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.GPSDayL, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.DiffAge, signals[2], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.SerialNumber, signals[3], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.VBoxType, signals[4], string.Empty, true)
                    });
            }
        }
        #endregion

        #region Identifier 0x66 – 102
        //0x66 102 Stahle-based velocity
        internal static VBoxCanChannel Default0x66
        {
            // Frame 102 is little-endian and holds one signed 32-bit velocity at Scale 1 in km/h,
            // so only whole km/h values can be represented.
            get
            {
                // A single signal starting at bit 0 with Length 32 covers the first half of the
                // 8-byte payload.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Being signed, the velocity ranges from -2,147,483,648 to
                                // 2,147,483,647 km/h with no fractional part.
                                Name = "Velocity",
                                Units = "km/h",
                                Identifier = 102,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 1,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 32
                            }
                        };

                // The one entry maps to the StahleVelocityKmh display name.
                return new VBoxCanChannel(102, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.StahleVelocityKmh, signals[0], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x6B – 107
        //0x6B 107 IMU Rates
        internal static VBoxCanChannel Default0x6B
        {
            // Frame 107 is little-endian with three signed 16-bit rates at StartBit 0, 16 and 32,
            // using the first 48 bits.
            get
            {
                // Each rate has a 0.01 °/s step, so raw 2,500 decodes to 25 °/s and raw -2,500 to
                // -25 °/s.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Roll, pitch and yaw rates differ only in name and StartBit,
                                // which advances by 16 bits per signal.
                                Name = "IMU roll rate",
                                Units = "°/s",
                                Identifier = 107,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "IMU pitch rate",
                                Units = "°/s",
                                Identifier = 107,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 16,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "IMU yaw rate",
                                Units = "°/s",
                                Identifier = 107,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 16
                            }
                        };

                // Index 0 is roll rate, 1 pitch rate and 2 yaw rate, each with the three-argument
                // constructor.
                return new VBoxCanChannel(107, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.ImuRollRate, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.ImuPitchRate, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.ImuYawRate, signals[2], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x75 – 117
        //0x75 117 IMU Accel
        internal static VBoxCanChannel Default0x75
        {
            // Frame 117 is little-endian with three signed 16-bit accelerations in G at StartBit
            // 0, 16 and 32.
            get
            {
                // The scale 0.0004 means 2,500 raw counts make 1 G, and the signed 16-bit range
                // limits values to about ±13.1 G.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Longitudinal, lateral and Z acceleration share format, scale and
                                // length; only name and StartBit change.
                                Name = "Longitudinal accel.",
                                Units = "G",
                                Identifier = 117,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.0004,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Lateral accel.",
                                Units = "G",
                                Identifier = 117,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.0004,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 16,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "IMU Z accel.",
                                Units = "G",
                                Identifier = 117,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.0004,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 16
                            },
                        };

                // The trailing commas in this initializer and the signal array above are valid C#
                // and add no elements.
                return new VBoxCanChannel(117, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.LongitudinalAccelG, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.LateralAccelG, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.ImuZAccel, signals[2], string.Empty),
                    });
            }
        }
        #endregion

        #region Identifier 0x83 – 131
        //0x83 131 Path Curv
        internal static VBoxCanChannel Default0x83
        {
            // Frame 131 is little-endian with two signed 16-bit signals at 0.01 steps, at StartBit
            // 0 and 16.
            get
            {
                // Raw 150 decodes to 1.5 for either signal, and the signed range is -327.68 to
                // 327.67.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // The inverse path radius is declared with Units "m", and the slip
                                // angle that follows uses "°".
                                Name = "Inverse path radius",
                                Units = "m",
                                Identifier = 131,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Slip angle",
                                Units = "°",
                                Identifier = 131,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 16,
                                Length = 16
                            }
                        };

                // The slip angle here maps to the same SlipAngle display name as frame 774's slip
                // angle.
                return new VBoxCanChannel(131, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.InverseRadiusPath, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.SlipAngle, signals[1], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x95 – 149
        // Orient Angle
        internal static VBoxCanChannel Default0x95
        {
            // Frame 149 is little-endian with four 16-bit angles that fill the 64-bit payload:
            // signed roll and pitch, unsigned heading and robot heading.
            get
            {
                // Roll and pitch decode raw -500 to -5°, while the two unsigned headings cover 0
                // to 655.35°, so raw 27,000 reads 270°.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // Roll IMU at StartBit 0 and Pitch IMU at 16 are signed; the
                                // headings at 32 and 48 use DataFormat.UnsignedInteger.
                                Name = "Roll IMU",
                                Units = "°",
                                Identifier = 149,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Pitch IMU",
                                Units = "°",
                                Identifier = 149,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 16,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "RobotHead_stahle",
                                Units = "°",
                                Identifier = 149,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Heading",
                                Units = "°",
                                Identifier = 149,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 48,
                                Length = 16
                            }
                        };

                // The Heading display name at index 3 is also used for frame 770's heading.
                return new VBoxCanChannel(149, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.RollImu, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.PitchImu, signals[1], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.RobotHeadingStahle, signals[2], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.Heading, signals[3], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x9C – 156
        //0x9C 156 Time Since Midnight UTC
        internal static VBoxCanChannel Default0x9C
        {
            // Frame 156 is little-endian with one unsigned 32-bit time in 0.01-second steps,
            // starting at bit 0.
            get
            {
                // Raw 8,640,000 decodes to 86,400 seconds, one full day, well inside the unsigned
                // 32-bit range.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // This time field is 32 bits, wider than frame 769's 24-bit time,
                                // which tops out at 167,772.15 seconds.
                                Name = "Time since midnight UTC",
                                Units = "seconds",
                                Identifier = 156,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.UnsignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.01,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 32
                            }
                        };

                // Maps to the same UtcTime display name that frame 769 uses for its time signal.
                return new VBoxCanChannel(156, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.UtcTime, signals[0], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0x9F – 159
        // Latitude & Longitude
        internal static VBoxCanChannel Default0x9F
        {
            // Frame 159 is little-endian with signed 32-bit latitude and longitude in degrees at a
            // 0.0000001 step.
            get
            {
                // Raw 450,000,000 decodes to 45°, and the signed 32-bit range allows about
                // ±214.75°, wide enough for either coordinate.
                var signals = new[]
                        {
                           new CanFullSignal
                            {
                                // Latitude occupies StartBit 0 and longitude StartBit 32, each 32
                                // bits, so together they fill the payload.
                                Name = "Latitude",
                                Units = "°",
                                Identifier = 159,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.0000001,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 32
                            },
                            new CanFullSignal
                            {
                                Name = "Longitude",
                                Units = "°",
                                Identifier = 159,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.0000001,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 32,
                                Length = 32
                            }
                        };

                // Uses LatitudeStahle and LongitudeStahle display names, distinct from the names
                // used by frames 769 and 770.
                return new VBoxCanChannel(159, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.LatitudeStahle, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.LongitudeStahle, signals[1], string.Empty)
                    });
            }
        }
        #endregion

        #region Identifier 0xAF – 175
        //0xAF 175 X Y Velocity
        internal static VBoxCanChannel Default0xAF
        {
            // Frame 175 is little-endian with signed 16-bit X and Y velocities at 0.005 m/s, at
            // StartBit 0 and 16.
            get
            {
                // Raw 2,000 decodes to 10 m/s, and the signed range is -163.84 to 163.835 m/s.
                var signals = new[]
                        {
                            new CanFullSignal
                            {
                                // X velocity and Y velocity differ only in name and StartBit;
                                // format, scale and length are the same.
                                Name = "X velocity",
                                Units = "m/s",
                                Identifier = 175,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.005,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 0,
                                Length = 16
                            },
                            new CanFullSignal
                            {
                                Name = "Y velocity",
                                Units = "m/s",
                                Identifier = 175,
                                DataLengthCode = 8,
                                IsExtended = false,
                                DataFormat = DataFormat.SignedInteger,
                                ByteOrder = ByteOrder.LittleEndian,
                                Scale = 0.005,
                                Offset = 0,
                                Maximum = 0,
                                Minimum = 0,
                                StartBit = 16,
                                Length = 16
                            }
                        };

                // Index 0 maps to XVelocityCarFrame and index 1 to YVelocityCarFrame, matching the
                // array order.
                return new VBoxCanChannel(175, new[]
                    {
                        new VBoxCanInformation(CanChannelDisplayNames.XVelocityCarFrame, signals[0], string.Empty),
                        new VBoxCanInformation(CanChannelDisplayNames.YVelocityCarFrame, signals[1], string.Empty)
                    });
            }
        }
        #endregion
    }
}
