/*
 * Code-behind for the CAN settings tab, handling two button clicks: one runs the button's command
 * and then opens a modal custom-bitrate dialog bound to the page's data, and one swaps the routing
 * diagram.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.MVVM;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for CanSettingsTabPage.xaml
    /// </summary>
    public partial class CanSettingsTabPage : UserControl
    {
        public CanSettingsTabPage()
        {
            InitializeComponent();
        }

        private void OnEditCustomBitrateButtonClick(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button button))
                return;

            var command = button.Command;
            // The command runs with a null parameter only when it can execute; the dialog opens
            // either way.
            if (command != null && command.CanExecute(null))
                command.Execute(null);

            var dialog = new CANBitRateDialog();
            // Source is the page's DataContext as it is at click time.
            dialog.SetBinding(DataContextProperty,
                new Binding("Module.VBoxCan.CustomBaudRateViewModel") { Source = DataContext });
            // Copying the merged dictionaries lets the dialog resolve the same resources as the
            // page.
            foreach (var resourceDictionary in Resources.MergedDictionaries)
                dialog.Resources.MergedDictionaries.Add(resourceDictionary);
            // The owner is taken from the page's visual parents so the dialog is tied to the
            // containing window.
            dialog.Owner = this.FindVisualParent<Window>(int.MaxValue);
            dialog.ShowDialog();
        }

        private void OnSwapButtonClick(object sender, RoutedEventArgs e)
        {
            CanRoutingDiagram.Swap();
        }
    }
}
