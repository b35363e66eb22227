using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for RobotSetupControl.xaml
    /// </summary>
    public partial class RobotSetupControl : UserControl
    {
        /// <summary>
        /// Builds the robot setup control from its XAML.
        /// </summary>
        public RobotSetupControl()
        {
            InitializeComponent();
        }
    }
}
