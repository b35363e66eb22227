namespace Melmevo.SessionManager
{
    /// <summary>
    /// The line style used to draw a position trace.
    /// </summary>
    public enum PositionTraceStyle
    {
        Solid,
        Dashed,
        Dotted
    }
}
