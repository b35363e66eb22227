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
        // The plug-in base's names: a connected line (also "draw line") is the standard stroke,
        // "dash" the dashed one; a segmented trace is stroked segment by segment, a pointed one
        // shows its points only.
        Segmented,
        Pointed,
        Connected = Standard,
        DrawLine = Standard,
        Dash = Dashed,
    }
}
