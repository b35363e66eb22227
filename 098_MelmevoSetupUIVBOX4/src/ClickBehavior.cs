/*
 * Makes any FrameworkElement raise the button Click routed event on a full left click. The press
 * captures the mouse. The release raises Click only if capture is still held and the pointer is
 * still over the element, so dragging off the element before releasing cancels the click.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;

namespace Melmevo.SetupUI.VBOX4
{
    public class ClickBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.MouseLeftButtonDown += (s, e) =>
            {
                // Marking the press handled stops parent elements from acting on it, so the click
                // belongs to this element alone.
                e.Handled = true;
                AssociatedObject.CaptureMouse();
            };
 
            AssociatedObject.MouseLeftButtonUp += (s, e) =>
            {
                // A release without a prior captured press is ignored, for example one that began
                // outside the element.
                if (!AssociatedObject.IsMouseCaptured)
                    return;
 
                e.Handled = true;
                AssociatedObject.ReleaseMouseCapture();
 
                // InputHitTest returns null when the release point lies outside the element, and
                // then no Click is raised.
                if (AssociatedObject.InputHitTest(e.GetPosition(AssociatedObject)) != null)
                    AssociatedObject.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            };
        }
    }
}
