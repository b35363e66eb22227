namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// This enum gives the direction in which an image is revealed.
    /// </summary>
    public enum HorizontalRevealMode
    {
        /// <summary>
        /// None is zero, so it is the default when no mode is set.
        /// </summary>
        None,
        LeftToRight,
        RightToLeft,
        CenterToEdge
    }
}
