/*
 * Code-behind that only loads the XAML for the pedestrian-subject mode view of ABD.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for RobotAbdPedestrianSubjectModeControl.xaml
    /// </summary>
    public partial class RobotAbdPedestrianSubjectModeControl : UserControl
    {
        public RobotAbdPedestrianSubjectModeControl()
        {
            InitializeComponent();
        }
    }
}
