using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;


namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Contains a list of all Mfd Languages
    /// </summary>
    public enum MfdLanguage
    {
        /// <summary>
        /// English
        /// </summary>
        [LocalizableDescription("English", typeof(BaseModulesResources))]
        English = 0,

        /// <summary>
        /// French
        /// </summary>
        [LocalizableDescription("French", typeof(BaseModulesResources))]
        French = 1,

        /// <summary>
        /// German
        /// </summary>
        [LocalizableDescription("German", typeof(BaseModulesResources))]
        German = 2,

        /// <summary>
        /// Italian
        /// </summary>
        [LocalizableDescription("Italian", typeof(BaseModulesResources))]
        Italian = 3
    }
}
