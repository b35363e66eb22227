namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the number of parameters shown on the display screen.
    /// </summary>
    public enum DisplayParameterCount
    {
        /// <summary>
        /// Set the screen to display two parameters.
        /// </summary>
        [LocalizableDescription("Two", typeof(Properties.BaseModulesResources))]
        Two = 0,

        /// <summary>
        /// Set the screen to display four parameters.
        /// </summary>
        [LocalizableDescription("Four", typeof(Properties.BaseModulesResources))]
        Four = 0xFF,
    }
}
