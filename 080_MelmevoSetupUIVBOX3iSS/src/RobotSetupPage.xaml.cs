using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for RobotSetupPage.xaml
    /// </summary>
    public partial class RobotSetupPage : UserControl
    {
        /// <summary>
        /// Builds the robot setup page from its XAML.
        /// </summary>
        public RobotSetupPage()
        {
            InitializeComponent();
        }
    }
}
