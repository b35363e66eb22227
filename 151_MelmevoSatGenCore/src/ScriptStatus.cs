namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Return state after script has been run or transition to the console page.
    /// </summary>
    public enum ScriptStatus
    {
        /// <summary>
        /// Modified comes first and so has the default value 0, not None.
        /// </summary>
        Modified,
        OK,
        Error,
        UnknownError,
        None,

        /// <summary>
        /// A console line that only informs (the SatGen program's script console).
        /// </summary>
        Information
    }
}
