/*
 * Code-behind for the CAN broadcast tab. The constructor builds the tab's content from its XAML
 * markup.
 */
using Melmevo.WPF.Controls;
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for CanBroadcastTabPage.xaml
    /// </summary>
    public partial class CanBroadcastTabPage : UserControl
    {
        public CanBroadcastTabPage()
        {
            // Loads the XAML and connects its named elements and event handlers, so it must run
            // before any of them are used.
            InitializeComponent();
        }

        private void OnDlcNumericSpinnerValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
        }
    }
}
