/*
 * Code-behind that only loads the XAML for the robot tab page.
 */
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for RobotTabPage.xaml
    /// </summary>
    public partial class RobotTabPage : UserControl
    {
        public RobotTabPage()
        {
            InitializeComponent();          
        }      
    }
}
