namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// The kinds of value a cursor component is given in.
    /// </summary>
    internal static class MovableThumbComponent
    {
        internal static class VariableType
        {
            /// <summary>A distance on the ground (metres), as against an offset in pixels.</summary>
            internal const CursorDimension.CoOrdinateUnit Distance = CursorDimension.CoOrdinateUnit.Metre;
        }
    }
}
