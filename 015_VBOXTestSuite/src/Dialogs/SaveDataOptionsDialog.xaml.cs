using System.Windows;

namespace VBOXTestSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for SaveDataOptionsDialog.xaml
    /// </summary>
    public partial class SaveDataOptionsDialog : Window
    {
        /// <summary>
        /// The XAML binds to members of SaveDataOptionsViewModel, so the DataContext must be one.
        /// </summary>
        public SaveDataOptionsDialog()
        {
            InitializeComponent();
        }
    }
}
