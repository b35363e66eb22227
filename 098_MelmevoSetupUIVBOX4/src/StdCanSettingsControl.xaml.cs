/*
 * Code-behind for the standard CAN settings view. One handler runs the button's own command and
 * then opens a modal bit rate dialog bound to the DataContext's CustomBaudRateViewModel. The other
 * resets the channel setup selection and sends a message asking for the channels setup page of
 * this port type.
 */
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for StdCanSettingsControl.xaml
    /// </summary>
    public partial class StdCanSettingsControl : UserControl
    {
        public StdCanSettingsControl()
        {
            InitializeComponent();
        }

        private void EditCustomBaudRateButton_Click(object sender, RoutedEventArgs e)
        {
            if(!(sender is Button ecbb))
            {
                return;
            }
            var cmd = ecbb.Command;
            // The bound command runs first, with a null parameter, before the dialog is created.
            if(cmd != null && cmd.CanExecute(null)) 
            {
                cmd.Execute(null);
            }

            var cbrd = new CANBitRateDialog();
            cbrd.SetBinding(DataContextProperty, new System.Windows.Data.Binding("CustomBaudRateViewModel") { Source = DataContext });
            // Copying the merged dictionaries lets the dialog resolve the same resources as this
            // control.
            foreach (ResourceDictionary dict in Resources.MergedDictionaries)
            {
                cbrd.Resources.MergedDictionaries.Add(dict);
            }
            cbrd.Owner = this.FindVisualParent<Window>();
            cbrd.ShowDialog();
        }

        private void GotoChannelsConfigButton_Click(object sender, RoutedEventArgs e)
        {
            var settings = DataContext as ICanPortSettings;
            if(settings != null)
            {
                ChannelSetupControl.SelectedExpander = new ValueTuple<RecordId, int, ushort>(RecordId.Undefined, 0, 0);
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(string.Format("ChannelsSetupControl {0}", settings.PortType));
            }
        }
    }
}
