using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Values count 20 per second: one second is 20, five seconds 100, ten seconds 200. A new delay
    /// of n seconds needs the value n × 20. ZeroSeconds is 0, so a default value means no delay.
    /// </summary>
    public enum StopLogDelay
    {
        /// <summary>
        /// ZeroSeconds
        /// </summary>
        [LocalizableDescription("StopLogDelay_ZeroSeconds", typeof(BaseModulesResources))]
        ZeroSeconds = 0,

        /// <summary>
        /// OneSecoond
        /// </summary>
        [LocalizableDescription("StopLogDelay_OneSecond", typeof(BaseModulesResources))]
        OneSecond = 20,

        /// <summary>
        /// TwoSeconds
        /// </summary>    
        [LocalizableDescription("StopLogDelay_TwoSeconds", typeof(BaseModulesResources))]
        TwoSeconds = 40,

        /// <summary>
        /// FiveSeconds
        /// </summary>  
        [LocalizableDescription("StopLogDelay_FiveSeconds", typeof(BaseModulesResources))]
        FiveSeconds = 100,

        /// <summary>
        /// TenSeconds
        /// </summary> 
        [LocalizableDescription("StopLogDelay_TenSeconds", typeof(BaseModulesResources))]
        TenSeconds = 200,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Seconds3 = 60,
    }
}
