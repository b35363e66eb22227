namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Determines the CAN bus Configuration.
    /// </summary>
    public enum CanBusConfiguration : byte
    {
        /// <summary>
        /// CAN only.
        /// </summary>
        Can = 0,

        /// <summary>
        /// RS232 only.
        /// </summary>
        Rs232 = 0xFF
    }
}
