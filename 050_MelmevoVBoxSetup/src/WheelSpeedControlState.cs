namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Defines the possible states of the add/remove button for a wheel speed channel
    /// </summary>
    public enum WheelSpeedControlState
    {
        /// <summary>
        /// Value unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Input is synthesized and logged
        /// </summary>
        Configured = 1,

        /// <summary>
        /// Input is in hardware, a button should be displayed to add CAN input
        /// </summary>
        ShowAddButton = 2,

        /// <summary>
        /// Input is in hardware, and removal button is to be displayed, and the input type selection
        /// </summary>
        ShowInputTypeSelection = 3,

        /// <summary>
        /// Input is in hardware, and removal button is to be displayed, and the hardware channels and synthesized outputs as CAN inputs
        /// </summary>
        ShowLoggedChannels = 4,

        /// <summary>
        /// Input is in hardware, and removal button is to be displayed, and the loaded CAN database
        /// </summary>
        ShowCanDatabase = 5
    }
}
