namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Determines the CAN frame format.
    /// </summary>
    public enum CanFrame
    {
        /// <summary>
        /// Standard frame format for can.
        /// </summary>
        Standard = 0,

        /// <summary>
        /// Extended frame format for can.
        /// </summary>
        Extended = 1,
    }
}
