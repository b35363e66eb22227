using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
    /// <summary>
    /// Interaction logic for SaveSettingsDialog.xaml
    /// </summary>
    public partial class SaveSettingsDialog : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveSettingsDialog"/> class.
        /// </summary>
        public SaveSettingsDialog()
        {
            // Loads the XAML layout, which holds a single text box named settingN.
            this.InitializeComponent();
        }
    }
}
