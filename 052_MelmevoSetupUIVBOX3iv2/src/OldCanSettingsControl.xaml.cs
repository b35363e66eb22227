/*
 * Code-behind for the CAN settings control with two button handlers. One swaps the routing
 * diagram. The other runs the clicked button's command and then opens a modal bitrate dialog whose
 * DataContext is bound to Module.VBoxCan.CustomBaudRateViewModel on this control's DataContext,
 * and which receives this control's merged resource dictionaries.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.MVVM;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for OldCanSettingsControl.xaml
    /// </summary>
    public partial class OldCanSettingsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OldCanSettingsControl"/> class.
        /// </summary>
        public OldCanSettingsControl()
        {
            this.InitializeComponent();
        }

        private void OnSwapButtonClick(object sender, RoutedEventArgs e)
        {
            this.CanRoutingDiagram.Swap();
        }

        private void OnEditCustomBitrateButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                var command = button.Command;
                // CanExecute guards only the command. The dialog below still opens when the
                // command is null or disabled.
                if (command != null && command.CanExecute(null))
                {
                    command.Execute(null);
                }

                var dialog = new CANBitRateDialog();

                // Bind the bit rates to our dialog.
                dialog.SetBinding(FrameworkElement.DataContextProperty, new System.Windows.Data.Binding("Module.VBoxCan.CustomBaudRateViewModel") { Source = this.DataContext });

                // The same dictionary instances are added to the dialog's merged list; they are
                // not copied.
                foreach (var resource in this.Resources.MergedDictionaries)
                {
                    dialog.Resources.MergedDictionaries.Add(resource);
                }

                // int.MaxValue is passed as the search limit, and whatever Window FindVisualParent
                // returns becomes the dialog's owner.
                dialog.Owner = this.FindVisualParent<Window>(int.MaxValue);
                // ShowDialog blocks this handler until the dialog is closed.
                dialog.ShowDialog();
            }
        }

    }
}
