namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// What a polyline made by the map area stands for: a session's recorded trace, or any other
    /// line (another vehicle's trace, an outline, a gate).
    /// </summary>
    public enum DrawingMode
    {
        Generic,
        Session,
    }
}
