using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Melmevo.Charts
{
    /// <summary>
    /// Mouse navigation attached to an element; it holds the mouse capture while a gesture runs.
    /// </summary>
    public class NavigationBehavior : Behavior<UIElement>
    {
        /// <summary>Ends a running gesture's hold on the mouse.</summary>
        public void ReleaseMouseCapture()
        {
            if (AssociatedObject != null && AssociatedObject.IsMouseCaptured)
            {
                AssociatedObject.ReleaseMouseCapture();
            }
            else if (Mouse.Captured is UIElement captured && AssociatedObject != null && AssociatedObject.IsAncestorOf(captured))
            {
                captured.ReleaseMouseCapture();
            }
        }
    }
}
