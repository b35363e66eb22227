/*
 * Code-behind for a user control whose only behaviour is broadcasting the string "gps" through the
 * default MVVM Light messenger when its extra-info button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using FileRoutines;
using Melmevo.Core;
using Melmevo.Core.Imu;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.Windows;
using Melmevo.DataSource;
using Melmevo.DataSource.Win;
using Melmevo.SetupUI.VBOX3iv2.Properties;
using ResourcesString = Melmevo.VBox.Setup.Properties.GeneralPage;
using InfoOnlyResources = Melmevo.SetupUI.VBOX3iv2.Properties.InformationOnlyResources;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using LogFileAvailabilityTypes = Melmevo.Utilities.LogFileAvailabilityTypes;
using Melmevo.Core.DeviceProperties;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// GeneralControl.xaml
    /// </summary>
    public partial class GeneralControl : UserControl
    {
        /// <summary>
        /// Defaults to true and has a public setter, so markup or a binding can change it.
        /// </summary>
        public bool Wibble { get; set; } = true;

        public GeneralControl()
        {
            InitializeComponent();
        }

        private void ShowExtraInfoButton_Click(object sender, RoutedEventArgs e)
        {
            // Any recipient registered for string messages receives this; the control does not
            // know who handles it.
            Messenger.Default.Send("gps");
        }
    }
}
