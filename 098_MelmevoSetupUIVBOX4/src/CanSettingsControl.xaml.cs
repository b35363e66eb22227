/*
 * Opens a modal dialog for editing a custom CAN bit rate after running the clicked button's own
 * command. The dialog's data context is bound to a path under this control's data context, and it
 * gets this control's merged resource dictionaries so its styles resolve.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.MVVM;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for CanSettingsControl.xaml
    /// </summary>
    public partial class CanSettingsControl
    {
        public CanSettingsControl()
        {
            InitializeComponent();
        }

        private void OnEditCustomBitrateButtonClick(object sender, RoutedEventArgs e)
        {
            if (sender is not Button button)
            {
                return;
            }

            // The bound command runs before the dialog is built; when CanExecute is false, the
            // dialog still opens.
            if (button.Command is System.Windows.Input.ICommand command && command.CanExecute(null))
            {
                command.Execute(null);
            }

            var canBitRateDialog = new CANBitRateDialog();

            canBitRateDialog.SetBinding(DataContextProperty, new System.Windows.Data.Binding("Module.VBoxCan.CustomBaudRateViewModel") { Source = DataContext });
            foreach (ResourceDictionary resourceDictionary in Resources.MergedDictionaries)
            {
                canBitRateDialog.Resources.MergedDictionaries.Add(resourceDictionary);
            }

            // Walks up the visual tree to find the owning window; ShowDialog blocks until the
            // dialog closes.
            canBitRateDialog.Owner = this.FindVisualParent<Window>();
            canBitRateDialog.ShowDialog();
        }
    }
}
