namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// This enumerator determines the output mode.
    /// </summary>
    public enum DacChannelOutputMode : int
    {
        /// <summary>
        /// Frequency output.
        /// </summary>
        [LocalizableDescription("Frequency", typeof(Properties.BaseModulesResources))]
        Frequency = 0,

        /// <summary>
        /// Level output.
        /// </summary>
        [LocalizableDescription("Level", typeof(Properties.BaseModulesResources))]
        Level = 1,

        /// <summary>
        /// Analogue output.
        /// </summary>
        [LocalizableDescription("Analogue", typeof(Properties.BaseModulesResources))]
        Analogue = 2
    }
}
