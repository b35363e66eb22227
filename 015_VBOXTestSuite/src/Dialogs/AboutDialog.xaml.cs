using System.Windows;

namespace VBOXTestSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        /// <summary>
        /// AboutDialogViewModel names this window in its DialogView attribute.
        /// </summary>
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
