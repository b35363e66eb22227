/*
 * Code-behind for a WPF user control whose button passes a serial port from its Tag to a GPS
 * firmware call and shows the outcome in a message box.
 */
using System.Windows.Controls;
using System.Windows;
using Melmevo.Comms.Serial;
using Melmevo.SetupUI.VB05_100SPS.Properties;
namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for GpsControl.xaml
    /// </summary>
    public partial class GpsControl : System.Windows.Controls.UserControl
    {
        public GpsControl()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only a Tag holding a ComPort triggers the call; a null or other Tag makes the click
            // do nothing.
            if (((Button)sender).Tag is ComPort comPort)
            {
                // The call's boolean result picks which of two resource strings the message box
                // shows.
                MessageBox.Show(comPort.UpdateGPSFirmware_StandardProtocol() ? Properties.Resources.EnteredGpsRegrogrammingMode : Properties.Resources.ErrorOccuredPleaseTryAgain);
            }
        }
    }
}
