using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of all the Mfd Can Baud Rate types.
    /// </summary>
    public enum MfdCanBaudRate
    {
        /// <summary>
        /// 1 MBit
        /// </summary>
        [LocalizableDescription("OneMBit", typeof(BaseModulesResources))]
        OneMBit = 128,

        /// <summary>
        /// 500 KBit
        /// </summary>
        [LocalizableDescription("FiveHundredKBit", typeof(BaseModulesResources))]
        FiveHundredKBit = 129,

        /// <summary>
        /// 250 KBit
        /// </summary>
        [LocalizableDescription("TwoHundredFiftyKBit", typeof(BaseModulesResources))]
        TwoHundredFiftyKBit = 131,

        /// <summary>
        /// 125 KBit
        /// </summary>
        [LocalizableDescription("OneHundredTwentyFiveKBit", typeof(BaseModulesResources))]
        OneHundredTwentyFiveKBit = 135
    }
}
