using System.Windows.Controls;

namespace Melmevo.SetupUI.IMU04
{
    /// <summary>
    /// Interaction logic for SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        /// <summary>
        /// Page wrapping the settings control under a title with load and save buttons.
        /// </summary>
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
