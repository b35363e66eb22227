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
    }
}
