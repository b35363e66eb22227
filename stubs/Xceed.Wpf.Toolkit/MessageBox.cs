// Stand-in for the Xceed WPF Toolkit (not served): its styled message box, shown as the WPF
// message box with the same text, caption, buttons, image and default answer.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return owner == null
                ? System.Windows.MessageBox.Show(messageText, caption, button, icon, defaultResult)
                : System.Windows.MessageBox.Show(owner, messageText, caption, button, icon, defaultResult);
        }
    }
}
