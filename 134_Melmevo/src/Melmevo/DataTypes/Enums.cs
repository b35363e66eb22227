using System;
using Melmevo.DataTypes.Properties;
using System.ComponentModel;

namespace Melmevo.DataTypes
{
    /// <summary>
    /// Display text for each member comes from the globalised converter, which looks up localised
    /// resource strings.
    /// </summary>
    [TypeConverter(typeof(Globalized_Enum.GlobalizedEnumConverter))]
    public enum SpeedFormat
    {
        KMH,
        MPH,
        Knots,
        MetresPerSecond,
        FeetPerSecond
    }

    [TypeConverter(typeof(Globalized_Enum.GlobalizedEnumConverter))]
    public enum DistanceFormat
    {
        Metres,
        Feet
    }

    [TypeConverter(typeof(Globalized_Enum.GlobalizedEnumConverter))]
    public enum AccelerationFormat
    {
        G,
        metresPerSecondSquared,
        feetPerSecondSquared
    }

    [TypeConverter(typeof(Globalized_Enum.GlobalizedEnumConverter))]
    public enum LatLongFormat
    {
        dddmm,
        mmmm,
        Decimal = mmmm
    }

    [TypeConverter(typeof(Globalized_Enum.GlobalizedEnumConverter))]
    public enum TimeFormat
    {
        SecondsSinceMidnight,
        hhmmss,
        hhmmss_NoSeparator
    }

    /// <summary>
    /// The no member is 0, so an unset field means negative values are not allowed.
    /// </summary>
    public enum AllowNegativeValue
    {
        no,
        yes
    }

    public enum FormatOptions
    {
        VBO,
        Display,
        CSV = VBO,
        Export = VBO,
        // The split-file writer's options: both keep the decimal places asked for.
        Normal = Display,
        Minutes = Display
    }

    /// <summary>
    /// Uses its own converter; NA is listed last, after the real split types.
    /// </summary>
    [TypeConverter(typeof(Globalized_Enum.GlobalizedSplitTypeEnumConverter))]
    public enum splitType
    {
        startFinish,
        finish,
        split,
        sectorStart, 
        sectorEnd,
        NA,

        // Names the split-file code uses for the same types.
        StartFinish = startFinish, Finish = finish, Split = split
    }

    /// <summary>
    /// Explicit codes identify the logger model, so existing members must keep their values; new
    /// models take the next unused code.
    /// </summary>
    public enum VBOXTypes
    {
        /// <summary>
        ///CAN8, CAN312
        /// </summary>
        Unknown = 0x00,

        /// <summary>
        ///VBOX 03i
        /// </summary>
        VBOX3i = 0x01,

        /// <summary>
        ///VBOX II
        /// </summary>
        VBOXII = 0x02,

        /// <summary>
        ///VBOX 03
        /// </summary>
        VBOX3 = 0x03,

        /// <summary>
        ///VBOX SX
        /// </summary>
        VB2SX = 0x04,

        /// <summary>
        ///VBOX 2100
        /// </summary>
        VB2100 = 0x05,

        /// <summary>
        ///VBOX Mini
        /// </summary>
        VBOXMini = 0x06,

        /// <summary>
        ///VBOX SX2
        /// </summary>
        VB2SX2 = 0x07,

        /// <summary>
        ///VBOX SL
        /// </summary>
        VB2SL = 0x08,

        /// <summary>
        ///10hz VBOX SX
        /// </summary>
        VBSX10 = 0x09,

        /// <summary>
        ///3 Series Type 2
        /// </summary>
        VB3TR2 = 0x0A,

        /// <summary>
        ///3 Series Type 3
        /// </summary>
        VB3TR3 = 0x0B,

        /// <summary>
        /// Video VBOX
        /// </summary>
        VideoVBOX = 0x0C,

        /// <summary>
        /// VBOX Micro
        /// </summary>
        VBOXMicro = 0x0D,

        /// <summary>
        /// Brake Test Speed Sensor
        /// </summary>
        BrakeTestSpeedSensor = 0x0E,

        // Names the text-file loaders use for the same models.
        VBOX_Unknown = Unknown, VBOX_3i = VBOX3i, VBOX_Mini = VBOXMini, VBOX_II_SX = VB2SX, VBOX_Sport = VB2SL, VBOX_II_SX_10 = VBSX10
    }

    /// <summary>
    /// Selects whether trigger event times are held as seconds or as counts.
    /// </summary>
    public enum triggerEventTimeFormat { seconds, counts };
}
