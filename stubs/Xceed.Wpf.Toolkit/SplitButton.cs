// Stand-in for the Xceed WPF Toolkit (not served): a drop-down button whose click runs its
// command; the drop-down part (IsOpen, DropDownContent) is opened by a right click or in code.
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class SplitButton : DropDownButton
    {
        protected override void OnClick()
        {
            // Runs Click and the command without toggling the drop-down.
            RaiseClickAndCommand();
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            IsOpen = !IsOpen;
            e.Handled = true;
        }
    }
}
