/*
 * Lists the settings for the ADC02 frequency range as fixed integer values, Off at 0 and five
 * ranges at 1 through 5, each tagged with a resource key in BaseModulesResources for its display
 * text.
 */
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Because Category1 shares the value 1, turning 1 back into a name may give either Category1
    /// or its twin, and Category1 carries no description attribute of its own.
    /// </summary>
    public enum ADC02FrequencyRange
    {
        [LocalizableDescription("ADC02FrequencyRange_Off", typeof(BaseModulesResources))]
        Off = 0,

        [LocalizableDescription("ADC02FrequencyRange_TwoHundredTwentyFiveToSeventeenThousand", typeof(BaseModulesResources))]
        TwoHundredTwentyFiveToSeventeenThousand = 1,

        [LocalizableDescription("ADC02FrequencyRange_TwentyEightToSeventeenThousand", typeof(BaseModulesResources))]
        TwentyEightToSeventeenThousand = 2,

        [LocalizableDescription("ADC02FrequencyRange_FourToSevenThousandFiveHundred", typeof(BaseModulesResources))]
        FourToSevenThousandFiveHundred = 3,

        [LocalizableDescription("ADC02FrequencyRange_OneToTwoThousand", typeof(BaseModulesResources))]
        OneToTwoThousand = 4,

        [LocalizableDescription("ADC02FrequencyRange_OneToFiveHundred", typeof(BaseModulesResources))]
        OneToFiveHundred = 5,

        // The ADC02 TC8 module's name for the first range, which it reads where the unit holds none.
        Category1 = TwoHundredTwentyFiveToSeventeenThousand
    }
}
