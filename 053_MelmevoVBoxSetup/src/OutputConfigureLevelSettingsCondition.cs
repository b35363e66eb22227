using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of all the Output Configure Level Settings Conditions.
    /// </summary>
    public enum OutputConfigureLevelSettingsCondition
    {
        /// <summary>
        /// Greater than
        /// </summary>
        [LocalizableDescription("GreaterThan", typeof(BaseModulesResources))]
        GreaterThan,

        /// <summary>
        /// Less than
        /// </summary>
        [LocalizableDescription("LessThan", typeof(BaseModulesResources))]
        LessThan,

        /// <summary>
        /// Equal
        /// </summary>
        [LocalizableDescription("Equal", typeof(BaseModulesResources))]
        Equal,

        /// <summary>
        /// Not Equal
        /// </summary>
        [LocalizableDescription("NotEqual", typeof(BaseModulesResources))]
        NotEqual,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Off = 4,
    }
}
