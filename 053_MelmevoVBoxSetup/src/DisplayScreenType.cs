namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Used as an index for datadisplays.
    /// </summary>
    internal enum DisplayScreenType
    {
        /// <summary>
        /// Gets a value determining whether the display setting relates to the Main1 display.
        /// </summary>
        Main1 = 0,

        /// <summary>
        /// Gets a value determining whether the display setting relates to the Main2 display.
        /// </summary>
        Main2 = 1,

        /// <summary>
        /// Gets a value determining whether the display setting relates to the LapTiming display.
        /// </summary>
        LapTiming = 2,

        /// <summary>
        /// Gets a value determining whether the display setting relates to the Target display.
        /// </summary>
        Target = 3,
    }
}
