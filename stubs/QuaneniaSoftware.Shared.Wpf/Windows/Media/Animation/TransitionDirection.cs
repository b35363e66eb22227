// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Media.Animation):
// the direction in which new content slides in.
namespace QuaneniaSoftware.Windows.Media.Animation
{
    public enum TransitionDirection
    {
        Up,
        Down,
        Left,
        Right,
    }
}
