using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Log rate in Milli seconds
    /// </summary>
    public enum LogRateMilliSeconds
    {
        /// <summary>
        /// 10Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_OneHundred", typeof(BaseModulesResources))]
        OneHundred = 1000,

        /// <summary>
        /// 5Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_TwoHundred", typeof(BaseModulesResources))]
        TwoHundred = 2000,

        /// <summary>
        /// 3.3Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_ThreeHundred", typeof(BaseModulesResources))]
        ThreeHundred = 3333,

        /// <summary>
        /// 2.5Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_FourHundred", typeof(BaseModulesResources))]
        FourHundred = 4000,

        /// <summary>
        /// 2Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_FiveHundred", typeof(BaseModulesResources))]
        FiveHundred = 5000,

        /// <summary>
        /// 1.67Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_SixHundred", typeof(BaseModulesResources))]
        SixHundred = 5988,

        /// <summary>
        /// 1.43Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_SevenHundred", typeof(BaseModulesResources))]
        SevenHundred = 6998,

        /// <summary>
        /// 1.25Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_EightHundred", typeof(BaseModulesResources))]
        EightHundred = 8000,

        /// <summary>
        /// 1.11Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_NineHundred", typeof(BaseModulesResources))]
        NineHundred = 9001,

        /// <summary>
        /// 1Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_OneThousand", typeof(BaseModulesResources))]
        OneThousand = 10000,

        /// <summary>
        /// 0.5Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_TwoThousand", typeof(BaseModulesResources))]
        TwoThousand = 20000,

        /// <summary>
        /// 0.33Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_ThreeThousand", typeof(BaseModulesResources))]
        ThreeThousand = 30030,

        /// <summary>
        /// 0.25Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_FourThousand", typeof(BaseModulesResources))]
        FourThousand = 40000,

        /// <summary>
        /// 0.2Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_FiveThousand", typeof(BaseModulesResources))]
        FiveThousand = 50000,

        /// <summary>
        /// 0.17Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_SixThousand", typeof(BaseModulesResources))]
        SixThousand = 59880,

        /// <summary>
        /// 0.14Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_SevenThousand", typeof(BaseModulesResources))]
        SevenThousand = 69930,

        /// <summary>
        /// 0.125Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_EightThousand", typeof(BaseModulesResources))]
        EightThousand = 80000,

        /// <summary>
        /// 0.11Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_NineThousand", typeof(BaseModulesResources))]
        NineThousand = 90090,

        /// <summary>
        /// 0.1Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_TenThousand", typeof(BaseModulesResources))]
        TenThousand = 100000,

        /// <summary>
        /// 0.05Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_TwentyThousand", typeof(BaseModulesResources))]
        TwentyThousand = 200000,

        /// <summary>
        /// 0.03Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_ThirtyThousand", typeof(BaseModulesResources))]
        ThirtyThousand = 303030,

        /// <summary>
        /// 0.025Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_FourtyThousand", typeof(BaseModulesResources))]
        FourtyThousand = 400000,

        /// <summary>
        /// 0.02Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_FiftyThousand", typeof(BaseModulesResources))]
        FiftyThousand = 500000,

        /// <summary>
        /// 0.017Hz Log Rate
        /// </summary>
        [LocalizableDescription("LogRateMilliSeconds_SixtyThousand", typeof(BaseModulesResources))]
        SixtyThousand = 588235,
    }
}
