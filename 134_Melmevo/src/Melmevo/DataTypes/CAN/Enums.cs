using System;
using System.ComponentModel;

namespace Melmevo.DataTypes.CAN
{
    /// <summary>
    /// All CAN enums share one globalised converter for their display text.
    /// </summary>
    [TypeConverter(typeof(Globalized_Enum.GlobalizedCANSignalTypeEnumConverter))]
    public enum CANTranChannels
    {
        Lights,
        Brake,
        Reverse,
        RPM,
        Speed,
        IgnitionKey
    }

    [TypeConverter(typeof(Globalized_Enum.GlobalizedCANSignalTypeEnumConverter))]
    public enum CANTranOutputTypes
    {
        Frequency,
        Level,

        // Output types the CAN TRAN table and CAN database loaders set.
        Stop, Continuous, Standard, Extended
    }

    [TypeConverter(typeof(Globalized_Enum.GlobalizedCANSignalTypeEnumConverter))]
    public enum CANTranPriorities
    {
        /// <summary>
        /// Eight priority levels, Level0 to Level7; Level0 is the default in FullCAN.
        /// </summary>
        Level0,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
        Level7
    }

    /// <summary>
    /// Order sets the underlying values, so reordering changes any stored or serialised value.
    /// </summary>
    [TypeConverter(typeof(Globalized_Enum.GlobalizedCANSignalTypeEnumConverter))]
    public enum DataFormats
    {
        Signed,
        Unsigned,
        PseudoSigned,
        Double,
        Single,

        // Names the CAN database loaders use for the same formats.
        SIGNED = Signed, UNSIGNED = Unsigned, FLOAT = Single, DOUBLE = Double,

        // Formats the CAN TRAN table reader sets.
        ASCII = Single + 1, Real, Always
    }

    [TypeConverter(typeof(Globalized_Enum.GlobalizedCANSignalTypeEnumConverter))]
    public enum Endians
    {
        Intel,
        Motorola,

        // Names the CAN database loaders use for the same byte orders.
        LITTLE = Intel, LSB = Intel, BIG = Motorola, MSB = Motorola
    }

    [TypeConverter(typeof(Globalized_Enum.GlobalizedCANSignalTypeEnumConverter))]
    public enum IdFormats
    {
        Extended,
        Standard,

        // Names the CAN database loaders use for the same formats.
        EXTENDED = Extended, STANDARD = Standard
    }
}
