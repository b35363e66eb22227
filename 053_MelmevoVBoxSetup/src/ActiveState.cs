namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the active setting for the digital channel.
    /// </summary>
    public enum ActiveState
    {
        /// <summary>
        /// Low active setting for the digital channel.
        /// </summary>
        [LocalizableDescription("Low", typeof(Properties.BaseModulesResources))]
        Low = 1,

        /// <summary>
        /// High active setting for the digital channel.
        /// </summary>
        [LocalizableDescription("High", typeof(Properties.BaseModulesResources))]
        High = 2
    }
}
