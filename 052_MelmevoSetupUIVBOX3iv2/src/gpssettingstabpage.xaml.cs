using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for GpsSettingsTabPage.xaml
    /// </summary>
    public partial class GpsSettingsTabPage : UserControl
    {
        public GpsSettingsTabPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles both Checked and Unchecked of the NTRIP switch. It acts only on 3i-ADAS units
        /// and when the sender is a toggle whose DataContext is a Dgps.
        /// </summary>
        private void EnableNtrip_Changed(object sender, RoutedEventArgs e)
        {
            ModuleSetup module = DataContext as ModuleSetup;
            if (module != null && ((short)module.UnitInfo.UnitType.Value).IsVbox3iAdas(module.UnitInfo.SubType.Value))
            {
                // Ensure that if this Unit is a 3i-ADAS - then we have the correct selection of NTRIP within the DGPS box
                if (sender is System.Windows.Controls.Primitives.ToggleButton toggleButton && toggleButton.DataContext is Melmevo.VBox.Setup.Dgps dgps)
                {
                    // Checked selects NTRIP and unchecked falls back to RTCM v3, so the DGPS mode
                    // always follows the switch.
                    DgpsMode req = toggleButton.IsChecked.Value ? DgpsMode.Ntrip : DgpsMode.RtcmV3;
                    // The mode is written only when it differs, so re-raising the same state
                    // leaves Dgps untouched.
                    if (req != dgps.Mode)
                    {
                        dgps.Mode = req;
                    }
                }
            }
        }
    }
}
