// Stand-in for the Xceed WPF Toolkit (not served): its styled message box, shown as the WPF
// message box with the same text, caption, buttons, image and default answer. The button texts
// are the properties a style sets; the WPF message box shows its own button texts.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class MessageBox : Control
    {
        public static readonly DependencyProperty YesButtonContentProperty =
            DependencyProperty.Register(nameof(YesButtonContent), typeof(object), typeof(MessageBox), new PropertyMetadata("Yes"));

        public static readonly DependencyProperty NoButtonContentProperty =
            DependencyProperty.Register(nameof(NoButtonContent), typeof(object), typeof(MessageBox), new PropertyMetadata("No"));

        public static readonly DependencyProperty OkButtonContentProperty =
            DependencyProperty.Register(nameof(OkButtonContent), typeof(object), typeof(MessageBox), new PropertyMetadata("OK"));

        public static readonly DependencyProperty CancelButtonContentProperty =
            DependencyProperty.Register(nameof(CancelButtonContent), typeof(object), typeof(MessageBox), new PropertyMetadata("Cancel"));

        public object YesButtonContent
        {
            get => GetValue(YesButtonContentProperty);
            set => SetValue(YesButtonContentProperty, value);
        }

        public object NoButtonContent
        {
            get => GetValue(NoButtonContentProperty);
            set => SetValue(NoButtonContentProperty, value);
        }

        public object OkButtonContent
        {
            get => GetValue(OkButtonContentProperty);
            set => SetValue(OkButtonContentProperty, value);
        }

        public object CancelButtonContent
        {
            get => GetValue(CancelButtonContentProperty);
            set => SetValue(CancelButtonContentProperty, value);
        }

        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return owner == null
                ? System.Windows.MessageBox.Show(messageText, caption, button, icon, defaultResult)
                : System.Windows.MessageBox.Show(owner, messageText, caption, button, icon, defaultResult);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }
    }
}
