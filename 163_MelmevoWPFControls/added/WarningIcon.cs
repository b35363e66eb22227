using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// A small warning sign with a title and a message, which its tooltip
    /// (Themes/WarningIcon.xaml, WarningIconTooltip) shows.
    /// </summary>
    public class WarningIcon : Control
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(WarningIcon), new PropertyMetadata(null));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(WarningIcon), new PropertyMetadata(null));

        static WarningIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WarningIcon), new FrameworkPropertyMetadata(typeof(WarningIcon)));
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }
    }
}
