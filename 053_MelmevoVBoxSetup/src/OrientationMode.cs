namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The orientationmodes
    /// </summary>
    public enum OrientationMode
    {
        /// <summary>
        /// Pitch orientation
        /// </summary>
        Pitch = 0,

        /// <summary>
        /// Roll Orientation
        /// </summary>
        Roll = 1
    }
}
