using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of all the Mfd Preset Test Types.
    /// </summary>
    public enum MfdPresetTestType
    {
        /// <summary>
        /// Acceleration
        /// </summary>
        [LocalizableDescription("Acceleration", typeof(BaseModulesResources))]
        Acceleration = 0,

        /// <summary>
        /// Deceleration
        /// </summary>
        [LocalizableDescription("Deceleration", typeof(BaseModulesResources))]
        Deceleration = 1
    }
}
