namespace VBOXFileProcessor
{
    using System.Windows;

    /// <summary>
    /// A message with an OK button (TextMessageDialogViewModel).
    /// </summary>
    public partial class TextMessageDialog : Window
    {
        public TextMessageDialog()
        {
            this.InitializeComponent();
        }
    }
}
