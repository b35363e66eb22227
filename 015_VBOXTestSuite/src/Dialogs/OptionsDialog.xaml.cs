using System.Windows;
using System.Windows.Controls;

namespace VBOXTestSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : Window
    {
        /// <summary>
        /// C'tor.
        /// </summary>
        public OptionsDialog()
        {
            // Loads the XAML layout. It must run before any named element is used.
            InitializeComponent();
        }
    }
}
