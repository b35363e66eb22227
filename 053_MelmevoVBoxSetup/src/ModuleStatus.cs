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
        NotDetected
    }
}
