/*
 * Builds the default channel layouts for a set of 8-byte CAN frames, with one static property per
 * frame identifier and, for 0x308, 0x309 and 0x323, extra properties for firmware or mode
 * variants. Each getter first fills an array of CanFullSignal bit-field descriptions: identifier,
 * a data length of 8, a standard (non-extended) identifier, number format, byte order, scale,
 * start bit and length. It then pairs each signal by array index with a display name in a
 * VBoxCanInformation and returns a VBoxCanChannel built from the frame identifier and that list.
 * No state is shared: every property read creates new objects. Choosing among variants that share
 * an identifier is left to the caller.
 */
using Melmevo.DataSource;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
	/// <summary>
	/// Contains the default VBox 3i CAN output (8 byte) frames.
	/// </summary>
	public static class DefaultVBox3iCanOutput
	{
#pragma warning disable 1591	// Missing XML Comment
        /// <summary>
        /// The default 0x301 frame.
        /// </summary>
        public static VBoxCanChannel Default0x301
		{
			// Every read of this getter builds new arrays and a new VBoxCanChannel, so changes a
			// caller makes to the result never reach the next read. In the LittleEndian frames,
			// the StartBit values are 8 times the highest byte a field reaches. Here 0 with 8 bits
			// is byte 0, 24 with 24 bits covers bytes 1 to 3, and 56 with 32 bits covers bytes 4
			// to 7. The three fields therefore fill all 8 bytes without overlapping.
			get
            {
                // Each signal repeats Identifier 0x301 and DataLengthCode 8, and these need to
                // match the identifier given to VBoxCanChannel at the end. Otherwise a signal
                // would describe a different frame from the channel that holds it. Offset is 0
                // throughout, so a decoded value is simply the raw integer times Scale.
                CanFullSignal[] fullSignal = new CanFullSignal[]
                {
                    new CanFullSignal()
                    {
                        // The satellite count is one unsigned byte with Scale 1, so raw 12 reads
                        // as 12 and the count can never exceed 255. Units is empty because a count
                        // has no unit.
                        Name = BaseModulesResources.Satellites,
                        Units = "",
                        Identifier = 0x301,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = BaseModulesResources.TimeSinceMidnight,
                        Units = BaseModulesResources.Seconds,
                        Identifier = 0x301,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 24
                    },
                    new CanFullSignal()
                    {
                        Name = BaseModulesResources.Latitude,
                        Units = "Minutes",
                        Identifier = 0x301,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.00001,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };

                // The entries pick their signals by array index, so reordering or inserting into
                // fullSignal has to be mirrored here. Time since midnight is 24 raw bits at 0.01
                // s, so raw 4512345 gives 45123.45 s, and the largest raw value, 16777215, gives
                // 167772.15 s, well past the 86400 s of a day. Latitude is signed 32-bit at
                // 0.00001 minutes, so raw 300000000 gives 3000 minutes, which is 50 degrees. All
                // three entries pass an empty third argument and false as the fourth.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.Satellites, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.UtcTime, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Latitude, fullSignal[2], "", false),
                };

                // The identifier passed here, 0x301, is the one repeated in each signal's
                // Identifier above. The three entries go into the channel in the order listed.
                return new VBoxCanChannel(0x301, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x302 frame.
        /// </summary>
        public static VBoxCanChannel Default0x302 
		{
			// Read the same way as 0x301, this frame holds longitude in bytes 0 to 3, one speed
			// value in bytes 4 and 5, and heading in bytes 6 and 7.
			get
            {
                // Four of the six signals share StartBit 40 and Length 16. They decode the same
                // two bytes and differ only in Name, Units and Scale, so any change to that
                // field's position, size or signedness has to be made in all four.
                CanFullSignal[] fullSignal = new CanFullSignal[]
                {
                    new CanFullSignal()
                    {
                        // Longitude has a negative Scale, so the decoded value is the raw value
                        // scaled and negated. Raw 6000000 gives -60 minutes and raw -6000000 gives
                        // +60 minutes. The latitude in 0x301 uses the same step size with a
                        // positive sign.
                        Name = BaseModulesResources.Longitude,
                        Units = "Minutes",
                        Identifier = 0x302,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = -0.00001,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "Speed_knots",
                        Units = "Knots",
                        Identifier = 0x302,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Speed_kmh",
                        Units = "km/h",
                        Identifier = 0x302,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01852,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Speed_mph",
                        Units = "mph",
                        Identifier = 0x302,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.0115078,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Speed_ms",
                        Units = "m/s",
                        Identifier = 0x302,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.00514444,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Heading",
                        Units = "Degrees",
                        Identifier = 0x302,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    }
                };
			 
                // The speed scales all start from a raw unit of 0.01 knot: 0.01 × 1.852 = 0.01852
                // for km/h, 0.01 × 1.15078 = 0.0115078 for mph, and 0.01 × 0.514444 = 0.00514444
                // for m/s. Raw 10000 thus reads 100 knots, 185.2 km/h, 115.078 mph or 51.4444 m/s.
                // Heading is unsigned at 0.01 degree, so raw 27000 is 270 degrees. The fourth
                // argument is true for the four speed entries and false for longitude and heading.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.Longitude, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedKnots, fullSignal[1], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedKmh, fullSignal[2], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedMph, fullSignal[3], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedMs, fullSignal[4], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.Heading, fullSignal[5], "", false),
                };

                // The six entries are returned in index order under identifier 0x302, the same
                // identifier each signal carries.
                return new VBoxCanChannel(0x302, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x303 frame.
        /// </summary>
        public static VBoxCanChannel Default0x303
		{
			// This frame mixes two multi-byte values with single-bit flags. Altitude takes bytes 0
			// to 2, vertical velocity bytes 3 and 4, and byte 5 has no signal. Four flags sit at
			// bits 48 to 51 and eight flags at bits 56 to 63. For these one-bit fields, StartBit
			// is the bit number itself rather than a byte boundary.
			get
            {
                // Seventeen signals are declared. The four vertical velocity signals all use
                // StartBit 32 with Length 16 and differ only in Scale. Every flag uses Length 1,
                // Scale 1 and UnsignedBinary, so each one reads as 0 or 1.
                CanFullSignal[] fullSignal = new CanFullSignal[]
                {
                    new CanFullSignal()
                    {
                        // Altitude is a signed 24-bit value at 0.01 m, so raw 12345 gives 123.45
                        // m, and the signed range runs from -83886.08 m to 83886.07 m.
                        Name = "Altitude",
                        Units = "Metres",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 16,
                        Length = 24
                    },
                    new CanFullSignal()
                    {
                        Name = "Vertical_Velocity_ms",
                        Units = "m/s",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Vertical_Velocity_knots",
                        Units = "Knots",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01943844,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Vertical_Velocity_kmh",
                        Units = "km/h",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.036,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Vertical_Velocity_mph",
                        Units = "mph",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.02236936,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "VBOX_Lite",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 48,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "Open_Closed_CANbus",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 49,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "VBOX3",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 50,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "Logging_Status",
                        Units = "On/Off",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 51,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "Alive",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "DANT_Enabled",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 57,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "Dual_Lock",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 58,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "BrakeTest_Active",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 59,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "BrakeTrigger_Active",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 60,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "DGNSS",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 61,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "East",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 62,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "South",
                        Units = "",
                        Identifier = 0x303,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 63,
                        Length = 1
                    }
                };

                // The vertical velocity scales start from a raw unit of 0.01 m/s: 0.01 × 1.943844
                // = 0.01943844 for knots, 0.01 × 3.6 = 0.036 for km/h and 0.01 × 2.236936 =
                // 0.02236936 for mph. Raw -250 therefore reads -2.5 m/s, -4.85961 knots, -9 km/h
                // or -5.59234 mph. The flag entries from index 5 onward use literal display
                // strings instead of CanChannelDisplayNames members, and every entry in this frame
                // passes true as the fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.Altitude, fullSignal[0], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_ms, fullSignal[1], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_knots, fullSignal[2], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_kmh, fullSignal[3], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_mph, fullSignal[4], "", true),
                    new VBoxCanInformation("VBox Lite", fullSignal[5], "", true),
                    new VBoxCanInformation("Open/Closed CAN bus", fullSignal[6], "", true),
                    new VBoxCanInformation("VBOX3", fullSignal[7], "", true),
                    new VBoxCanInformation("Logging_Status", fullSignal[8], "", true),
                    new VBoxCanInformation("Alive", fullSignal[9], "", true),
                    new VBoxCanInformation("DANT_Enabled", fullSignal[10], "", true),
                    new VBoxCanInformation("Dual_Lock", fullSignal[11], "", true),
                    new VBoxCanInformation("BrakeTest_Active", fullSignal[12], "", true),
                    new VBoxCanInformation("BrakeTrigger_Active", fullSignal[13], "", true),
                    new VBoxCanInformation("DGNSS", fullSignal[14], "", true),
                    new VBoxCanInformation("East", fullSignal[15], "", true),
                    new VBoxCanInformation("South", fullSignal[16], "", true)
                };

                // The seventeen entries are returned under identifier 0x303. Their order here
                // follows the index order of the list above, not bit position.
                return new VBoxCanChannel(0x303, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x304 frame.
        /// </summary>
        public static VBoxCanChannel Default0x304
		{
			// Trigger distance occupies bytes 0 to 3, longitudinal acceleration bytes 4 and 5, and
			// lateral acceleration bytes 6 and 7.
			get
            {
                // The explicit array size 3 has to equal the number of initialisers, and the
                // compiler rejects a mismatch. Adding a signal therefore means raising the size
                // too.
                CanFullSignal[] fullSignal = new CanFullSignal[3] 
                {
                    new CanFullSignal()
					{
						// Trigger distance is an unsigned 32-bit count at 0.000078125 m, which is
						// 1/12800 m. Raw 12800 reads 1 m, raw 1280000 reads 100 m, and the largest
						// raw value, 4294967295, gives about 335544.32 m.
						Name = "Trigger_Distance",
						Units = "Metres",
						Identifier = 0x304,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.000078125,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 24,
						Length = 32
					},
                    new CanFullSignal()
					{
						Name = "Longitudinal_acceleration",
						Units = "m/s^2",
						Identifier = 0x304,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 40,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Lateral_acceleration",
						Units = "m/s^2",
						Identifier = 0x304,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					}
                };

                // Both accelerations are signed 16-bit at 0.01 m/s^2, so raw -981 reads -9.81
                // m/s^2 and the range is -327.68 to 327.67 m/s^2. All three entries pass false as
                // the fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerDistance, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.LongitudinalAccelMpS2, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.LateralAccelMpS2, fullSignal[2], "", false)
                };

                // The three entries are returned under identifier 0x304, matching the Identifier
                // in each signal above.
                return new VBoxCanChannel(0x304, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x305 frame.
        /// </summary>
        public static VBoxCanChannel Default0x305
		{
			// A 32-bit distance fills bytes 0 to 3 and trigger time fills bytes 4 and 5. One
			// trigger speed value in bytes 6 and 7 is decoded in four units.
			get
            {
                // The four trigger speed signals share StartBit 56 and Length 16 and reuse the
                // knot-based scales of the 0x302 speed. For example, raw 5000 reads 50 knots, 92.6
                // km/h, 57.539 mph or 25.7222 m/s.
                CanFullSignal[] fullSignal = new CanFullSignal[6]
                {
                    new CanFullSignal()
					{
						// Distance uses the same 1/12800 m step as the 0x304 trigger distance, so
						// raw 64000 reads 5 m.
						Name = "Distance",
						Units = "Metres",
						Identifier = 0x305,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.000078125,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 24,
						Length = 32
					},
                    new CanFullSignal()
					{
						Name = "Trigger_Time",
						Units = "Secs",
						Identifier = 0x305,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 40,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Trigger_Speed_knots",
						Units = "Knots",
						Identifier = 0x305,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Trigger_Speed_kmh",
						Units = "km/h",
						Identifier = 0x305,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01852,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Trigger_Speed_mph",
						Units = "mph",
						Identifier = 0x305,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.0115078,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Trigger_Speed_ms",
						Units = "m/s",
						Identifier = 0x305,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.00514444,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					}
                };

                // Trigger time is unsigned 16-bit at 0.01 s, so it reads at most 655.35 s. The
                // trigger speed entries pass true as the fourth argument, while distance and
                // trigger time pass false.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[]
                {
                    new VBoxCanInformation(CanChannelDisplayNames.DistanceSinceVBoxReset, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerTime, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedKnots, fullSignal[2], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedKmh, fullSignal[3], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedMph, fullSignal[4], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerSpeedMs, fullSignal[5], "", true)
                };

                // The six entries are returned under identifier 0x305. The speed entries keep the
                // order knots, km/h, mph, m/s from the signal array.
                return new VBoxCanChannel(0x305, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x306 frame.
        /// </summary>
        public static VBoxCanChannel Default0x306
		{
			// Bytes 0 and 1 carry speed quality in four units, bytes 2 and 3 true heading, bytes 4
			// and 5 slip angle, and bytes 6 and 7 pitch angle.
			get
            {
                // Unlike 0x302, the speed quality raw unit is 0.01 km/h. The other scales are 0.01
                // × 0.6213712 for mph, 0.01 × 0.539957 for knots, and 0.01 / 3.6 ≈ 0.00277778 for
                // m/s. Raw 3600 therefore reads 36 km/h, 22.369 mph, 19.438 knots or 10.000 m/s.
                CanFullSignal[] fullSignal = new CanFullSignal[7]
                {
                    new CanFullSignal()
					{
						// Speed quality is signed, so a 16-bit pattern above 32767 reads as
						// negative. The pattern 65535 is -1, which gives -0.01 km/h.
						Name = "Speed_Quality_kmh",
						Units = "km/h",
						Identifier = 0x306,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 8,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Speed_Quality_mph",
						Units = "mph",
						Identifier = 0x306,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.006213712,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 8,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Speed_Quality_knots",
						Units = "Knots",
						Identifier = 0x306,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.00539957,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 8,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Speed_Quality_mps",
						Units = "m/s",
						Identifier = 0x306,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.00277778,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 8,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "True_Heading",
						Units = "degrees",
						Identifier = 0x306,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 24,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Slip_Angle",
						Units = "degrees",
						Identifier = 0x306,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 40,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Pitch_Angle",
						Units = "degrees",
						Identifier = 0x306,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					}
                };

                // True heading is unsigned at 0.01 degree while slip and pitch are signed. The
                // same pattern 65000 is 650 degrees as a heading but -536 × 0.01 = -5.36 degrees
                // as a slip angle. Only the four speed quality entries pass true as the fourth
                // argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityKmh, fullSignal[0], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityMph, fullSignal[1], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityKnots, fullSignal[2], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedQualityMs, fullSignal[3], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.TrueHeading, fullSignal[4], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle, fullSignal[5], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.PitchAngle, fullSignal[6], "", false)
                };

                // The seven entries are returned under identifier 0x306. The four speed quality
                // entries come first, in the same order as their signals.
                return new VBoxCanChannel(0x306, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x307 frame.
        /// </summary>
        public static VBoxCanChannel Default0x307
		{
			// Lateral velocity occupies bytes 0 and 1, yaw rate bytes 2 and 3, roll angle bytes 4
			// and 5, and longitudinal velocity bytes 6 and 7. All four fields are signed 16-bit.
			get
            {
                // Lateral and longitudinal velocity are each declared four times over the same raw
                // field, using the km/h-based scales seen in 0x306. The array therefore holds ten
                // signals that cover only four distinct raw fields.
                CanFullSignal[] fullSignal = new CanFullSignal[10]
                {
                    new CanFullSignal()
					{
						// The knots scale 0.00539957 is 0.01 × 0.539957 applied to a raw unit of
						// 0.01 km/h. Raw -1000 is -10 km/h, which reads as -5.39957 knots.
						Name = "Lateral_Velocity_knots",
						Units = "knots",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.00539957,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 8,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Lateral_Velocity_kmh",
						Units = "km/h",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 8,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Lateral_Velocity_mph",
						Units = "mph",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.00621371,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 8,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Lateral_Velocity_ms",
						Units = "m/s",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.00277778,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 8,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Yaw_Rate",
						Units = "deg/s",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 24,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Roll_Angle",
						Units = "degrees",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 40,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Longitudinal_Velocity_knots",
						Units = "knots",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.00539957,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Longitudinal_Velocity_kmh",
						Units = "km/h",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Longitudinal_Velocity_mph",
						Units = "mph",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.00621371,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Longitudinal_Velocity_ms",
						Units = "m/s",
						Identifier = 0x307,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.LittleEndian,
						Scale = 0.00277778,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 56,
						Length = 16
					}
                };

                // The eight velocity entries pass true as the fourth argument, and yaw rate and
                // roll angle pass false. Yaw rate at 0.01 deg/s reads from -327.68 to 327.67
                // deg/s.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityKnots, fullSignal[0], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityKmh, fullSignal[1], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityMph, fullSignal[2], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityMs, fullSignal[3], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.YawRate, fullSignal[4], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.RollAngle, fullSignal[5], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityKnots, fullSignal[6], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityKmh, fullSignal[7], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityMph, fullSignal[8], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityMs, fullSignal[9], "", true)
                };

                // The ten entries are returned under identifier 0x307. Lateral velocity comes
                // first and longitudinal velocity last, as in the signal array.
                return new VBoxCanChannel(0x307, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x308 frame.
        /// </summary>
        public static VBoxCanChannel Default0x308 
		{
			// Four properties share identifier 0x308 with different layouts, and which one applies
			// is up to the caller. In this base layout, a 48-bit latitude fills bytes 0 to 5 and a
			// 12-bit status is placed at StartBit 56.
			get
            {                
                // With latitude taking bytes 0 to 5, the status signal has to fit into the last
                // two bytes of the frame.
                CanFullSignal[] fullSignal = new CanFullSignal[2]
                {
                    new CanFullSignal()
                    {
                        // The Kalman filter status has Length 12, which is not a whole number of
                        // bytes. With Scale 1, it reads as a plain unsigned code from 0 to 4095.
                        Name = "Kalman_filter_status",
                        Units = "status",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 12
                    },
                    new CanFullSignal()
                    {
                        Name = "Latitude_48bit",
                        Units = "minutes",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.0000001,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 48
                    }
                };

                // The 48-bit latitude uses 0.0000001 minutes per raw unit, so raw 30000000000
                // gives 3000 minutes, which is 50 degrees. Its signed 48-bit range of about ±1.4 ×
                // 10^14 raw units is far wider than latitude needs. Both entries pass false as the
                // fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.KalmanFilterStatus, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Latitude_48Bit, fullSignal[1], "", false)
                };

                // The entries are returned under identifier 0x308, which the three other 0x308
                // variants also use.
                return new VBoxCanChannel(0x308, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x308 frame in Elririx mode.
        /// </summary>
        public static VBoxCanChannel Default0x308_ElririxMode
		{
			// The Elririx mode variant keeps the Kalman status but replaces the latitude with
			// X_Position. X_Position is a 32-bit float in bytes 1 to 4 with Scale 1, so the
			// float's value is used as metres unchanged, and bytes 0 and 5 carry no signal.
			get
            {                
                // The status signal is the same as the one in Default0x308, so both variants
                // decode that field identically, and only the second signal differs.
                CanFullSignal[] fullSignal = new CanFullSignal[2]
                {
                    new CanFullSignal()
                    {
                        // This entry copies the status signal of Default0x308 field for field. A
                        // change there needs repeating here to keep the two variants alike.
                        Name = "Kalman_filter_status",
                        Units = "status",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 12
                    },
                    new CanFullSignal()
                    {
                        Name = "X_Position",
                        Units = "metres",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 32
                    }
                };

                // X_Position uses DataFormat.Float instead of the integer formats used elsewhere
                // in this frame. Its display name, CanChannelDisplayNames.XPosition, is the same
                // one the 0x329 frame uses for its first field.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.KalmanFilterStatus, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.XPosition, fullSignal[1], "", false)
                };

                // This variant is returned under the same identifier, 0x308, as Default0x308, so
                // only the caller's choice of property tells the two apart.
                return new VBoxCanChannel(0x308, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x308 frame for firmware 2.5.
        /// </summary>
        public static VBoxCanChannel Default0x308_fw2_5
		{
			// This variant keeps the 48-bit latitude in bytes 0 to 5. It splits the area after it
			// into two whole bytes: Position_Quality in byte 6 and Solution_Type in byte 7.
			get
            {                
                // Solution_Type is listed first even though it sits in the higher byte. The order
                // here only decides the order of the entries built from it below.
                CanFullSignal[] fullSignal = new CanFullSignal[3]
                {
                    new CanFullSignal()
                    {
                        // Both byte fields are unsigned with Scale 1, so each reads as a code from
                        // 0 to 255.
                        Name = "Solution_Type",
                        Units = "",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "Position_Quality",
                        Units = "",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 48,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "Latitude_48bit",
                        Units = "minutes",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.0000001,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 48
                    }
                };

                // The latitude signal and its Latitude_48Bit display name match Default0x308, so a
                // latitude decoded from either variant is the same number.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.SolutionType, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Latitude_48Bit, fullSignal[2], "", false)
                };

                // The three entries are returned under identifier 0x308, shared with the other
                // 0x308 properties.
                return new VBoxCanChannel(0x308, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x308 frame for firmware 2.5 in Elririx mode.
        /// </summary>
        public static VBoxCanChannel Default0x308_fw2_5_ElririxMode
		{
			// This variant has the byte 6 and byte 7 fields of Default0x308_fw2_5, together with
			// the float X_Position in bytes 1 to 4 from Default0x308_ElririxMode.
			get
            {                
                // The three signals copy the matching ones in Default0x308_fw2_5 and
                // Default0x308_ElririxMode, so a change to either of those means checking this one
                // as well.
                CanFullSignal[] fullSignal = new CanFullSignal[3]
                {
                    new CanFullSignal()
                    {
                        // Solution_Type in byte 7 and Position_Quality in byte 6 stay clear of
                        // X_Position, whose last byte is byte 4.
                        Name = "Solution_Type",
                        Units = "",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "Position_Quality",
                        Units = "",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 48,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "X_Position",
                        Units = "metres",
                        Identifier = 0x308,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 32
                    }
                };

                // The entry order matches Default0x308_fw2_5, with the latitude entry replaced by
                // the XPosition display name.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.SolutionType, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.XPosition, fullSignal[2], "", false)
                };

                // Like every 0x308 variant, the result is keyed only by identifier 0x308, with no
                // marker of which layout it carries.
                return new VBoxCanChannel(0x308, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x309 frame.
        /// </summary>
        public static VBoxCanChannel Default0x309 
		{
			// A 48-bit longitude fills bytes 0 to 5 and a signed speed fills bytes 6 and 7. This
			// mirrors the 48-bit latitude layout of Default0x308.
			get
            {
                // The four speed signals share StartBit 56 and Length 16 and differ only in Scale.
                // Unlike the speeds in 0x302 they are SignedBinary, so a 16-bit pattern above
                // 32767 reads as negative.
                CanFullSignal[] fullSignal = new CanFullSignal[5]
                {
                    new CanFullSignal()
                    {
                        // This longitude uses 0.0000001 minutes per raw unit with a positive
                        // Scale, whereas the 32-bit longitude in 0x302 uses a negative one. Raw
                        // -6000000000 here gives -600 minutes, which is -10 degrees.
                        Name = "Longitude_48bit",
                        Units = "minutes",
                        Identifier = 0x309,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.0000001,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 48
                    },
                    new CanFullSignal()
                    {
                        Name = "Robot_Nav_Speed_knots",
                        Units = "Knots",
                        Identifier = 0x309,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Robot_Nav_Speed_kmh",
                        Units = "km/h",
                        Identifier = 0x309,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01852,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Robot_Nav_Speed_mph",
                        Units = "mph",
                        Identifier = 0x309,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.0115078,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Robot_Nav_Speed_ms",
                        Units = "m/s",
                        Identifier = 0x309,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.005144444,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    }
                };

                // The speed scales start from a raw unit of 0.01 knot. Raw 10000 reads 100 knots,
                // 185.2 km/h, 115.078 mph or 51.44444 m/s. The four speed entries pass true as the
                // fourth argument, and the longitude entry passes false.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.Longitude_48Bit, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKnots, fullSignal[1], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKmh, fullSignal[2], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMph, fullSignal[3], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMs, fullSignal[4], "", true),
                };

                // The five entries are returned under identifier 0x309, which
                // Default0x309_ElririxMode also uses.
                return new VBoxCanChannel(0x309, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x309 frame in Elririx mode.
        /// </summary>
        public static VBoxCanChannel Default0x309_ElririxMode
		{
			// Y_Position occupies bytes 1 to 4, placed the same way as X_Position in the Elririx
			// 0x308 frame. The speed is a single unsigned field in bytes 6 and 7.
			get
            {
                // Only one speed signal is declared here, instead of the four unit variants in
                // Default0x309.
                CanFullSignal[] fullSignal = new CanFullSignal[2]
                {
                    new CanFullSignal()
                    {
                        // Y_Position has Scale 1 and DataFormat.Float, so the value read from the
                        // frame is used unchanged.
                        Name = "Y_Position",
                        Units = "metres",
                        Identifier = 0x309,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "Robot_Nav_Speed",
                        Units = "m/s",
                        Identifier = 0x309,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.005144444,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    }
                };

                // The speed is UnsignedBinary at 0.005144444 per raw unit, so raw 65535 reads
                // about 337.14, the top of its range, and it never goes negative. Both entries
                // pass false as the fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.YPosition, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKnots, fullSignal[1], "", false)
                };

                // The two entries are returned under identifier 0x309, the same identifier as
                // Default0x309.
                return new VBoxCanChannel(0x309, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x313 frame.
        /// </summary>
        public static VBoxCanChannel Default0x313 
		{
			// Four slip angles, each signed 16-bit at 0.01 degree, sit in bytes 0–1, 2–3, 4–5 and
			// 6–7. They appear in front-left, front-right, rear-left, rear-right order.
			get
            {
                // The four signals differ only in Name and StartBit, which steps 8, 24, 40, 56,
                // each 16 bits above the last.
                CanFullSignal[] fullSignal = new CanFullSignal[4]
                {
                    new CanFullSignal()
                    {
                        // Raw -150 reads -1.5 degrees, and the signed range is -327.68 to 327.67
                        // degrees.
                        Name = "Slip_Angle_Front_Left",
                        Units = "Degrees",
                        Identifier = 0x313,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Slip_Angle_Front_Right",
                        Units = "Degrees",
                        Identifier = 0x313,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Slip_Angle_Rear_Left",
                        Units = "Degrees",
                        Identifier = 0x313,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Slip_Angle_Rear_Right",
                        Units = "Degrees",
                        Identifier = 0x313,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    }
                };

                // The entries map index for index to the SlipAngle_FL, _FR, _RL and _RR display
                // names, so the signal order above has to stay front-left, front-right, rear-left,
                // rear-right.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_FL, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_FR, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_RL, fullSignal[2], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_RR, fullSignal[3], "", false)
                };

                // The four entries are returned under identifier 0x313.
                return new VBoxCanChannel(0x313, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x314 frame.
        /// </summary>
        public static VBoxCanChannel Default0x314 
		{
			// Bytes 0 and 1 carry Slip_Angle_COG, byte 2 a satellite count, bytes 3 to 5 a time
			// since midnight, and bytes 6 and 7 a heading.
			get
            {
                // Sats_Robot_Nav is one unsigned byte at StartBit 16. It sits between the 16-bit
                // slip angle that ends at StartBit 8 and the 24-bit time that ends at StartBit 40.
                CanFullSignal[] fullSignal = new CanFullSignal[4]
                {
                    new CanFullSignal()
                    {
                        // The slip angle is signed at 0.01 degree, so raw -250 reads -2.5 degrees.
                        Name = "Slip_Angle_COG",
                        Units = "Degrees",
                        Identifier = 0x314,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Sats_Robot_Nav",
                        Units = "",
                        Identifier = 0x314,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 16,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "Time_Since_Midnight_Robot_Nav",
                        Units = "Seconds",
                        Identifier = 0x314,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 24
                    },
                    new CanFullSignal()
                    {
                        Name = "RobotHead_Robot_Nav",
                        Units = "Degrees",
                        Identifier = 0x314,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    }
                };

                // The time signal uses the same 24-bit, 0.01 s encoding as 0x301, so raw 8640000
                // gives 86400 s, the end of a day. The heading entry uses a literal display
                // string, and only the time entry passes true as the fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[]
                {
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle_CoG, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Sats_Robot_Nav, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Time_Since_Midnight_Robot_Nav, fullSignal[2], "", true),
                    new VBoxCanInformation("RobotHead_Robot_Nav", fullSignal[3], "", false)
                };

                // The four entries are returned under identifier 0x314.
                return new VBoxCanChannel(0x314, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x317 frame.
        /// </summary>
        public static VBoxCanChannel Default0x317
		{
			// Four signed 16-bit accelerations fill the frame two bytes each, all at 0.01 m/s^2.
			get
            {
                // The signals differ only in Name and StartBit, which steps 8, 24, 40, 56.
                CanFullSignal[] fullSignal = new CanFullSignal[4]
                {
                    new CanFullSignal()
                    {
                        // Raw 500 reads 5 m/s^2 and raw -500 reads -5 m/s^2, within a range of
                        // -327.68 to 327.67.
                        Name = "Smoothed_LongAcc",
                        Units = "m/s^2",
                        Identifier = 0x317,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16
                    },
                     new CanFullSignal()
                    {
                        Name = "Smoothed_LatAcc",
                        Units = "m/s^2",
                        Identifier = 0x317,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Smoothed_Accel_tg1",
                        Units = "m/s^2",
                        Identifier = 0x317,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Smoothed_Accel_tg2",
                        Units = "m/s^2",
                        Identifier = 0x317,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    }
                };

                // The two numbered entries pass CanChannelDisplayNames.SmoothedAccelTgx to
                // string.Format with 1 and 2, which puts the number wherever that text holds a {0}
                // placeholder. The 0x318 frame continues the series with 3.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[]
                {
                    new VBoxCanInformation(CanChannelDisplayNames.SmoothedLongAcc, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SmoothedLatAcc, fullSignal[1], "", false),
                    new VBoxCanInformation(string.Format(CanChannelDisplayNames.SmoothedAccelTgx, 1), fullSignal[2], "", false),
                    new VBoxCanInformation(string.Format(CanChannelDisplayNames.SmoothedAccelTgx, 2), fullSignal[3], "", false)
                };

                // The four entries are returned under identifier 0x317.
                return new VBoxCanChannel(0x317, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x318 frame.
        /// </summary>
        public static VBoxCanChannel Default0x318
		{
			// The third smoothed acceleration sits in bytes 0 and 1 and a floating Z position in
			// bytes 4 to 7, which leaves bytes 2 and 3 without a signal.
			get
            {
                // This array holds two signals of different formats, one SignedBinary and one
                // Float.
                CanFullSignal[] fullSignal = new CanFullSignal[2]
                {
                    new CanFullSignal()
                    {
                        // This signal has the same encoding as the smoothed accelerations in
                        // 0x317, so raw -981 reads -9.81 m/s^2.
                        Name = "Smoothed_Accel_tg3",
                        Units = "m/s^2",
                        Identifier = 0x318,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Z Position",
                        Units = "",
                        Identifier = 0x318,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };

                // The string.Format call with 3 completes the numbered series begun in 0x317. Z
                // Position has empty Units and Scale 1.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[]
                {
                    new VBoxCanInformation(string.Format(CanChannelDisplayNames.SmoothedAccelTgx, 3), fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.ZPosition, fullSignal[1], "", false)
                };

                // The two entries are returned under identifier 0x318.
                return new VBoxCanChannel(0x318, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x322 frame.
        /// </summary>
        public static VBoxCanChannel Default0x322 
		{
			// Two unsigned 32-bit values split the trigger event time, the first in bytes 0 to 3
			// and the second in bytes 4 to 7.
			get
            {
                // Both halves share format, byte order and Scale, and differ only in Name, Units
                // and StartBit.
                CanFullSignal[] fullSignal = new CanFullSignal[2]
                {
                    new CanFullSignal()
                    {
                        // With Scale 1 on both halves, the raw integers pass through unchanged.
                        // Each half, at 32 unsigned bits, holds up to 4294967295.
                        Name = "Trigger_Event_UTC_Part_1",
                        Units = "Milliseconds",
                        Identifier = 0x322,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "Trigger_Event_UTC_Part_2",
                        Units = "Nanoseconds",
                        Identifier = 0x322,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };

                // Part1 and Part2 are given in the same order as the Part_1 and Part_2 signals.
                // The two values stay separate entries and are not combined here.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[]
                {
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerTime_ms_Part1, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.TriggerTime_ms_Part2, fullSignal[1], "", false)
                };

                // The two entries are returned under identifier 0x322.
                return new VBoxCanChannel(0x322, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x323 frame.
        /// </summary>
        public static VBoxCanChannel Default0x323 
		{
			// Heading is in bytes 0–1 (unsigned), roll in 2–3 (signed) and pitch in 4–5 (signed),
			// and Status KF takes bytes 6–7 as 16 bits.
			get
            {
                // Units are empty on all four signals here. Default0x323_fw2_5 has the same
                // positions with units filled in and a 12-bit status.
                CanFullSignal[] fullSignal = new CanFullSignal[4]
                {
                    new CanFullSignal()
                    {
                        // Heading is unsigned at 0.01, so raw 35999 reads 359.99 and raw 65535
                        // reads 655.35.
                        Name = "Heading_IMU",
                        Units = "",
                        Identifier = 0x323,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Roll_Ang_IMU",
                        Units = "",
                        Identifier = 0x323,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Pitch_Ang_IMU",
                        Units = "",
                        Identifier = 0x323,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Status KF",
                        Units = "",
                        Identifier = 0x323,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    }
                };

                // The Status KF entry uses a literal display string rather than a
                // CanChannelDisplayNames member. All four entries pass false as the fourth
                // argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[]
                {
                    new VBoxCanInformation(CanChannelDisplayNames.Heading_IMU, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Roll_Ang_IMU, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Pitch_Ang_IMU, fullSignal[2], "", false),
                    new VBoxCanInformation("Status KF", fullSignal[3], "", false)
                };

                // The four entries are returned under identifier 0x323, which Default0x323_fw2_5
                // also uses.
                return new VBoxCanChannel(0x323, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x323 frame for firmware 2.5.
        /// </summary>
        public static VBoxCanChannel Default0x323_fw2_5
		{
			// This variant has the same identifier and byte positions as Default0x323, and only
			// Units and the status Length change.
			get
            {
                // Again four signals, listed in the same order as in Default0x323, so the entry
                // indices below line up identically.
                CanFullSignal[] fullSignal = new CanFullSignal[4]
                {
                    new CanFullSignal()
                    {
                        // Heading, roll and pitch decode exactly as in Default0x323, so values
                        // read from either variant agree.
                        Name = "Heading_IMU",
                        Units = "Degrees",
                        Identifier = 0x323,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Roll_Ang_IMU",
                        Units = "Degrees",
                        Identifier = 0x323,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Pitch_Ang_IMU",
                        Units = "Degrees",
                        Identifier = 0x323,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Status KF",
                        Units = "status",
                        Identifier = 0x323,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 12
                    }
                };

                // Status KF is read with Length 12 here instead of 16, so its value tops out at
                // 4095 rather than 65535.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[]
                {
                    new VBoxCanInformation(CanChannelDisplayNames.Heading_IMU, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Roll_Ang_IMU, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Pitch_Ang_IMU, fullSignal[2], "", false),
                    new VBoxCanInformation("Status KF", fullSignal[3], "", false)
                };

                // The four entries are returned under identifier 0x323, shared with Default0x323.
                return new VBoxCanChannel(0x323, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x324 frame.
        /// </summary>
        public static VBoxCanChannel Default0x324 
		{
			// Byte 0 holds one flag bit and byte 1 an 8-bit type number. The firmware version
			// fills byte 4 (major), byte 5 (minor) and bytes 6–7 (build), and bytes 2 and 3 have
			// no signal.
			get
            {
                // The five signals are all unsigned with Scale 1, so each reads as a plain
                // integer.
                CanFullSignal[] fullSignal = new CanFullSignal[5]
                {
                    new CanFullSignal()
                    {
                        // Dant_Mode is one bit at bit 0, so it reads 0 or 1, and Units is On/Off.
                        Name = "Dant_Mode",
                        Units = "On/Off",
                        Identifier = 0x324,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 1
                    },
                    new CanFullSignal()
                    {
                        Name = "MP_Type_Number",
                        Units = "",
                        Identifier = 0x324,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 8,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "FW_Version_Major",
                        Units = "",
                        Identifier = 0x324,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "FW_Version_Minor",
                        Units = "",
                        Identifier = 0x324,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "FW_Version_Build",
                        Units = "",
                        Identifier = 0x324,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 16
                    }
                };

                // Raw major 2, minor 5 and build 300 read as those exact numbers, since no scaling
                // applies. The build number can reach 65535, and major and minor can each reach
                // 255.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.Dant_Mode, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.MP_Type_Number, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.FirmwareVersionMajor, fullSignal[2], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.FirmwareVersionMinor, fullSignal[3], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.FirmwareVersionBuild, fullSignal[4], "", false),
                };

                // The five entries are returned under identifier 0x324.
                return new VBoxCanChannel(0x324, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x329 frame.
        /// </summary>
        public static VBoxCanChannel Default0x329
        {
            // Two floating position values fill the frame, X in bytes 0 to 3 and Y in bytes 4 to
            // 7.
            get
            {
                // Both signals are Float with Scale 1 and empty Units.
                CanFullSignal[] fullSignal = new CanFullSignal[2]
                {
                    new CanFullSignal()
                    {
                        // With Scale 1 and Offset 0, the value read from the frame is used as it
                        // stands.
                        Name = "X Position",
                        Units = "",
                        Identifier = 0x329,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 32
                    },
                    new CanFullSignal()
                    {
                        Name = "Y Position",
                        Units = "",
                        Identifier = 0x329,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Float,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 56,
                        Length = 32
                    }
                };

                // The XPosition and YPosition display names are the same ones used by the Elririx
                // variants of 0x308 and 0x309.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[]
                {
                    new VBoxCanInformation(CanChannelDisplayNames.XPosition, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.YPosition, fullSignal[1], "", false)
                };

                // The two entries are returned under identifier 0x329.
                return new VBoxCanChannel(0x329, vBoxCanInformation);
            }
        }

        /// <summary>
        /// The default 0x32A frame.
        /// </summary>
        public static VBoxCanChannel Default0x32A
		{
			// Heading takes bytes 0–1 and a speed in bytes 2–3 is decoded four ways. Position
			// quality is in byte 4 and solution type in byte 5, and bytes 6 and 7 carry no signal.
			get
            {
                // The four speed signals share StartBit 24 and Length 16 and use the km/h-based
                // scales from 0x306.
                CanFullSignal[] fullSignal = new CanFullSignal[7]
                {
                    new CanFullSignal()
                    {
                        // Heading is unsigned at 0.01 degree, so raw 9000 reads 90 degrees.
                        Name = "RobotHead_Elririx",
                        Units = "Degrees",
                        Identifier = 0x32A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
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
                        Identifier = 0x32A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Speed_knots_Elririx",
                        Units = "knots",
                        Identifier = 0x32A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.00539957,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Speed_mph_Elririx",
                        Units = "mph",
                        Identifier = 0x32A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.006213712,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Speed_ms_Elririx",
                        Units = "m/s",
                        Identifier = 0x32A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.00277778,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 24,
                        Length = 16
                    },
                    new CanFullSignal()
                    {
                        Name = "Position_Quality_Elririx",
                        Units = "",
                        Identifier = 0x32A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "Solution_Type_Elririx",
                        Units = "",
                        Identifier = 0x32A,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 8
                    }
                };

                // Speed raw 5000 reads 50 km/h, 26.998 knots, 31.069 mph or 13.889 m/s. The speed
                // entries pass true as the fourth argument. Position quality and solution type
                // reuse the display names of the firmware 2.5 0x308 frame.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavHeadingElririx, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeed, fullSignal[1], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKnots, fullSignal[2], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMph, fullSignal[3], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMs, fullSignal[4], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.PositionQuality, fullSignal[5], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SolutionType, fullSignal[6], "", false)
                };

                // The seven entries are returned under identifier 0x32A.
                return new VBoxCanChannel(0x32A, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x32B frame.
        /// </summary>
        public static VBoxCanChannel Default0x32B
		{
			// Bytes 0 and 1 carry two byte-wide day fields and byte 2 an age value. A 20-bit
			// serial number ends at StartBit 40, and a 2-bit type sits at bits 48 and 49.
			get
            {
                // The five fields are all unsigned, and only DiffAge has a scale other than 1.
                CanFullSignal[] fullSignal = new CanFullSignal[5]
                {
                    new CanFullSignal()
                    {
                        // GPSDayH and GPSDayL are declared as two separate 8-bit channels rather
                        // than one 16-bit field, so each reads 0 to 255 on its own.
                        Name = "GPSDayH",
                        Units = "",
                        Identifier = 0x32B,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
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
                        Units = "",
                        Identifier = 0x32B,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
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
                        Units = "",
                        Identifier = 0x32B,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 0.1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 16,
                        Length = 8
                    },
                    new CanFullSignal()
                    {
                        Name = "SerialNumber",
                        Units = "",
                        Identifier = 0x32B,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 40,
                        Length = 20
                    },
                    new CanFullSignal()
                    {
                        Name = "VBoxType",
                        Units = "",
                        Identifier = 0x32B,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.UnsignedBinary,
                        ByteOrder = ByteOrder.LittleEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 48,
                        Length = 2
                    }
                };

                // DiffAge uses Scale 0.1, so raw 25 reads 2.5. The 20-bit serial number reaches at
                // most 1048575 and the 2-bit type at most 3. Only the type entry passes true as
                // the fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.GPSDayH, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.GPSDayL, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.DiffAge, fullSignal[2], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SerialNumber, fullSignal[3], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.VBoxType, fullSignal[4], "", true),
                };

                // The five entries are returned under identifier 0x32B.
                return new VBoxCanChannel(0x32B, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x66 frame.
        /// </summary>
        public static VBoxCanChannel Default0x66 
		{
			// From this frame on the signals are BigEndian, and their StartBit values start at 0
			// and rise, so each field begins at byte StartBit / 8. Here a signed 32-bit velocity
			// takes bytes 0 to 3.
			get
            {
                // This array holds a single signal, so the entry list below has one element that
                // refers to index 0.
                CanFullSignal[] fullSignal = new CanFullSignal[1]
                {
                    new CanFullSignal()
                    {
                        // With Scale 1, the signed raw integer is the velocity in km/h as it
                        // stands, in whole km/h steps.
                        Name = "Velocity",
                        Units = "km/h",
                        Identifier = 0x66,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.SignedBinary,
                        ByteOrder = ByteOrder.BigEndian,
                        Scale = 1,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 32
                    }
                };

                // This is the only entry, with the StahleVelocityKmh display name, and it passes
                // false as the fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.StahleVelocityKmh, fullSignal[0], "", false)
                };

                // The single entry is returned under identifier 0x66.
                return new VBoxCanChannel(0x66, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x6B frame.
        /// </summary>
        public static VBoxCanChannel Default0x6B
		{
			// Three signed 16-bit rates sit in bytes 0–1, 2–3 and 4–5, and bytes 6 and 7 have no
			// signal.
			get
            {
                // The three signals differ only in Name and StartBit, which steps 0, 16, 32.
                CanFullSignal[] fullSignal = new CanFullSignal[3]
                {
                    new CanFullSignal()
					{
						// The rate is 0.01 °/s per raw unit, so raw -1234 reads -12.34 °/s.
						Name = "IMU roll rate",
						Units = "°/s",
						Identifier = 0x6B,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 0,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "IMU pitch rate",
						Units = "°/s",
						Identifier = 0x6B,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 16,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "IMU yaw rate",
						Units = "°/s",
						Identifier = 0x6B,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 32,
						Length = 16
					}
                };

                // The roll, pitch and yaw entries follow the signal order and all pass false as
                // the fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.ImuRollRate, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.ImuPitchRate, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.ImuYawRate, fullSignal[2], "", false)
                };

                // The three entries are returned under identifier 0x6B.
                return new VBoxCanChannel(0x6B, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x75 frame.
        /// </summary>
        public static VBoxCanChannel Default0x75 
		{
			// Three signed 16-bit accelerations in G sit in bytes 0–1, 2–3 and 4–5.
			get
            {
                // The three signals share Scale 0.0004 and differ only in Name and StartBit.
                CanFullSignal[] fullSignal = new CanFullSignal[3]
                {
                    new CanFullSignal()
					{
						// At 0.0004 G per raw unit, raw 2500 reads 1 G, and the signed range
						// covers -13.1072 to 13.1068 G.
						Name = "Long_acc",
						Units = "G",
						Identifier = 0x75,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.0004,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 0,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Lat_acc",
						Units = "G",
						Identifier = 0x75,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.0004,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 16,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "IMU Z accel",
						Units = "G",
						Identifier = 0x75,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.0004,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 32,
						Length = 16
					}
                };

                // The longitudinal, lateral and Z entries follow the signal order, and each passes
                // false as the fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.Long_acc, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Lat_acc, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.ImuZAccel, fullSignal[2], "", false)
                };

                // The three entries are returned under identifier 0x75.
                return new VBoxCanChannel(0x75, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x83 frame.
        /// </summary>
        public static VBoxCanChannel Default0x83 
		{
			// Two signed 16-bit values sit in bytes 0–1 and 2–3, both at Scale 0.01.
			get
            {
                // Bytes 4 to 7 of this frame carry no signal.
                CanFullSignal[] fullSignal = new CanFullSignal[2]
                {
                    new CanFullSignal()
					{
						// At Scale 0.01, raw 50 reads 0.5 in the declared units and raw -50 reads
						// -0.5.
						Name = "Inverse path radius",
						Units = "m",
						Identifier = 0x83,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 0,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Slip angle",
						Units = "°",
						Identifier = 0x83,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
                        StartBit = 16,
                        Length = 16
					}
                };

                // The slip angle entry shares the SlipAngle display name with 0x306, although here
                // the field is big-endian at bytes 2 and 3.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.InverseRadiusPath, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SlipAngle, fullSignal[1], "", false)
                };

                // The two entries are returned under identifier 0x83.
                return new VBoxCanChannel(0x83, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x95 frame.
        /// </summary>
        public static VBoxCanChannel Default0x95 
		{
			// Roll and pitch are signed and the two headings unsigned, each 16 bits at 0.01 degree
			// in bytes 0–1, 2–3, 4–5 and 6–7.
			get
            {
                // Only the DataFormat differs between the first two signals and the last two.
                CanFullSignal[] fullSignal = new CanFullSignal[4]
                {
                    new CanFullSignal()
					{
						// Roll is signed, so the 16-bit pattern 65436 is -100 and reads -1 degree.
						Name = "Roll IMU",
						Units = "°",
						Identifier = 0x95,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 0,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Pitch IMU",
						Units = "°",
						Identifier = 0x95,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 16,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "RobotHead_stahle",
						Units = "°",
						Identifier = 0x95,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 32,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Heading",
						Units = "°",
						Identifier = 0x95,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 48,
						Length = 16
					}
                };

                // The entry order matches the signal order, and all four entries pass false as the
                // fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.RollImu, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.PitchImu, fullSignal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.RobotHeadingStahle, fullSignal[2], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Heading, fullSignal[3], "", false)
                };

                // The four entries are returned under identifier 0x95.
                return new VBoxCanChannel(0x95, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x9C frame.
        /// </summary>
        public static VBoxCanChannel Default0x9C 
		{
			// One unsigned 32-bit time at 0.01 s sits in bytes 0 to 3.
			get
            {
                // This single-signal array feeds a single entry below.
                CanFullSignal[] fullSignal = new CanFullSignal[1]
                {
                    new CanFullSignal()
					{
						// Raw 4320000 reads 43200 s, which is midday. The 32-bit range, up to
						// 42949672.95 s, far exceeds one day.
						Name = "Time since midnight UTC",
						Units = "seconds",
						Identifier = 0x9C,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.UnsignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.01,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 0,
						Length = 32
					}
                };

                // This entry shares the UtcTime display name with the 24-bit time in 0x301,
                // although the encoding here is 32-bit big-endian.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.UtcTime, fullSignal[0], "", false)
                };

                // The single entry is returned under identifier 0x9C.
                return new VBoxCanChannel(0x9C, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0x9F frame.
        /// </summary>
        public static VBoxCanChannel Default0x9F 
		{
			// Latitude sits in bytes 0 to 3 and longitude in bytes 4 to 7, both signed 32-bit
			// values in degrees.
			get
            {
                // The two signals differ only in Name and StartBit.
                CanFullSignal[] fullSignal = new CanFullSignal[2]
                {
                    new CanFullSignal()
					{
						// At 0.0000001 degree per raw unit, raw 515000000 reads 51.5 degrees and
						// raw -1000000 reads -0.1. The signed 32-bit range covers about ±214.7
						// degrees, which is enough for both coordinates.
						Name = "Latitude",
						Units = "°",
						Identifier = 0x9F,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.0000001,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 0,
						Length = 32
					},
                    new CanFullSignal()
					{
						Name = "Longitude",
						Units = "°",
						Identifier = 0x9F,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.0000001,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 32,
						Length = 32
					}
                };

                // The LatitudeStahle and LongitudeStahle display names keep these entries apart
                // from the latitude and longitude entries of 0x301 and 0x302.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.LatitudeStahle, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.LongitudeStahle, fullSignal[1], "", false)
                };

                // The two entries are returned under identifier 0x9F.
                return new VBoxCanChannel(0x9F, vBoxCanInformation);
            }
		}

        /// <summary>
        /// The default 0xAF frame.
        /// </summary>
        public static VBoxCanChannel Default0xAF
		{
			// X and Y velocity are signed 16-bit values in bytes 0–1 and 2–3.
			get
            {
                // Both signals share Scale 0.005 and differ only in Name and StartBit.
                CanFullSignal[] fullSignal = new CanFullSignal[2]
                {
                    new CanFullSignal()
					{
						// At 0.005 m/s per raw unit, raw 2000 reads 10 m/s, and the range is
						// -163.84 to 163.835 m/s.
						Name = "X velocity",
						Units = "m/s",
						Identifier = 0xAF,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.005,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 0,
						Length = 16
					},
                    new CanFullSignal()
					{
						Name = "Y velocity",
						Units = "m/s",
						Identifier = 0xAF,
						DataLengthCode = 8,
						IsExtended = false,
						DataFormat = DataFormat.SignedBinary,
						ByteOrder = ByteOrder.BigEndian,
						Scale = 0.005,
						Offset = 0,
						Maximum = 0,
						Minimum = 0,
						StartBit = 16,
						Length = 16
					}
                };

                // The XVelocityCarFrame and YVelocityCarFrame display names follow the signal
                // order, and both pass false as the fourth argument.
                VBoxCanInformation[] vBoxCanInformation = new VBoxCanInformation[] 
                {
                    new VBoxCanInformation(CanChannelDisplayNames.XVelocityCarFrame, fullSignal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.YVelocityCarFrame, fullSignal[1], "", false)
                };

                // The two entries are returned under identifier 0xAF.
                return new VBoxCanChannel(0xAF, vBoxCanInformation);
            }
		}

#pragma warning restore 1591	// Missing XML Comment
    }
}
