/*
 * Slip offset data source panel whose two hyperlinks send navigation strings on the default MVVM
 * Light messenger. The dual antenna link sends "Gnss Settings" and the IMU link sends "imu", so
 * recipients receive exactly these strings, case included.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;
using GalaSoft.MvvmLight.Messaging;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SlipOffsetDataSourceControl.xaml
    /// </summary>
    public partial class SlipOffsetDataSourceControl : UserControl
    {
        public SlipOffsetDataSourceControl()
        {
            InitializeComponent();
        }

        private void DualAntennaHyperlink_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send("Gnss Settings");
        }

        private void ImuHyperlink_Click(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send("imu");
        }
    }
}
