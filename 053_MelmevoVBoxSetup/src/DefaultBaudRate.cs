using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Member values are the rate in kbit/s, so the numeric value of a member can be read directly
    /// as the rate, e.g. 500 means 500 kbit/s.
    /// </summary>
    public enum DefaultBaudRate
    {
        /// <summary>
        /// Custom is zero because it carries no rate of its own.
        /// </summary>
        [LocalizableDescriptionAttribute(nameof(BaseModulesResources.DefaultBaudRate_Custom), typeof(BaseModulesResources))]
        Custom = 0,

        [LocalizableDescriptionAttribute(nameof(BaseModulesResources.DefaultBaudRate_OneMHz), typeof(BaseModulesResources))]
        OneMHz = 1000,

        [LocalizableDescriptionAttribute(nameof(BaseModulesResources.DefaultBaudRate_FiveHundredKHz), typeof(BaseModulesResources))]
        FiveHundredKHz = 500,

        [LocalizableDescriptionAttribute(nameof(BaseModulesResources.DefaultBaudRate_TwoHundredFiftyKHz), typeof(BaseModulesResources))]
        TwoHundredFiftyKHz = 250,

        [LocalizableDescriptionAttribute(nameof(BaseModulesResources.DefaultBaudRate_OneHundredTwentyFiveKHz), typeof(BaseModulesResources))]
        OneHundredTwentyFiveKHz = 125,

        // Names the module files of other generations use for the same rates (the default rate is 500 kbit/s); CAN FD data rates.
        UserEntry = Custom,
        _default = FiveHundredKHz,
        OneHundred0Kbps = OneMHz,
        Baud1000 = OneMHz,
        _1000 = OneMHz,
        OneMeg = OneMHz,
        Kbps1M = OneMHz,
        FiveHundredKbps = FiveHundredKHz,
        Baud500 = FiveHundredKHz,
        _500 = FiveHundredKHz,
        FiveHundred = FiveHundredKHz,
        FiveHundredK = FiveHundredKHz,
        Kbps500 = FiveHundredKHz,
        TwoHundredAndFiftyKbps = TwoHundredFiftyKHz,
        Baud250 = TwoHundredFiftyKHz,
        _250 = TwoHundredFiftyKHz,
        TwoHundredAndFiftyK = TwoHundredFiftyKHz,
        Kbps250 = TwoHundredFiftyKHz,
        OneHundredAndTwentyFiveKbps = OneHundredTwentyFiveKHz,
        Baud125 = OneHundredTwentyFiveKHz,
        _125 = OneHundredTwentyFiveKHz,
        OneHundredAndTwentyFiveK = OneHundredTwentyFiveKHz,
        Kbps125 = OneHundredTwentyFiveKHz,
        BAUD_1000 = OneMHz,
        BAUD_500 = FiveHundredKHz,
        BAUD_250 = TwoHundredFiftyKHz,
        BAUD_125 = OneHundredTwentyFiveKHz,
        BaudRate1000 = OneMHz,
        BaudRate500 = FiveHundredKHz,
        BaudRate250 = TwoHundredFiftyKHz,
        BaudRate125 = OneHundredTwentyFiveKHz,
        BitsPerSecond1000 = OneMHz,
        BitsPerSecond500 = FiveHundredKHz,
        BitsPerSecond250 = TwoHundredFiftyKHz,
        BitsPerSecond125 = OneHundredTwentyFiveKHz,
        Kbps2M = 2000,
        Kbps4M = 4000,
        Kbps5M = 5000,
        // the FIM module's names
        Baud1Mb = OneMHz,
        Baud500k = FiveHundredKHz,
        Baud250k = TwoHundredFiftyKHz,
        Baud125k = OneHundredTwentyFiveKHz,
        // the DAC module's names
        Baud_1000Kbps = OneMHz,
        Baud_500Kbps = FiveHundredKHz,
        Baud_250Kbps = TwoHundredFiftyKHz,
        Baud_125Kbps = OneHundredTwentyFiveKHz,
        // the IMU04 module's names
        RATE_1000 = OneMHz,
        RATE_500 = FiveHundredKHz,
        RATE_250 = TwoHundredFiftyKHz,
        RATE_125 = OneHundredTwentyFiveKHz,
        // the CAN02 module's name for a rate of its own bit timing
        NA = Custom,
        // the VBOX Micro module's name
        BAUD_500K = FiveHundredKHz,
        CUSTOM = Custom,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        Hz1000000 = OneMHz,
        Hz250000 = TwoHundredFiftyKHz,
        Hz125000 = OneHundredTwentyFiveKHz,
    }
}
