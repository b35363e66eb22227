using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of all the Mfd Display Parameter Types.
    /// </summary>
    public enum MfdDisplayParameterType
    {
        /// <summary>
        /// General
        /// </summary>
        [LocalizableDescription("General", typeof(BaseModulesResources))]
        General,

        /// <summary>
        /// Acceleration
        /// </summary>
        [LocalizableDescription("Acceleration", typeof(BaseModulesResources))]
        Acceleration,

        /// <summary>
        /// Brake
        /// </summary>
        [LocalizableDescription("Brake", typeof(BaseModulesResources))]
        Brake,

        /// <summary>
        /// LapTiming
        /// </summary>
        [LocalizableDescription("LapTiming", typeof(BaseModulesResources))]
        LapTiming,

        /// <summary>
        /// Can
        /// </summary>
        [LocalizableDescription("Can", typeof(BaseModulesResources))]
        Can
    }
}
