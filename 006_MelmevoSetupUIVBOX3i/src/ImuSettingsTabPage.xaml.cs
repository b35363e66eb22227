/*
 * Code-behind for an IMU settings tab; it only loads the page's XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for ImuSettingsTabPage.xaml
    /// </summary>
    public partial class ImuSettingsTabPage : UserControl
    {
        public ImuSettingsTabPage()
        {
            InitializeComponent();
        }
    }
}
