/*
 * Builds the default CAN output layout for four VBOX messages, 0x301 through 0x304. Each message
 * is a static property that returns a VBoxCanChannel. Every getter fills a local CanFullSignal
 * array with one bit-field definition per value. It then wraps each signal, with a display name,
 * in a VBoxCanInformation and passes them in array order to the channel constructor, together with
 * the same identifier the signals carry. All signals are standard (non-extended) 8-byte frames in
 * Motorola byte order with zero offset, so under the usual raw × Scale + Offset rule a physical
 * value is the raw field times Scale.
 */
namespace Melmevo.VBox.Setup
{
    using Melmevo.DataSource;

    /// <summary>
    /// Used to create default can output messages.
    /// </summary>
    internal static partial class DefaultVboxCanOutput
    {
        /// <summary>
        /// Message 0x301 carries satellite count, time since midnight and latitude, as three
        /// signals matching the three VBoxCanInformation entries passed below.
        /// </summary>
        internal static VBoxCanChannel Default0x301
        {
            // Nothing is cached, so each read of this property constructs new signal and channel
            // objects.
            get
            {
                // The array length and indices are kept by hand, so adding a signal means growing
                // this size; otherwise the new index assignment throws IndexOutOfRangeException.
                CanFullSignal[] signal = new CanFullSignal[3];

                // The satellite count is an unsigned 8-bit field with scale 1, giving whole
                // numbers from 0 to 255.
                signal[0] = new CanFullSignal
                {
                    Name = "Sats",
                    Units = "Sats",
                    Identifier = 0x301,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 1.0,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 0,
                    Length = 8,
                    Group = "VBOX_1"
                };

                // Time is an unsigned 24-bit count of hundredths of a second, so raw 360000 gives
                // 3600 s. The 24-bit maximum, 16777215 × 0.01 = 167772.15 s, exceeds the 86400 s
                // in a day, so a full day fits.
                signal[1] = new CanFullSignal
                {
                    Name = "Time_Since_Midnight",
                    Units = "Seconds",
                    Identifier = 0x301,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 24,
                    Length = 24,
                    Group = "VBOX_1"
                };

                // The field is signed 32-bit so negative latitudes decode correctly; at 0.00001
                // minutes per count, raw 3000000 decodes to 30 minutes.
                signal[2] = new CanFullSignal
                {
                    Name = "Latitude",
                    Units = "Minutes",
                    Identifier = 0x301,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.00001,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 56,
                    Length = 32,
                    Group = "VBOX_1"
                };

                // Each VBoxCanInformation pairs a display name with the signal at the same array
                // position, and the identifier passed first matches the Identifier every signal
                // here carries. The final argument is false for all three entries.
                return new VBoxCanChannel(0x301, new VBoxCanInformation(CanChannelDisplayNames.Satellites, signal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.UtcTime, signal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.Latitude, signal[2], "", false));
            }
        }

        /// <summary>
        /// Message 0x302 carries longitude, ground speed in four units and heading, six signals in
        /// all.
        /// </summary>
        internal static VBoxCanChannel Default0x302
        {
            // Like the other getters, this builds a fresh set of objects on each access.
            get
            {
                // The array holds six entries, matching the six VBoxCanInformation arguments
                // below.
                CanFullSignal[] signal = new CanFullSignal[6];

                // Longitude uses the same signed 32-bit, 0.00001-minute encoding as latitude in
                // 0x301.
                signal[0] = new CanFullSignal
                {
                    Name = "Longitude",
                    Units = "Minutes",
                    Identifier = 0x302,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.00001,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 24,
                    Length = 32,
                    Group = "VBOX_2"
                };

                // This is the base speed field: unsigned 16 bits in hundredths of a knot, so raw
                // 1000 is 10.00 knots and the maximum, 65535, is 655.35 knots.
                signal[1] = new CanFullSignal
                {
                    Name = "Speed_knots",
                    Units = "Knots",
                    Identifier = 0x302,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 40,
                    Length = 16,
                    Group = "VBOX_2"
                };

                // It has the same StartBit and Length as the knots signal, so the one raw field is
                // decoded again with its scale pre-multiplied by 1.852 km/h per knot; raw 1000
                // gives 18.52 km/h. Moving the field means changing all four speed signals
                // together.
                signal[2] = new CanFullSignal
                {
                    Name = "Speed_kmh",
                    Units = "km/h",
                    Identifier = 0x302,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.01852,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 40,
                    Length = 16,
                    Group = "VBOX_2"
                };

                // The knots field is decoded again with scale 0.01 × 1.15078 mph per knot, so raw
                // 1000 gives 11.5078 mph.
                signal[3] = new CanFullSignal
                {
                    Name = "Speed_mph",
                    Units = "mph",
                    Identifier = 0x302,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.0115078,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 40,
                    Length = 16,
                    Group = "VBOX_2"
                };

                // The knots field is decoded again with scale 0.01 × 0.514444 m/s per knot, so raw
                // 1000 gives about 5.14 m/s.
                signal[4] = new CanFullSignal
                {
                    Name = "Speed_ms",
                    Units = "m/s",
                    Identifier = 0x302,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.00514444,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 40,
                    Length = 16,
                    Group = "VBOX_2"
                };

                // Heading is unsigned, in hundredths of a degree, so raw 18000 decodes to 180.00
                // degrees.
                signal[5] = new CanFullSignal
                {
                    Name = "Heading",
                    Units = "Degrees",
                    Identifier = 0x302,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 56,
                    Length = 16,
                    Group = "VBOX_2"
                };

                // The four speed entries pass true as the last argument, while longitude and
                // heading pass false; entry order follows the signal array.
                return new VBoxCanChannel(0x302, new VBoxCanInformation(CanChannelDisplayNames.Longitude, signal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedKnots, signal[1], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedKmh, signal[2], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedMph, signal[3], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.SpeedMs, signal[4], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.Heading, signal[5], "", false));
            }
        }

        /// <summary>
        /// Message 0x303 carries altitude, vertical velocity in four units and four one-bit status
        /// flags.
        /// </summary>
        internal static VBoxCanChannel Default0x303
        {
            get
            {
                // The nine signals match the nine VBoxCanInformation entries passed below.
                CanFullSignal[] signal = new CanFullSignal[9];

                // Altitude is signed 24-bit in hundredths of a metre, giving a range of −83886.08
                // to 83886.07 m; raw −150 decodes to −1.50 m.
                signal[0] = new CanFullSignal
                {
                    Name = "Altitude",
                    Units = "Metres",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 16,
                    Length = 24,
                    Group = "VBOX_3"
                };
                // This is the base vertical velocity field, signed 16-bit in hundredths of m/s, so
                // raw 250 gives 2.50 m/s and the span is −327.68 to 327.67 m/s.
                signal[1] = new CanFullSignal
                {
                    Name = "Vertical_Velocity_ms",
                    Units = "m/s",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 32,
                    Length = 16,
                    Group = "VBOX_3"
                };
                // It reads the same field as the m/s signal, scaled by 0.01 × 1.943844 knots per
                // m/s, so raw 250 gives about 4.86 knots.
                signal[2] = new CanFullSignal
                {
                    Name = "Vertical_Velocity_knots",
                    Units = "Knots",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.01943844,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 32,
                    Length = 16,
                    Group = "VBOX_3"
                };
                // It reads the same field, scaled by 0.01 × 3.6 km/h per m/s, so raw 250 gives
                // 9.00 km/h.
                signal[3] = new CanFullSignal
                {
                    Name = "Vertical_Velocity_kmh",
                    Units = "km/h",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.036,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 32,
                    Length = 16,
                    Group = "VBOX_3"
                };
                // It reads the same field, scaled by 0.01 × 2.236936 mph per m/s, so raw 250 gives
                // about 5.59 mph.
                signal[4] = new CanFullSignal
                {
                    Name = "Vertical_Velocity_mph",
                    Units = "mph",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.02236936,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 32,
                    Length = 16,
                    Group = "VBOX_3"
                };
                // This is a one-bit flag with scale 1, so it decodes only to 0 or 1; the other
                // three flags follow the same pattern at start bits 61, 60 and 58.
                signal[5] = new CanFullSignal
                {
                    Name = "Logging_Status",
                    Units = "On/Off",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 52,
                    Length = 1,
                    Group = "VBOX_3"
                };
                signal[6] = new CanFullSignal
                {
                    Name = "DGPS",
                    Units = "On/Off",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 61,
                    Length = 1,
                    Group = "VBOX_3"
                };
                signal[7] = new CanFullSignal
                {
                    Name = "Brake_trigger",
                    Units = "On/Off",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 60,
                    Length = 1,
                    Group = "VBOX_3"
                };
                signal[8] = new CanFullSignal
                {
                    Name = "Dual_Lock",
                    Units = "On/Off",
                    Identifier = 0x303,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 1,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 58,
                    Length = 1,
                    Group = "VBOX_3"
                };

                // Every entry here passes true as the last argument. The four flags use string
                // literals equal to their signal names instead of CanChannelDisplayNames members,
                // so renaming a signal does not rename its display entry.
                return new VBoxCanChannel(0x303, new VBoxCanInformation(CanChannelDisplayNames.Altitude, signal[0], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_ms, signal[1], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_knots, signal[2], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_kmh, signal[3], "", true),
                    new VBoxCanInformation(CanChannelDisplayNames.VerticalVelocity_mph, signal[4], "", true),
                    new VBoxCanInformation("Logging_Status", signal[5], "", true),
                    new VBoxCanInformation("DGPS", signal[6], "", true),
                    new VBoxCanInformation("Brake_trigger", signal[7], "", true),
                    new VBoxCanInformation("Dual_Lock", signal[8], "", true));
            }
        }

        /// <summary>
        /// Message 0x304 carries trigger distance plus longitudinal and lateral acceleration.
        /// </summary>
        internal static VBoxCanChannel Default0x304
        {
            get
            {
                // The three signals match the three entries passed to the channel below.
                CanFullSignal[] signal = new CanFullSignal[3];

                // Distance is an unsigned 32-bit field at 0.000078125 m per count, which is
                // 1/12800 m, so raw 12800 decodes to 1 m and the maximum, 4294967295, to about
                // 335544 m.
                signal[0] = new CanFullSignal
                {
                    Name = "Trig_Dist",
                    Units = "Metres",
                    Identifier = 0x304,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.00007812500,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 24,
                    Length = 32,
                    Group = "VBOX_4"
                };
                // Acceleration is a signed 16-bit field in hundredths of G, so raw −150 decodes to
                // −1.50 G and the span is −327.68 to 327.67 G.
                signal[1] = new CanFullSignal
                {
                    Name = "Longitudinal_acceleration",
                    Units = "G",
                    Identifier = 0x304,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 40,
                    Length = 16,
                    Group = "VBOX_4"
                };
                // It uses the same encoding as longitudinal acceleration, at start bit 56.
                signal[2] = new CanFullSignal
                {
                    Name = "Lateral_acceleration",
                    Units = "G",
                    Identifier = 0x304,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Motorola,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0.0,
                    Minimum = 0.0,
                    StartBit = 56,
                    Length = 16,
                    Group = "VBOX_4"
                };

                // All three entries pass false as the last argument, in the same order as the
                // signal array.
                return new VBoxCanChannel(0x304, new VBoxCanInformation(CanChannelDisplayNames.TriggerDistance, signal[0], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.LongitudinalAccelG, signal[1], "", false),
                    new VBoxCanInformation(CanChannelDisplayNames.LateralAccelG, signal[2], "", false));
            }
        }
    }
}
