namespace Melmevo.WPF.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LanguageControl.xaml.
    /// </summary>
    public partial class LanguageControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LanguageControl"/> class.
        /// </summary>
        public LanguageControl()
        {
            this.InitializeComponent();
            // Re-raises the combo box's event with this control as sender and the original
            // arguments; it must follow InitializeComponent, which assigns languageComboBox.
            this.languageComboBox.SelectionChanged += (s, e) => this.SelectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when the selected language changes.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
    }
}
