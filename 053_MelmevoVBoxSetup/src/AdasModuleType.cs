namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Determines the module type. Used by the eeprom layout
    /// </summary>
    internal enum AdasModuleType : byte
    {
        /// <summary>
        /// The remote VBOX.
        /// </summary>
        RemoteVBox = 60,

        /// <summary>
        /// The static target.
        /// </summary>
        StaticTarget = 64,

        /// <summary>
        /// The sign posts.
        /// </summary>
        SignPosts = 73,

        /// <summary>
        /// The lane lines (subject).
        /// Used when the ADAS unit is in Lane Departure mode.
        /// </summary>
        LinesSubject = 67,

        /// <summary>
        /// The leading/following lines (target).
        /// Used when the ADAS unit is in Lane Departure mode.
        /// </summary>
        LinesTarget = 70,
    }
}
