/*
 * Lists serial baud rates in which each member's value is the rate itself, in bits per second.
 * Every spelled-out member carries a localized description key, and a second set of aliases is
 * named by rate. Because value and rate match, a member converts to and from a plain integer rate
 * by casting.
 */
using Melmevo.VBox.Setup.Properties;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public enum KnownBaudRate
    {
        /// <summary>
        /// Unknown is 0, so a default-initialised value of this enum reads as Unknown rather than
        /// as a real rate.
        /// </summary>
        [LocalizableDescription("Unknown", typeof(BaseModulesResources))]
        Unknown = 0,
        [LocalizableDescription("SixHundred", typeof(BaseModulesResources))]
        SixHundred = 600,
        [LocalizableDescription("OneThousandTwohundred", typeof(BaseModulesResources))]
        OneThousandTwohundred = 1200,
        [LocalizableDescription("TwoThousandFourHundred", typeof(BaseModulesResources))]
        TwoThousandFourHundred = 2400,
        [LocalizableDescription("FourThousandEightHundred", typeof(BaseModulesResources))]
        FourThousandEightHundred = 4800,
        [LocalizableDescription("SevenThousandTwoHundred", typeof(BaseModulesResources))]
        SevenThousandTwoHundred = 7200,
        [LocalizableDescription("NineThousandSixHundred", typeof(BaseModulesResources))]
        NineThousandSixHundred = 9600,
        [LocalizableDescription("FourteenThousandFourHundred", typeof(BaseModulesResources))]
        FourteenThousandFourHundred = 14400,
        [LocalizableDescription("NineteenThousandTwoHundred", typeof(BaseModulesResources))]
        NineteenThousandTwoHundred = 19200,
        [LocalizableDescription("TwentyEightThousandEightHundred", typeof(BaseModulesResources))]
        TwentyEightThousandEightHundred = 28800,
        [LocalizableDescription("ThirtyEightThousandFourHundred", typeof(BaseModulesResources))]
        ThirtyEightThousandFourHundred = 38400,
        [LocalizableDescription("FiftySixThousand", typeof(BaseModulesResources))]
        FiftySixThousand = 56000,
        [LocalizableDescription("FiftySevenThousandSixHundred", typeof(BaseModulesResources))]
        FiftySevenThousandSixHundred = 57600,
        /// <summary>
        /// For example, (int)OneHundredFifteenThousandTwoHundred is 115200, and casting 115200 back
        /// gives this member.
        /// </summary>
        [LocalizableDescription("OneHundredFifteenThousandTwoHundred", typeof(BaseModulesResources))]
        OneHundredFifteenThousandTwoHundred = 115200,
        [LocalizableDescription("OneHundredTwentyEightThousand", typeof(BaseModulesResources))]
        OneHundredTwentyEightThousand = 128000,
        [LocalizableDescription("TwoHundredThirtyThousandFourHundred", typeof(BaseModulesResources))]
        TwoHundredThirtyThousandFourHundred = 230400,
        [LocalizableDescription("TwoHundredFiftySixThousand", typeof(BaseModulesResources))]
        TwoHundredFiftySixThousand = 256000,
        [LocalizableDescription("FourHundredSixtyThousandEightHundred", typeof(BaseModulesResources))]
        FourHundredSixtyThousandEightHundred = 460800,
        /// <summary>
        /// Casting an integer yields a named member only on an exact match with a listed value. For
        /// example, 500000 casts to an unnamed value.
        /// </summary>
        [LocalizableDescription("FourHundredSeventyOneThousandFourHundredTwenty", typeof(BaseModulesResources))]
        FourHundredSeventyOneThousandFourHundredTwenty = 471420,
        [LocalizableDescription("FourHundredNinetyTwoThousandFiveHundred", typeof(BaseModulesResources))]
        FourHundredNinetyTwoThousandFiveHundred = 492500,
        [LocalizableDescription("NineHundredTwentyOneThousandSixHundred", typeof(BaseModulesResources))]
        NineHundredTwentyOneThousandSixHundred = 921600,

        // the VB3i speed sensor module's names (105)
        Rate4800 = FourThousandEightHundred,
        /// <summary>
        /// This alias and its neighbours share values with spelled-out members, so ToString on 9600
        /// may return either name. Comparisons by value are unaffected, and the aliases carry no
        /// LocalizableDescription of their own.
        /// </summary>
        Rate9600 = NineThousandSixHundred,
        Rate19200 = NineteenThousandTwoHundred,
        Rate38400 = ThirtyEightThousandFourHundred,
        Rate57600 = FiftySevenThousandSixHundred,
        Rate115200 = OneHundredFifteenThousandTwoHundred,
    }
}
