using System.Windows.Controls;

namespace Melmevo.SetupUI.IMU04
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        /// <summary>
        /// Holds bus speed, data format, transmit mode, identifier and timing options.
        /// </summary>
        public SettingsControl()
        {
            InitializeComponent();
        }
    }
}
