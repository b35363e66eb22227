/*
 * Code-behind that opens CANChannelPropertiesDialog to edit a channel and passes clear requests to
 * the view model. Both edit paths, the routed CommandEditChannel and Button_Click, build a dialog
 * from the clicked button's DataContext. Each then copies in this control's merged resource
 * dictionaries, parents the dialog to the enclosing Window and shows it modally. Buttons that
 * carry any Style are ignored by every handler.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.DataSource;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for WheelSpeedInputControl.xaml
    /// </summary>
    public partial class WheelSpeedInputControl : UserControl
    {
        /// <summary>
        /// Set from outside; only Button_Click passes it on to the dialog.
        /// </summary>
        public static readonly DependencyProperty VehicleDataBaseProperty = DependencyProperty.Register("VehicleDataBase", typeof(VehicleEcuDataBase), typeof(WheelSpeedInputControl));

        public static readonly RoutedCommand CommandEditChannel = new RoutedCommand();

        /// <summary>
        /// Get or sets vehicle data base.
        /// </summary>
        public VehicleEcuDataBase VehicleDataBase
        {
            get { return (VehicleEcuDataBase)GetValue(VehicleDataBaseProperty); }
            set { SetValue(VehicleDataBaseProperty, value); }
        }

        public WheelSpeedInputControl()
        {
            InitializeComponent();
        }

        private void CommandEditChannel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandEditChannel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Button b = e.OriginalSource as Button;
            // Only unstyled buttons act; a button with any Style, or a source that is not a
            // button, does nothing.
            if (b == null || b.Style != null)
            {
                return;
            }
            CANChannelPropertiesDialog dialog = new CANChannelPropertiesDialog
            {
                DataContext = DataContext,
                EditedChannel = b.DataContext as IEditableObject
            };
            if (Resources != null)
            {
                // Copying the merged dictionaries lets the dialog resolve the same resources this
                // control uses.
                foreach (ResourceDictionary res in Resources.MergedDictionaries)
                {
                    dialog.Resources.MergedDictionaries.Add(res);
                }
            }
            dialog.Owner = this.FindVisualParent<Window>();

            ILiveData vm = b.DataContext as ILiveData;
            // Live data is switched on only while the modal dialog is open, because ShowDialog
            // blocks until it closes; it is then switched off again.
            if (vm != null)
            {
                vm.IsLiveDataRequired = true;
            }

            dialog.ShowDialog();

            if (vm != null)
            {
                vm.IsLiveDataRequired = false;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b == null || b.Style != null)
            {
                return;
            }
            // Unlike the command path, this dialog takes mainGrid's DataContext, shows channel
            // properties and receives VehicleDataBase.
            CANChannelPropertiesDialog dialog = new CANChannelPropertiesDialog
            {
                DataContext = mainGrid.DataContext,
                ShowChannelProperties = true,
                VehicleDataBase = VehicleDataBase,
                EditedChannel = b.DataContext as IEditableObject
            };
            if (Resources != null)
            {
                foreach (ResourceDictionary res in Resources.MergedDictionaries)
                {
                    dialog.Resources.MergedDictionaries.Add(res);
                }
            }
            dialog.Owner = this.FindVisualParent<Window>();
            dialog.ShowDialog();
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b == null || b.Style != null)
            {
                return;
            }
            // Expects the button to sit directly in a Grid whose DataContext is the
            // IWheelSpeedInput. The button's own DataContext is the command parameter, and
            // CanExecute gates Execute.
            if (((Grid)b.Parent).DataContext is IWheelSpeedInput viewModel)
            {
                if (viewModel.ClearWheelSpeedInput.CanExecute(b.DataContext))
                {
                    viewModel.ClearWheelSpeedInput.Execute(b.DataContext);
                }
            }
        }
    }
}
