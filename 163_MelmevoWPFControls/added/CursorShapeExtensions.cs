namespace Melmevo.WPF.Controls
{
    internal static class CursorShapeExtensions
    {
        /// <summary>True when the cursor shape was made for this point (it carries the point's description).</summary>
        internal static bool CheckEquivalentShape(this DrawingBoardPoint point, CursorShape cursor) => cursor != null && cursor.Decription == point.Description;
    }
}
