namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// A position on or along something.
    /// </summary>
    public enum ReferencePosition
    {
        /// <summary>
        /// The start.
        /// </summary>
        Start,

        /// <summary>
        /// The centre.
        /// </summary>
        Centre,

        /// <summary>
        /// The end.
        /// </summary>
        End,

        // The newer lane data plug-in's names.
        StartOfLine = Start,
        MiddleOfLine = Centre,
        EndOfLine = End,
    }
}
