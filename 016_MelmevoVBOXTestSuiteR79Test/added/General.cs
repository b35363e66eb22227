namespace Melmevo.VBox
{
    /// <summary>
    /// Names of the VBOX's general channels that the R79 corrective steering test reads from the
    /// trigger channel group (its "Custom Trigger" channel).
    /// </summary>
    internal static class General
    {
        /// <summary>The start frame counter of the trigger channel group (name chosen: no file gives it).</summary>
        public const string StartFrameCounterChannel = "Start Frame Counter";
    }
}
