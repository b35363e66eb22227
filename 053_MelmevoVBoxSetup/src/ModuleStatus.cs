namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Module status
    /// </summary>
    public enum ModuleStatus
    {
        /// <summary>
        /// Module Detected
        /// </summary>
        Detected,

        /// <summary>
        /// Module Not Detected.
        /// </summary>
        NotDetected,

        // the VBOX II SX / SL module's state of a module whose channels are wanted (079)
        Needed,
    }
}
