/*
 * Code-behind that only loads the XAML for sending the ABD pedestrian setup to the target.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SendAbdPedestrianSetupToTargetControl.xaml
    /// </summary>
    public partial class SendAbdPedestrianSetupToTargetControl : UserControl
    {
        public SendAbdPedestrianSetupToTargetControl()
        {
            InitializeComponent();
        }
    }
}
