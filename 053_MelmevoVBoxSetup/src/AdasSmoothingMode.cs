namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the Moving Window Low Pass Filter Mode.
    /// </summary>
    public enum AdasSmoothingMode
    {
        /// <summary>
        /// No Smoothing.
        /// </summary>
        [LocalizableDescription("None", typeof(Properties.BaseModulesResources))]
        None = 0,

        /// <summary>
        /// Low Smoothing.
        /// </summary>
        [LocalizableDescription("AdasSmoothingMode_Low", typeof(Properties.BaseModulesResources))]
        Low = 1,

        /// <summary>
        /// Medium Smoothing.
        /// </summary>
        [LocalizableDescription("AdasSmoothingMode_Medium", typeof(Properties.BaseModulesResources))]
        Medium = 2,

        /// <summary>
        /// Custom Smoothing.
        /// </summary>
        [LocalizableDescription("Custom", typeof(Properties.BaseModulesResources))]
        Custom = 3,
    }
}
