namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The orientationmodes
    /// </summary>
    public enum OrientationMode
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        LeftToRight = Pitch,
        Forward = Roll,
        RightToLeft = 2,
        Yaw = 3,
        /// <summary>
        /// Pitch orientation
        /// </summary>
        Pitch = 0,

        /// <summary>
        /// Roll Orientation
        /// </summary>
        Roll = 1,

        // the VBOX 3i robot module's names
        XyAxes = Pitch,
        Gsum = Roll,

        // the VBOX 3i v3 module's name: the antennas side by side measure as Pitch (0 in the EEPROM)
        LeftRight = Pitch

    }
}
