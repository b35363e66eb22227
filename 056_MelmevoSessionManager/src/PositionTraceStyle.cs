namespace Melmevo.SessionManager
{
    /// <summary>
    /// The line style used to draw a position trace.
    /// </summary>
    public enum PositionTraceStyle
    {
        Solid,
        Dashed,
        Dotted,
        // the plug-in base's traces drawn in segments or as points, and no style given
        Segmented,
        Points,
        None
    }
}
