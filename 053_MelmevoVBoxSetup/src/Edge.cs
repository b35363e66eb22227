namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the active edge for the digital channel.
    /// </summary>
    public enum Edge
    {
        /// <summary>
        /// Falling edge for the digital channel.
        /// </summary>
        [LocalizableDescription("FallingEdge", typeof(Properties.BaseModulesResources))]
        Falling = 1,

        /// <summary>
        /// Rising edge for the digital channel.
        /// </summary>
        [LocalizableDescription("RisingEdge", typeof(Properties.BaseModulesResources))]
        Rising = 2,

        // the MIM01 module's name for the falling edge
        Descending = Falling
    }
}
