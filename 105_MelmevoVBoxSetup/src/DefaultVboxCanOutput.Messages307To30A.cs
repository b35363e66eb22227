/*
 * Supplies default CAN output definitions for four standard-format frames, 0x307 to 0x30A, as one
 * part of a partial static class. Each property builds a new VBoxCanChannel on every read, because
 * its expression body runs the constructors each time, so callers can change a returned channel
 * without altering later defaults. A channel pairs its numeric identifier with an array of
 * VBoxCanInformation entries. Each entry wraps a CanFullSignal whose Identifier repeats the
 * channel's number, so both values must change together. Several entries read one raw field and
 * differ only in Scale, giving the same quantity in different units.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    internal static partial class DefaultVboxCanOutput
    {
        /// <summary>
        /// Frame 0x307 (775 decimal) carries lateral velocity, roll angle and longitudinal velocity
        /// as signed 16-bit Intel-order fields in group VBOX_7. Each velocity field is listed four
        /// times with identical StartBit, Length and format, so all four read the same raw value.
        /// Their scales derive from the km/h scale of 0.01: knots uses 0.01 × 0.539957, mph 0.01 ×
        /// 0.621371 and m/s 0.01 ÷ 3.6. A raw 1000 therefore gives 10 km/h, 5.39957 knots, 6.21371
        /// mph or 2.77778 m/s, and a raw −1000 gives the negatives. Roll angle is a single entry at
        /// 0.01 degree per count, and it is the only entry here that passes false as the last
        /// argument.
        /// </summary>
        internal static VBoxCanChannel Default0x307 => new VBoxCanChannel(775, new[]
        {
            new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityKnots,
                new CanFullSignal
                {
                    Name = "Lateral_Velocity_knots",
                    Units = "knots",
                    Identifier = 775,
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
                    Group = "VBOX_7",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityKmh,
                new CanFullSignal
                {
                    Name = "Lateral_Velocity_kmh",
                    Units = "km/h",
                    Identifier = 775,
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
                    Group = "VBOX_7",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityMph,
                new CanFullSignal
                {
                    Name = "Lateral_Velocity_mph",
                    Units = "mph",
                    Identifier = 775,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 0.00621371,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 8,
                    Length = 16,
                    Group = "VBOX_7",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.LateralVelocityMs,
                new CanFullSignal
                {
                    Name = "Lateral_Velocity_ms",
                    Units = "m/s",
                    Identifier = 775,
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
                    Group = "VBOX_7",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.RollAngle,
                new CanFullSignal
                {
                    Name = "Roll_Angle",
                    Units = "degrees",
                    Identifier = 775,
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
                    Group = "VBOX_7",
                },
                "", false),
            new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityKnots,
                new CanFullSignal
                {
                    Name = "Longitudinal_Velocity_knots",
                    Units = "knots",
                    Identifier = 775,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 0.00539957,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16,
                    Group = "VBOX_7",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityKmh,
                new CanFullSignal
                {
                    Name = "Longitudinal_Velocity_kmh",
                    Units = "km/h",
                    Identifier = 775,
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
                    Group = "VBOX_7",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityMph,
                new CanFullSignal
                {
                    Name = "Longitudinal_Velocity_mph",
                    Units = "mph",
                    Identifier = 775,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 0.00621371,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16,
                    Group = "VBOX_7",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.LongitudinalVelocityMs,
                new CanFullSignal
                {
                    Name = "Longitudinal_Velocity_ms",
                    Units = "m/s",
                    Identifier = 775,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 0.00277778,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16,
                    Group = "VBOX_7",
                },
                "", true)
        });

        /// <summary>
        /// Frame 0x308 (776) holds a 48-bit signed latitude in minutes at 1E-07 per count, so a raw
        /// 10,000,000 decodes to 1 minute and a raw −10,000,000 to −1 minute. A 48-bit raw count
        /// does not fit in 32 bits, so any code that holds it must use a wider integer. Position
        /// quality and solution type are 8-bit unsigned fields at scale 1.0 with empty units, so
        /// their raw values 0 to 255 pass through unchanged. All three entries share group VBOX_8
        /// and pass false as the last argument.
        /// </summary>
        internal static VBoxCanChannel Default0x308 => new VBoxCanChannel(776, new[]
        {
            new VBoxCanInformation(CanChannelDisplayNames.Latitude_48Bit,
                new CanFullSignal
                {
                    Name = "Latitude_48bit",
                    Units = "Minutes",
                    Identifier = 776,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 1E-07,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 48,
                    Group = "VBOX_8",
                },
                "", false),
            new VBoxCanInformation(CanChannelDisplayNames.PositionQuality,
                new CanFullSignal
                {
                    Name = "Position_Quality",
                    Units = "",
                    Identifier = 776,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 1.0,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 48,
                    Length = 8,
                    Group = "VBOX_8",
                },
                "", false),
            new VBoxCanInformation(CanChannelDisplayNames.SolutionType,
                new CanFullSignal
                {
                    Name = "Solution_Type",
                    Units = "",
                    Identifier = 776,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 1.0,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 8,
                    Group = "VBOX_8",
                },
                "", false),
        });

        /// <summary>
        /// Frame 0x309 (777) pairs a 48-bit signed longitude, scaled like the latitude in 0x308,
        /// with an unsigned 16-bit speed in group VBOX_9. Here knots is the base unit at 0.01 per
        /// count, and the other three scales follow from it: km/h uses 0.01 × 1.852, mph 0.01 ×
        /// 1.15078 and m/s 0.01 × 0.5144444. A raw 1000 therefore reads as 10 knots, 18.52 km/h,
        /// 11.5078 mph or 5.144444 m/s. Because the field is unsigned, the raw count runs from 0 to
        /// 65535, so the largest knots value is 655.35. Only the four speed entries pass true as
        /// the last argument.
        /// </summary>
        internal static VBoxCanChannel Default0x309 => new VBoxCanChannel(777, new[]
        {
            new VBoxCanInformation(CanChannelDisplayNames.Longitude_48Bit,
                new CanFullSignal
                {
                    Name = "Longitude_48bit",
                    Units = "Minutes",
                    Identifier = 777,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Signed,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 1E-07,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 40,
                    Length = 48,
                    Group = "VBOX_9",
                },
                "", false),
            new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKnots,
                new CanFullSignal
                {
                    Name = "Robot_Nav_Speed_knots",
                    Units = "Knots",
                    Identifier = 777,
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
                    Group = "VBOX_9",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedKmh,
                new CanFullSignal
                {
                    Name = "Robot_Nav_Speed_kmh",
                    Units = "km/h",
                    Identifier = 777,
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
                    Group = "VBOX_9",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMph,
                new CanFullSignal
                {
                    Name = "Robot_Nav_Speed_mph",
                    Units = "mph",
                    Identifier = 777,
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
                    Group = "VBOX_9",
                },
                "", true),
            new VBoxCanInformation(CanChannelDisplayNames.RobotNavSpeedMs,
                new CanFullSignal
                {
                    Name = "Robot_Nav_Speed_ms",
                    Units = "m/s",
                    Identifier = 777,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.Unsigned,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 0.005144444,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 16,
                    Group = "VBOX_9",
                },
                "", true),
        });

        /// <summary>
        /// Frame 0x30A (778) describes two 32-bit fields, range in metres and relative speed in
        /// km/h, both at 0.01 per count. They use DataFormat.SpecialVbox rather than the Signed or
        /// Unsigned formats used by the other frames. By Scale alone, a count of 100 maps to 1
        /// metre or 1 km/h. Unlike the other frames, these signals set no Group, so Group keeps
        /// whatever value CanFullSignal gives it by default. Both entries pass false as the last
        /// argument.
        /// </summary>
        internal static VBoxCanChannel Default0x30A => new VBoxCanChannel(778, new[]
        {
            new VBoxCanInformation(CanChannelDisplayNames.RangeTg1,
                new CanFullSignal
                {
                    Name = "Range_tg1",
                    Units = "Metres",
                    Identifier = 778,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.SpecialVbox,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 24,
                    Length = 32,
                },
                "", false),
            new VBoxCanInformation(CanChannelDisplayNames.RelSpdTg1,
                new CanFullSignal
                {
                    Name = "RelSpd_tg1",
                    Units = "km/h",
                    Identifier = 778,
                    DataLengthCode = 8,
                    IsExtended = false,
                    DataFormat = DataFormat.SpecialVbox,
                    ByteOrder = ByteOrder.Intel,
                    Scale = 0.01,
                    Offset = 0,
                    Maximum = 0,
                    Minimum = 0,
                    StartBit = 56,
                    Length = 32,
                },
                "", false),
        });
    }
}
