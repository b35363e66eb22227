// Stand-in for the QuaneniaSoftware shared rendering's LineKind: how a drawn line is dashed.
namespace QuaneniaSoftware.Windows.Controls.Rendering
{
    public enum LineKind
    {
        Solid,
        Dash,
        Dot,
        Squiggle
    }
}
