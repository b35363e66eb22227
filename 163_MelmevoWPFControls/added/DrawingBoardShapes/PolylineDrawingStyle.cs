namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// How a polyline is stroked on the drawing board.
    /// </summary>
    public enum PolylineDrawingStyle
    {
        Standard,
        Dashed,
        Dotted,
    }
}
