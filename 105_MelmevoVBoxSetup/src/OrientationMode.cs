namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Defines orientation modes.
    /// </summary>
    public enum OrientationMode
    {
        /// <summary>
        /// The Pitch
        /// </summary>
        Pitch,
        /// <summary>
        /// The Roll
        /// </summary>
        Roll,

        // the module's names for the dual antenna orientation it stores as 0 and 1
        Normal = Pitch,
        Alternate = Roll,
    }
}
