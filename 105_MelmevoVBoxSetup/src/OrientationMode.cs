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
        Roll
    }
}
