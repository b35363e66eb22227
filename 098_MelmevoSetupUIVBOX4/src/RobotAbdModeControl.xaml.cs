/*
 * Code-behind that only loads the XAML for the ABD mode view.
 */
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for RobotAbdModeControl.xaml
    /// </summary>
    public partial class RobotAbdModeControl : UserControl
    {
        public RobotAbdModeControl()
        {
            InitializeComponent();
        }     
    }
}
