using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Melmevo.MVVM;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Represents a GUI for selecting the vehicle baud rate.
    /// </summary>
    public partial class VehicleBaudRateControl
    {
        public VehicleBaudRateControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the CANBitRateDialog window showing CAN baud rate options.
        /// </summary>
        /// <param name="sender">Radio button that was clicked to request the window.</param>
        private void OnCustomBaudRate_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is RadioButton button))
            {
                return;
            }

            var command = button.Command;
            // The button's command runs before the dialog opens; a missing command, or one that
            // cannot execute, is skipped.
            if (command?.CanExecute(null) == true)
            {
                command.Execute(null);
            }

            // Give the new window the right data and styling
            var canBitRateDialog = new CANBitRateDialog();

            Binding binding = new Binding("VehicleCanBaudRateViewModel")
            {
                Source = button.DataContext
            };

            // The data context is bound rather than assigned, so the dialog follows later changes
            // to VehicleCanBaudRateViewModel on the button's data context.
            canBitRateDialog.SetBinding(FrameworkElement.DataContextProperty, binding);

            // A separate Window does not pick up this control's resources, so the merged
            // dictionaries are copied to give the dialog the same styling.
            foreach (ResourceDictionary resourceDictionary in Resources.MergedDictionaries)
            {
                canBitRateDialog.Resources.MergedDictionaries.Add(resourceDictionary);
            }

            canBitRateDialog.Owner = this.FindVisualParent<Window>();

            canBitRateDialog.ShowDialog();
        }
    }
}
