namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the Dgps Baud rate, no longer used, left as a class member in the event a legacy file requires it.
    /// </summary>
    public enum DgpsBaudRate
    {
        // the VBOX 4 module's (091) names: the same values as below where they mean the same, new values otherwise (README)
        Baud460800 = 460800,
        Baud921600 = 921600,

        /// <summary>
        /// 1200 baud rate.
        /// </summary>
        [LocalizableDescription("OneThousandTwoHundred", typeof(Properties.BaseModulesResources))]
        OneThousandTwoHundred = 1200,

        /// <summary>
        /// 4800 baud rate.
        /// </summary>
        [LocalizableDescription("FourThousandEightHundred", typeof(Properties.BaseModulesResources))]
        FourThousandEightHundred = 4800,

        /// <summary>
        /// 9600 baud rate.
        /// </summary>
        [LocalizableDescription("NineThousandSixHundred", typeof(Properties.BaseModulesResources))]
        NineThousandSixHundred = 9600,

        /// <summary>
        /// 19200 baud rate.
        /// </summary>
        [LocalizableDescription("NineteenThousandTwoHundred", typeof(Properties.BaseModulesResources))]
        NineteenThousandTwoHundred = 19200,

        /// <summary>
        /// 38400 baud rate.
        /// </summary>
        [LocalizableDescription("ThirtyEightThousandFourHundred", typeof(Properties.BaseModulesResources))]
        ThirtyEightThousandFourHundred = 38400,

        /// <summary>
        /// 57600 baud rate.
        /// </summary>
        [LocalizableDescription("FiftySevenThousandSixHundred", typeof(Properties.BaseModulesResources))]
        FiftySevenThousandSixHundred = 57600,

        /// <summary>
        /// 115200 baud rate.
        /// </summary>
        [LocalizableDescription("OneHundredFifteenThousandTwoHundredMelmevo", typeof(Properties.BaseModulesResources))]
        OnehundredFifteenThousandTwoHundred = 115200,

        /// <summary>
        /// 460800 baud rate.
        /// </summary>
        [LocalizableDescription("FourHundredSixtyThousandEightHundred", typeof(Properties.BaseModulesResources))]
        FourhundredSixtyThousandEightHundred = 460800,

        /// <summary>
        /// 921600 baud rate.
        /// </summary>
        [LocalizableDescription("NineHundredTwentyOneThousandSixHundred", typeof(Properties.BaseModulesResources))]
        NineHundredTwentyOneThousandSixHundred = 921600,

        // the VBOX 3i robot module's names
        Baud1200 = OneThousandTwoHundred,
        Baud4800 = FourThousandEightHundred,
        Baud9600 = NineThousandSixHundred,
        Baud19200 = NineteenThousandTwoHundred,
        Baud38400 = ThirtyEightThousandFourHundred,
        Baud57600 = FiftySevenThousandSixHundred,
        Baud115200 = OnehundredFifteenThousandTwoHundred,

        // the VB3i speed sensor module's names (105)
        Rate9600 = NineThousandSixHundred,
        Rate19200 = NineteenThousandTwoHundred,
        Rate38400 = ThirtyEightThousandFourHundred,
        Rate115200 = OnehundredFifteenThousandTwoHundred,

        // the VBOX 3i v3 module's (050) names of 9600 baud
        Bps9600 = NineThousandSixHundred,
        NineHundred = NineThousandSixHundred,
    }
}
