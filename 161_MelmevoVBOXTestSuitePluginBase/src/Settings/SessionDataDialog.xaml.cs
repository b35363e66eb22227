using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Interaction logic for SessionDataDialog.xaml
    /// </summary>
    public partial class SessionDataDialog : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionDataDialog"/> class.
        /// </summary>
        public SessionDataDialog()
        {
            // Loads the XAML layout; the window declares only an empty grid.
            this.InitializeComponent();
        }
    }
}
