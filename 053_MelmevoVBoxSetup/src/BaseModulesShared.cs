/*
 * Defines enums used across the setup code, most of whose members carry a LocalizableDescription
 * attribute naming a key in BaseModulesResources. It also defines two structs with sequential,
 * one-byte-packed layout that fix how channel records are arranged as bytes. Several enums use
 * explicit numbers that are not simple indices, so the stored number is what counts when values
 * are cast to or from raw integers.
 */
using System.Runtime.InteropServices;
using System;
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    #region enums
    /// <summary>
    /// No explicit values are given, so Celsius, Fahrenheit and Kelvin are 0, 1 and 2 in
    /// declaration order, and inserting a member would shift the values after it.
    /// </summary>
    public enum TemperatureUnit
    {
        [LocalizableDescription("CelsiusAbbreviation", typeof(BaseModulesResources))]
        Celsius,
        [LocalizableDescription("FahrenheitAbbreviation", typeof(BaseModulesResources))]
        Fahrenheit,
        [LocalizableDescription("KelvinAbbreviation", typeof(BaseModulesResources))]
        Kelvin
    }

    /// <summary>
    /// Members combine bitwise, for example Can | Can2 gives 0x11, and Off (0) is the empty set. On
    /// is 0xff, which sets every bit of the low byte, so it covers each named flag as well as the
    /// unnamed bits 0x04, 0x08, 0x40 and 0x80.
    /// </summary>
    [Flags]
    public enum _CanTermination
    {
        [LocalizableDescription("Off", typeof(BaseModulesResources))]
        Off = 0x00,
        [LocalizableDescription("CanTermination_Can", typeof(BaseModulesResources))]
        Can = 0x01,
        [LocalizableDescription("CanTermination_Rs232", typeof(BaseModulesResources))]
        Rs232 = 0x02,
        [LocalizableDescription("CanTermination_Can2", typeof(BaseModulesResources))]
        Can2 = 0x10,
        [LocalizableDescription("CanTermination_Vci2", typeof(BaseModulesResources))]
        Vci2 = 0x20,
        // Switches all inputs on
        [LocalizableDescription("CanTermination_On", typeof(BaseModulesResources))]
        On = 0xff
    }

    /// <summary>
    /// NotUsed is -1, outside the 0 to 3 range used by the real comparisons, so it can mark an
    /// unused condition without colliding with one of them.
    /// </summary>
    public enum _AdvancedLogCondition
    {
        [LocalizableDescription("AdvancedLogCondition_NotUsed", typeof(BaseModulesResources))]
        NotUsed = -1,
        [LocalizableDescription("Equal", typeof(BaseModulesResources))]
        Equal = 0,
        [LocalizableDescription("AdvancedLogCondition_GreaterThanOrEqual", typeof(BaseModulesResources))]
        GreaterThanOrEqual = 1,
        [LocalizableDescription("LessThan", typeof(BaseModulesResources))]
        LessThan = 2,
        [LocalizableDescription("NotEqual", typeof(BaseModulesResources))]
        NotEqual = 3
    };

    /// <summary>
    /// The underlying values 0 to 3 are plain indices and not the hour counts the names spell out,
    /// so Twelve is stored as 1.
    /// </summary>
    public enum VBoxManagerTimeBase
    {
        [LocalizableDescription("VBoxManagerTimeBase_Six", typeof(BaseModulesResources))]
        Six = 0,
        [LocalizableDescription("VBoxManagerTimeBase_Twelve", typeof(BaseModulesResources))]
        Twelve = 1,
        [LocalizableDescription("VBoxManagerTimeBase_TwentyFour", typeof(BaseModulesResources))]
        TwentyFour = 2,
        [LocalizableDescription("VBoxManagerTimeBase_OneHundredTwenty", typeof(BaseModulesResources))]
        OneHundredTwenty = 3
    }

    /// <summary>
    /// Each value is the named distance times 100, for example ZeroPointTwoFive = 25 and Two = 200,
    /// so the stored integer is in hundredths of the unit the names use.
    /// </summary>
    public enum _AdasSmoothingDistance
    {
        [LocalizableDescription("AdasSmoothingDistance_Zero", typeof(BaseModulesResources))]
        Zero = 0,
        [LocalizableDescription("AdasSmoothingDistance_ZeroPointTwoFive", typeof(BaseModulesResources))]
        ZeroPointTwoFive = 25,
        [LocalizableDescription("AdasSmoothingDistance_ZeroPointFive", typeof(BaseModulesResources))]
        ZeroPointFive = 50,
        [LocalizableDescription("AdasSmoothingDistance_One", typeof(BaseModulesResources))]
        One = 100,
        [LocalizableDescription("AdasSmoothingDistance_Two", typeof(BaseModulesResources))]
        Two = 200
    }

    /// <summary>
    /// Like the time base, these are sequential indices 0 to 3 rather than the speeds in the names.
    /// </summary>
    public enum VBoxManagerSpeedRange
    {
        [LocalizableDescription("VBoxManagerSpeedRange_ZeroToTen", typeof(BaseModulesResources))]
        ZeroToTen = 0,
        [LocalizableDescription("VBoxManagerSpeedRange_ZeroToFifty", typeof(BaseModulesResources))]
        ZeroToFifty = 1,
        [LocalizableDescription("VBoxManagerSpeedRange_ZeroToOneHundred", typeof(BaseModulesResources))]
        ZeroToOneHundred = 2,
        [LocalizableDescription("VBoxManagerSpeedRange_ZeroToTwoHundred", typeof(BaseModulesResources))]
        ZeroToTwoHundred = 3
    }

    public enum VBoxManagerDisplayDirection
    {
        [LocalizableDescription("VBoxManagerDisplayDirection_LeftHand", typeof(BaseModulesResources))]
        LeftHand = 0,
        [LocalizableDescription("VBoxManagerDisplayDirection_RightHand", typeof(BaseModulesResources))]
        RightHand = 1
    }

    /// <summary>
    /// This enum and the two that follow have no description attributes and no explicit numbers, so
    /// their members are numbered from 0 in declaration order.
    /// </summary>
    public enum VehicleSeparationDistanceUnits
    {
        Metres,
        Feet
    }

    public enum VehicleSeparationSpeedUnits
    {
        KilometresPerHour,
        MilesPerHour
    }

    public enum VehicleSurveySelectedPoints
    {
        None,
        Original,
        Reordered
    }

    public enum _DgpsMode
    {
        [LocalizableDescription("None", typeof(BaseModulesResources))]
        None = 0,
        [LocalizableDescription("DgpsMode_Sbas", typeof(BaseModulesResources))]
        Sbas = 1,
        [LocalizableDescription("DgpsMode_Rtcm", typeof(BaseModulesResources))]
        Rtcm = 2,
        [LocalizableDescription("DgpsMode_Melmevo", typeof(BaseModulesResources))]
        Melmevo = 3,
        [LocalizableDescription("DgpsMode_Cmr", typeof(BaseModulesResources))]
        Cmr = 4,
        [LocalizableDescription("DgpsMode_RtcmV3", typeof(BaseModulesResources))]
        RtcmV3 = 5,
        [LocalizableDescription("DgpsMode_Waas", typeof(BaseModulesResources))]
        Waas = 6,
        [LocalizableDescription("DgpsMode_Dgps40cm", typeof(BaseModulesResources))]
        Dgps40cm = 7,
        [LocalizableDescription("DgpsMode_Dgps20cm", typeof(BaseModulesResources))]
        Dgps20cm = 8,
        [LocalizableDescription("DgpsMode_MovingBaseBase", typeof(BaseModulesResources))]
        MovingBaseBase = 9,
        [LocalizableDescription("DgpsMode_MovingBaseRover", typeof(BaseModulesResources))]
        MovingBaseRover = 10,
        [LocalizableDescription("DgpsMode_LocalBaseStation", typeof(BaseModulesResources))]
        LocalBaseStation = 11,
        [LocalizableDescription("DgpsMode_Melmevo20cm", typeof(BaseModulesResources))]
        Melmevo20cm = 12,
        /// <summary>
        /// Values run from 0 to 13 without gaps. Topnet's resource key is DgpsMode_NTRIP, unlike
        /// the other members, whose keys follow their own names.
        /// </summary>
        [LocalizableDescription("DgpsMode_NTRIP", typeof(BaseModulesResources))]
        Topnet = 13,
    }

    /// <summary>
    /// The values do not follow the rates in order. TwentyHz is 0 and TenHz is 255, while the other
    /// rates each take a single bit from 2 to 64, so a raw value only maps to a member on an exact
    /// match.
    /// </summary>
    public enum _SerialOutputRate
    {
        [LocalizableDescription("TwentyHz", typeof(BaseModulesResources))]
        TwentyHz = 0,
        [LocalizableDescription("OneHundredHz", typeof(BaseModulesResources))]
        OneHundredHz = 2,
        [LocalizableDescription("FiftyHz", typeof(BaseModulesResources))]
        FiftyHz = 4,
        [LocalizableDescription("TenHz", typeof(BaseModulesResources))]
        TenHz = 255,
        [LocalizableDescription("FiveHz", typeof(BaseModulesResources))]
        FiveHz = 8,
        [LocalizableDescription("TwoHz", typeof(BaseModulesResources))]
        TwoHz = 16,
        [LocalizableDescription("OneHz", typeof(BaseModulesResources))]
        OneHz = 32,
        [LocalizableDescription("ZeroPointFiveHz", typeof(BaseModulesResources))]
        ZeroPointFiveHz = 64
    }

    /// <summary>
    /// Only 0 and 255 are named, so any other stored byte casts to an unnamed value.
    /// </summary>
    public enum VBoxManagerSpeedUnits
    {
        [LocalizableDescription("MilesPerHour", typeof(BaseModulesResources))]
        MilesPerHour = 0,
        [LocalizableDescription("KilometresPerHour", typeof(BaseModulesResources))]
        KilometresPerHour = 255
    }

    public enum WheelSpeedControlState
    {
        Unknown,
        Configured,
        ShowAddButton,
        ShowInputTypeSelection,
        ShowLoggedChannels,
        ShowCanDatabase
    }

    /// <summary>
    /// Because the underlying type is byte, each value occupies one byte, matching BarCode's 0xff.
    /// </summary>
    public enum VinMaskType : byte
    {
        [LocalizableDescription("VinMaskType_Can", typeof(BaseModulesResources))]
        Can = 0x00,
        // the GalviVan module's other masks (117)
        Asterisk = 0x01,
        AutomationControlSystem = 0x02,
        [LocalizableDescription("VinMaskType_BarCode", typeof(BaseModulesResources))]
        BarCode = 0xff
    }
    #endregion

    #region structs
    /// <summary>
    /// Pack = 1 removes padding, so the one-byte Index directly follows ModuleId in the marshalled
    /// layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct _ChannelInfo_t
    {
        public Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId ModuleId;	// Denotes what type of channel it is
        public byte Index;
    }
    #endregion

}

namespace Melmevo.VBox.Setup.Shared_Structures
{
    using Melmevo.VBox.Setup.Eeprom;

        /// <summary>
        /// Size = 41 sets the marshalled size to at least 41 bytes, and the fields are laid out in
        /// declaration order, so reordering them moves every byte offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 41)]
        public struct ChannelDefinition
        {
            public StringElevenBytes Name;

            public StringTenBytes Units;

            public ChannelScaleOffsetDefinition ScaleOffset;

            public ChannelExtraInformationDefinition ExtraInformationAndStatus;
        }
}
