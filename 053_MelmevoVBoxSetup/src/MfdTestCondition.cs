using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Describes the type of condition to end the test.
    /// </summary>
    public enum MfdTestCondition
    {
        /// <summary>
        /// None - this will report invalidated results.
        /// </summary>
        [LocalizableDescription("None", typeof(BaseModulesResources))]
        None = 0,

        /// <summary>
        /// Speed - the upper speed to end the test.
        /// </summary>
        [LocalizableDescription("Speed", typeof(BaseModulesResources))]
        Speed,

        /// <summary>
        /// Distance - the upper distance to end the test.
        /// </summary>
        [LocalizableDescription("Distance", typeof(BaseModulesResources))]
        Distance,

        /// <summary>
        /// Trigger - a digital trigger.
        /// </summary>
        [LocalizableDescription("Trigger", typeof(BaseModulesResources))]
        Trigger
    }
}
