namespace Melmevo.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// How a <see cref="Reveal"/> shows its content vertically: in full, or closed (collapsed).
    /// </summary>
    public enum VerticalRevealMode
    {
        None,
        Close,
    }

    /// <summary>
    /// A content host that shows its content or keeps it closed (the setup UIs keep their channel usage
    /// table in one below a page: <c>VerticalReveal="Close"</c> keeps it closed).
    /// </summary>
    public class Reveal : ContentControl
    {
        public static readonly DependencyProperty VerticalRevealProperty = DependencyProperty.Register(
            "VerticalReveal", typeof(VerticalRevealMode), typeof(Reveal), new FrameworkPropertyMetadata(VerticalRevealMode.None, OnVerticalRevealChanged));

        public VerticalRevealMode VerticalReveal
        {
            get => (VerticalRevealMode)this.GetValue(VerticalRevealProperty);
            set => this.SetValue(VerticalRevealProperty, value);
        }

        private static void OnVerticalRevealChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            ((Reveal)d).Visibility = (VerticalRevealMode)e.NewValue == VerticalRevealMode.Close ? Visibility.Collapsed : Visibility.Visible;
    }
}
