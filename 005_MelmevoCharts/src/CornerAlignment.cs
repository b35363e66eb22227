namespace Melmevo.Charts
{
    /// <summary>
    /// <para>
    /// Specifies the alignment of a object that occupies a corner.
    /// </para>
    /// <para>
    /// For WinForms related members of this enum, please see the Charts WinForms Only section
    /// </para>
    /// </summary>
    public enum CornerAlignment
    {
        /// <summary>
        /// Corner is aligned top, left.
        /// </summary>
        TopLeft,

        /// <summary>
        /// Corner is aligned top, right.
        /// </summary>
        TopRight,

        /// <summary>
        /// Corner is aligned bottom, left.
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Corner is aligned bottom, right.
        /// </summary>
        BottomRight,
    }
}
