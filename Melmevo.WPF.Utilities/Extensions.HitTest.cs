using System.Windows;
using System.Windows.Input;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Whether a mouse event happened over an element.
    /// </summary>
    public static partial class Extensions
    {
        /// <summary>
        /// True when the mouse position of <paramref name="e"/> lies within the element's rendered
        /// bounds (its own coordinates, from 0,0 to its actual width and height).
        /// </summary>
        public static bool HitTest(this FrameworkElement element, MouseEventArgs e)
        {
            Point position = e.GetPosition(element);
            return position.X >= 0 && position.Y >= 0 && position.X <= element.ActualWidth && position.Y <= element.ActualHeight;
        }
    }
}
