/*
 * Internal enum of screen positions; implicit numbering makes TopLeft, value 0, its default.
 */
namespace Melmevo.VBox.Setup
{
    internal enum ScreenPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Target
    }
}
