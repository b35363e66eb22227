/*
 * Builds the default CAN output layout for six message identifiers, one property per message. Each
 * property returns a VBoxCanChannel whose list of VBoxCanInformation entries ties a display name
 * to a CanFullSignal. Every signal is a little-endian (Intel) bit field inside a standard 8-byte
 * frame, and its Identifier is the decimal form of the channel's hex id, so 0x75 is 117. The
 * properties are expression-bodied, so each read builds new channel and signal objects. A caller
 * can therefore change what it gets back without altering the defaults any later read returns.
 * With a signal read as raw × Scale + Offset, the fixed Offset of 0 makes every value a plain
 * multiple of Scale.
 */
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    internal static partial class DefaultVboxCanOutput
    {
        /// <summary>
        /// Packs three signed 16-bit acceleration fields at bits 0, 16 and 32, each scaled by
        /// 0.0004 G, and leaves bits 48–63 unmapped. A raw value of 2500 gives 2500 × 0.0004 = 1 G.
        /// The signed range −32768…32767 spans about ±13.1 G.
        /// </summary>
        internal static VBoxCanChannel Default0x75 =>
            new VBoxCanChannel(0x75, new[]
            {

                new VBoxCanInformation(CanChannelDisplayNames.LongitudinalAccelG,
                    new CanFullSignal
                    {
                        Name = "Longitudinal accel.",
                        Units = @"G",
                        Identifier = 117,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.0004,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 16
                    }, "", false),

                new VBoxCanInformation(CanChannelDisplayNames.LateralAccelG,
                    new CanFullSignal
                    {
                        Name = "Lateral accel.",
                        Units = @"G",
                        Identifier = 117,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.0004,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 16,
                        Length = 16
                    }, "", false),
                new VBoxCanInformation(CanChannelDisplayNames.ImuZAccel,
                    new CanFullSignal
                    {
                        Name = "IMU Z accel.",
                        Units = @"G",
                        Identifier = 117,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.0004,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 16
                    }, "", false)

            });
        /// <summary>
        /// Holds two signed 16-bit fields and leaves bytes 4–7 unmapped. The inverse path radius at
        /// bit 0 uses a scale of 0.0001, so raw 100 reads as 0.01 and the field can reach about
        /// ±3.2767. The slip angle at bit 16 uses 0.01°, so raw −250 is −2.5° and the limits are
        /// ±327.67°.
        /// </summary>
        internal static VBoxCanChannel Default0x83 =>

            new VBoxCanChannel(0x83, new[]
                        {

                new VBoxCanInformation(CanChannelDisplayNames.InverseRadiusPath,
                    new CanFullSignal
                    {
                        Name = "Inverse path radius",
                        Units = @"m",
                        Identifier = 131,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.0001,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 16
                    }, "", false),
                                        new VBoxCanInformation(CanChannelDisplayNames.SlipAngle,
                    new CanFullSignal
                    {
                        Name = "Slip angle",
                        Units = @"°",
                        Identifier = 131,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 16,
                        Length = 16
                      }, "", false)               });

        /// <summary>
        /// Fills all 64 bits with four 16-bit fields at 0.01° each. Roll and pitch are signed, so
        /// they cover ±327.67°. The two heading fields at bits 32 and 48 are unsigned, giving
        /// 0…655.35°, which fits a 0–360° heading without a sign bit. Raw 18000 reads as 180.00°.
        /// </summary>
        internal static VBoxCanChannel Default0x95 =>


            new VBoxCanChannel(0x95, new[]
                        {

                new VBoxCanInformation(CanChannelDisplayNames.RollImu,
                    new CanFullSignal
                    {
                        Name = "Roll IMU",
                        Units = "°",
                        Identifier = 149,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 16
                    }, "", false),

                new VBoxCanInformation(CanChannelDisplayNames.PitchImu,
                    new CanFullSignal
                    {
                        Name = "Pitch IMU",
                        Units = @"°",
                        Identifier = 149,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 16,
                        Length = 16
                    }, "", false),

                                new VBoxCanInformation(CanChannelDisplayNames.RobotHeadingAltavio,
                    new CanFullSignal
                    {
                        Name = "Robot heading Altavio",
                        Units = @"°",
                        Identifier = 149,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 16
                    }, "", false),
                                new VBoxCanInformation(CanChannelDisplayNames.Heading,
                    new CanFullSignal
                    {
                        Name = "Heading",
                        Units = "°",
                        Identifier = 149,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 48,
                        Length = 16
                    }, "", false)
            });
        /// <summary>
        /// Uses one unsigned 32-bit field in the low half of the frame, counting in 0.01 s steps;
        /// bits 32–63 are unmapped. A full day of 86400 s is raw 8,640,000. The 32-bit maximum of
        /// 4,294,967,295 reaches about 42.9 million seconds, far beyond one day.
        /// </summary>
        internal static VBoxCanChannel Default0x9C =>

            new VBoxCanChannel(0x9C, new[]
            {
                new VBoxCanInformation(CanChannelDisplayNames.UtcTime,
                    new CanFullSignal
                    {
                        Name = "Time since midnight UTC",
                        Units = "seconds",
                        Identifier = 156,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Unsigned,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.01,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 32
                    }, "", false)
            });
        /// <summary>
        /// Splits the frame into two signed 32-bit fields, latitude at bit 0 and longitude at bit
        /// 32, each scaled by 0.0000001°. Raw 515,000,000 gives 51.5°. The signed 32-bit range of
        /// about ±214.7° covers ±180° longitude.
        /// </summary>
        internal static VBoxCanChannel Default0x9F =>


            new VBoxCanChannel(0x9F, new[]
            {
                new VBoxCanInformation(CanChannelDisplayNames.LatitudeAltavio,
                    new CanFullSignal
                    {
                        Name = "Latitude",
                        Units = "°",
                        Identifier = 159,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.0000001,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 32
                    }, "", false),

                new VBoxCanInformation(CanChannelDisplayNames.LongitudeAltavio,
                    new CanFullSignal
                    {
                        Name = "Longitude",
                        Units = "°",
                        Identifier = 159,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.0000001,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 32,
                        Length = 32
                    }, "", false)
            });
        /// <summary>
        /// Maps two signed 16-bit velocity fields at bits 0 and 16 with a scale of 0.005 m/s,
        /// leaving bytes 4–7 unmapped. Raw 2000 reads as 10 m/s, and the signed range allows about
        /// ±163.8 m/s.
        /// </summary>
        internal static VBoxCanChannel Default0xAF =>
            new VBoxCanChannel(0xAF, new[]
            {
                new VBoxCanInformation(CanChannelDisplayNames.XVelocityCarFrame,
                    new CanFullSignal
                    {
                        Name = "X velocity",
                        Units = "m/s",
                        Identifier = 175,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.005,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 0,
                        Length = 16
                    }, "", false),

                new VBoxCanInformation(CanChannelDisplayNames.YVelocityCarFrame,
                    new CanFullSignal
                    {
                        Name = "Y velocity",
                        Units = "m/s",
                        Identifier = 175,
                        DataLengthCode = 8,
                        IsExtended = false,
                        DataFormat = DataFormat.Signed,
                        ByteOrder = ByteOrder.Intel,
                        Scale = 0.005,
                        Offset = 0,
                        Maximum = 0,
                        Minimum = 0,
                        StartBit = 16,
                        Length = 16
                    }, "", false)
            });
    }
}
