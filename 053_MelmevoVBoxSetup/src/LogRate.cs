using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Log rate in Hertz
    /// </summary>
    public enum LogRate
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        FiftyHertz = FiftyHz,
        FiveHertz = FiveHz,
        TenHertz = TenHz,
        TwentyHertz = TwentyHz,
        Hz_1 = OneHz,
        Hz_5 = FiveHz,
        Hz_20 = TwentyHz,
        Hz_50 = FiftyHz,
        Hz_100 = OneHundredHz,
        /// <summary>
        /// Sample Count 1
        /// </summary>
        [LocalizableDescription("OneHundredHz", typeof(BaseModulesResources))]
        OneHundredHz = 100,

        /// <summary>
        /// Sample Count 2
        /// </summary>
        [LocalizableDescription("FiftyHz", typeof(BaseModulesResources))]
        FiftyHz = 200,

        /// <summary>
        /// Sample Count 4
        /// </summary>
        [LocalizableDescription("TwentyFiveHz", typeof(BaseModulesResources))]
        TwentyFiveHz = 400,

        /// <summary>
        /// Sample Count 5
        /// </summary>
        [LocalizableDescription("TwentyHz", typeof(BaseModulesResources))]
        TwentyHz = 500,

        /// <summary>
        /// Sample Count 10
        /// </summary>
        [LocalizableDescription("TenHz", typeof(BaseModulesResources))]
        TenHz = 1000,

        /// <summary>
        /// Sample Count 20
        /// </summary>
        [LocalizableDescription("FiveHz", typeof(BaseModulesResources))]
        FiveHz = 2000,

        /// <summary>
        /// Sample Count 30
        /// </summary>
        [LocalizableDescription("ThreePointThreeHz", typeof(BaseModulesResources))]
        ThreePointThreeHz = 3333,

        /// <summary>
        /// Sample Count 40
        /// </summary>
        [LocalizableDescription("TwoPointFiveHz", typeof(BaseModulesResources))]
        TwoPointFiveHz = 4000,

        /// <summary>
        /// Sample Count 50
        /// </summary>
        [LocalizableDescription("TwoHz", typeof(BaseModulesResources))]
        TwoHz = 5000,

        /// <summary>
        /// Sample Count 59
        /// </summary>
        [LocalizableDescription("OnePointSixSevenHz", typeof(BaseModulesResources))]
        OnePointSixSevenHz = 5988,

        /// <summary>
        /// Sample Count 70
        /// </summary>
        [LocalizableDescription("OnePointFourTwoNineHz", typeof(BaseModulesResources))]
        OnePointFourTwoNineHz = 6998,

        /// <summary>
        /// Sample Count 80
        /// </summary>
        [LocalizableDescription("OnePointTwoFiveHz", typeof(BaseModulesResources))]
        OnePointTwoFiveHz = 8000,

        /// <summary>
        /// Sample Count 90
        /// </summary>
        [LocalizableDescription("OnePointOneOneOneHz", typeof(BaseModulesResources))]
        OnePointOneOneOneHz = 9001,

        /// <summary>
        /// Sample Count 100
        /// </summary>
        [LocalizableDescription("OneHz", typeof(BaseModulesResources))]
        OneHz = 10000,

        /// <summary>
        /// Sample Count 200
        /// </summary>
        [LocalizableDescription("ZeroPointFiveHz", typeof(BaseModulesResources))]
        ZeroPointFiveHz = 20000,

        /// <summary>
        /// Sample Count 300
        /// </summary>
        [LocalizableDescription("ZeroPointThreeThreeThreeHz", typeof(BaseModulesResources))]
        ZeroPointThreeThreeThreeHz = 30030,

        /// <summary>
        /// Sample Count 400
        /// </summary>
        [LocalizableDescription("ZeroPointTwoFiveHz", typeof(BaseModulesResources))]
        ZeroPointTwoFiveHz = 40000,

        /// <summary>
        /// Sample Count 500
        /// </summary>
        [LocalizableDescription("ZeroPointTwoHz", typeof(BaseModulesResources))]
        ZeroPointTwoHz = 50000,

        /// <summary>
        /// Sample Count 600
        /// </summary>
        [LocalizableDescription("ZeroPointOneSixSevenHz", typeof(BaseModulesResources))]
        ZeroPointOneSixSevenHz = 59880,

        /// <summary>
        /// Sample Count 700
        /// </summary>
        [LocalizableDescription("ZeroPointOneFourThreeHz", typeof(BaseModulesResources))]
        ZeroPointOneFourThreeHz = 69930,

        /// <summary>
        /// Sample Count 800
        /// </summary>
        [LocalizableDescription("ZeroPointOneTwoFiveHz", typeof(BaseModulesResources))]
        ZeroPointOneTwoFiveHz = 80000,

        /// <summary>
        /// Sample Count 900
        /// </summary>
        [LocalizableDescription("ZeroPointOneOneOneHz", typeof(BaseModulesResources))]
        ZeroPointOneOneOneHz = 90090,

        /// <summary>
        /// Sample Count 1000
        /// </summary>
        [LocalizableDescription("ZeroPointOneHz", typeof(BaseModulesResources))]
        ZeroPointOneHz = 100000,

        /// <summary>
        /// Sample Count 2000
        /// </summary>
        [LocalizableDescription("ZeroPointZeroFiveHz", typeof(BaseModulesResources))]
        ZeroPointZeroFiveHz = 200000,

        /// <summary>
        /// Sample Count 3000
        /// </summary>
        [LocalizableDescription("ZeroPointZeroThreeThreeHz", typeof(BaseModulesResources))]
        ZeroPointZeroThreeThreeHz = 303030,

        /// <summary>
        /// Sample Count 4000
        /// </summary>
        [LocalizableDescription("ZeroPointZeroTwoFiveHz", typeof(BaseModulesResources))]
        ZeroPointZeroTwoFiveHz = 400000,

        /// <summary>
        /// Sample Count 5000
        /// </summary>
        [LocalizableDescription("ZeroPointZeroTwoHz", typeof(BaseModulesResources))]
        ZeroPointZeroTwoHz = 500000,

        /// <summary>
        /// Sample Count 6000
        /// </summary>
        [LocalizableDescription("ZeroPointZeroOneSevenHz", typeof(BaseModulesResources))]
        ZeroPointZeroOneSevenHz = 588235,

        // the VBOX Micro module's names (the same numbers)
        HZ_1_000 = 1000,
        HZ_2_000 = 2000,
        HZ_3_333 = 3333,
        HZ_4_000 = 4000,
        HZ_5_000 = 5000,
        HZ_5_988 = 5988,
        HZ_6_998 = 6998,
        HZ_8_000 = 8000,
        HZ_9_001 = 9001,
        HZ_10_000 = 10000,
        HZ_20_000 = 20000,
        HZ_30_030 = 30030,
        HZ_40_000 = 40000,
        HZ_50_000 = 50000,
        HZ_59_880 = 59880,
        HZ_69_930 = 69930,
        HZ_80_000 = 80000,
        HZ_90_090 = 90090,
        HZ_100_000 = 100000,
        HZ_200_000 = 200000,
        HZ_303_030 = 303030,
        HZ_400_000 = 400000,
        HZ_500_000 = 500000,
        HZ_588_235 = 588235,

        // the speed sensor module's names (the same numbers)
        LogRate100Hz = 100,
        LogRate200Hz = 200,
        LogRate400Hz = 400,
        LogRate500Hz = 500,
        LogRate1000Hz = 1000,
        LogRate2000Hz = 2000,
        LogRate5000Hz = 5000,
        LogRate10000Hz = 10000,
        LogRate20000Hz = 20000,

        // the VBOX II module's name for its default rate (the same number)
        Rate500 = 500,
        Rate1000 = 1000,
        Rate2000 = 2000,
        Rate5000 = 5000,
        Rate10000 = 10000,
        Rate20000 = 20000,

        // the VBOX III module's names (the same numbers)
        OneSecond = OneHz,
        HundredthOfASecond = OneHundredHz,

        // the VBOX 3i robot module's names
        OneHundredHertz = OneHundredHz,
        OneHertz = OneHz,

        // the VBOX II SX / SL module's names (079) and the VB3i speed sensor's (105): the same numbers
        Log500Hz = 500,
        Log1000Hz = 1000,
        Log2000Hz = 2000,
        Log5000Hz = 5000,
        Log10000Hz = 10000,
        Rate100Hz = 100,
        Rate200Hz = 200,
        Rate500Hz = 500,
        Rate1000Hz = 1000,
        Rate2000Hz = 2000,
        Rate5000Hz = 5000,
        Rate10000Hz = 10000,
        Rate20000Hz = 20000,

        // the VB3i speed sensor UI's names (080): the same numbers
        Hz100 = 100,
        Hz200 = 200,
        Hz500 = 500,
        Hz1000 = 1000,
        Hz2000 = 2000,
        Hz5000 = 5000,
        Hz10000 = 10000,
        Hz20000 = 20000,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        Hz1 = OneHz,
        Hz5 = FiveHz,
        Hz10 = TenHz,
        Hz_10 = TenHz,
        Hz20 = TwentyHz,
        Hz50 = FiftyHz,
        TwoHundredMillisecond = FiveHz,
        FiveHundredMillisecond = TwoHz,
        TwoSecond = ZeroPointFiveHz,
        TenSecond = ZeroPointOneHz,
    }
}
