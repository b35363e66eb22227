using Melmevo.WPF.Utilities;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;
using System.Windows.Markup;

namespace Melmevo.SetupUI.VBOX3i
{
	/// <summary>
	/// Interaction logic for ChannelTable.xaml
	/// </summary>
	public partial class ChannelTable : UserControl
	{
		#region Dependency Properties

		/// <summary>Identifies the <see cref="EditedModule"/> dependency property.</summary>
		public static readonly DependencyProperty EditedModuleProperty = DependencyProperty.Register("EditedModule",
			typeof(object),
			typeof(ChannelTable),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

		#endregion Dependency Properties

		#region Routed Commands

		public static readonly RoutedCommand CommandEditChannel = new RoutedCommand();
		#endregion Routed Commands

		#region Constructor(s)

		public ChannelTable()
		{
			InitializeComponent();
		}

		#endregion Constructor(s)

		#region Properties

		/// <summary>
		/// The edited CAN module or any oobject with Channels property
		/// </summary>
		[Description("The edited CAN module or any oobject with Channels property"), Category("Common"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object EditedModule
		{
			get { return this.GetValue(EditedModuleProperty); }
			set { this.SetValue(EditedModuleProperty, value); }
		}

		#endregion Properties

		#region Private Methods

		private void CommandEditChannel_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		private void CommandEditChannel_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			var control = e.OriginalSource as Button;
			// Only a button with no style opens the dialog, so styled buttons raised through the
			// same command are ignored.
			if (control == null || control.Style != null)
			{
				return;
			}
			
			var channelPropertiesDialog = new CANChannelPropertiesDialog();
			channelPropertiesDialog.DataContext = this.DataContext;
			// Set the vehicle data base correctly
			ModuleSetup moduleSetup = channelPropertiesDialog.DataContext as ModuleSetup;
			if (moduleSetup != null)
			{
				IVehicleDataBase vehDatabase = moduleSetup.Module as IVehicleDataBase;
				if (vehDatabase != null)
				{
					// The in-use database is reset to the module's own database before the dialog
					// reads it, so the dialog starts from that database.
					vehDatabase.VehicleEcuDataBaseInUse = vehDatabase.VehicleDataBase;
					channelPropertiesDialog.VehicleDataBase = vehDatabase.VehicleEcuDataBaseInUse;
				}
			}

			// Null when the button's data context is not editable; the dialog then gets no edited
			// channel.
			channelPropertiesDialog.EditedChannel = control.DataContext as IEditableObject;
			channelPropertiesDialog.EditedModule = this.EditedModule;

			// We need to fake the resources to pick up the correct resources, we have only got a subset (cell templates) in this resource dictionary
			foreach (ResourceDictionary res in Resources.MergedDictionaries)
			{
				// The same dictionary instances are shared with the dialog, so the dialog renders
				// with the table's cell templates.
				channelPropertiesDialog.Resources.MergedDictionaries.Add(res);
			}

			// An owner makes the modal dialog stay over the main window and centre on it.
			channelPropertiesDialog.Owner = this.FindVisualParent<Window>();

			// Temporarily set up the CAN channel so that we can see live data
			var setupItem = control.DataContext as ILiveData;
			if (setupItem != null)
			{
				// Live data is on only while the modal dialog is open and is turned off after
				// ShowDialog returns. An exception from the dialog would skip the reset, because
				// there is no finally block.
				setupItem.IsLiveDataRequired = true;
			}

			channelPropertiesDialog.ShowDialog();

			if (setupItem != null)
			{
				setupItem.IsLiveDataRequired = false;
			}
		}

		/// <summary>
		/// Handles the OnClick event of clicking on custom baud rate on the channel table context menu.
		/// </summary>
		/// <param name="sender">The sender of the click event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void OnCustomBaudRate_Click(object sender, RoutedEventArgs e)
		{
			RadioButton radioButton = sender as RadioButton;
			if (radioButton == null)
			{
				return;
			}

			// Try and update back to the module.
			var command = radioButton.Command;
			// The radio button's own command runs first so the module records the custom choice
			// before the entry dialog opens.
			if (command != null && command.CanExecute(null))
			{
				command.Execute(null);
			}

			// Launch a custom baud rate entry dialog.
			CANBitRateDialog customBaudRateDialog = new CANBitRateDialog();
			// The binding is to the radio button's data context, so the dialog edits that item's
			// bit-rate view model and follows it if the data context changes.
			Binding canBaudRateBinding = new Binding("VehicleCanBaudRateViewModel");
			canBaudRateBinding.Source = radioButton.DataContext;
			customBaudRateDialog.SetBinding(DataContextProperty, canBaudRateBinding);

			// We need to fake the resources to pick up the correct resources, we have only got a subset (cell templates) in this resource dictionary
			foreach (ResourceDictionary res in Resources.MergedDictionaries)
			{
				customBaudRateDialog.Resources.MergedDictionaries.Add(res);
			}

			customBaudRateDialog.Owner = this.FindVisualParent<Window>();
			customBaudRateDialog.ShowDialog();
		}

		/// <summary>
		/// Handles the Click event of the LogToCardCheckBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void LogToCardCheckBox_Click(object sender, RoutedEventArgs e)
		{
			ICanLogAndSendOverSerial iCanLogAndSendOverSerial = this.EditedModule as ICanLogAndSendOverSerial;
			if (iCanLogAndSendOverSerial != null)
			{
				// Throws if the check box is three-state and indeterminate, because Value on a
				// null bool? throws.
				bool logChecked = ((CheckBox)sender).IsChecked.Value;
				if (logChecked == false)
				{
					// Clearing logging also clears send-over-serial, both on the check box and in
					// the module. The serial command must run before the log command.
					SendOverSerialAllCheckBox.IsChecked = false;
					iCanLogAndSendOverSerial.SelectDeSelectSendOverSerial.Execute(false);
				}

				iCanLogAndSendOverSerial.SelectDeSelectLog.Execute(logChecked);
			}
		}

		/// <summary>
		/// Handles the Click event of the SendOverSerialCheckBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs" /> instance containing the event data.</param>
		private void SendOverSerialCheckBox_Click(object sender, RoutedEventArgs e)
		{
			ICanLogAndSendOverSerial iCanLogAndSendOverSerial = this.EditedModule as ICanLogAndSendOverSerial;
			if (iCanLogAndSendOverSerial != null)
			{
				// The nullable IsChecked is passed as it is, so an indeterminate check box sends
				// null to the command.
				iCanLogAndSendOverSerial.SelectDeSelectSendOverSerial.Execute(((CheckBox)sender).IsChecked);
			}
		}

		#endregion Private Methods
	}

	/// <summary>
	/// Description for VehicleBaudRateConverter.
	/// </summary>
	public class VehicleBaudRateConverter : IValueConverter
	{
		#region Interface Implementations

		#region IValueConverter

		/// <summary>
		/// Converts the specified value.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The Result.</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only a boxed double gets the rate suffix; other numeric types and null show the bare
			// label. For example, 500.0 gives the label followed by " - 500.00 " and the
			// abbreviation.
			if (value != null && value is double)
			{
				return string.Format("{0} - {1:0.00} {2}", Properties.Resources.VehicleBaudRate, (double)value, Properties.Resources.KiloBitsPerSecondAbrv);
			}

			return Properties.Resources.VehicleBaudRate;
		}

		/// <summary>
		/// Converts a value back; not supported.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// Never returns.
		/// </returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion IValueConverter
		#endregion Interface Implementations
	}

	/// <summary>
	/// Converts an empty name to Not Set.
	/// </summary>
	public class NameNotSetConverter : IValueConverter
	{
		#region Interface Implementations

		#region IValueConverter

		/// <summary>
		/// Converts Name to Not Set if no name entered.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">Type of the target.</param>
		/// <param name="parameter">The parameter.</param>
		/// <param name="culture">The culture.</param>
		/// <returns>The Result.</returns>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The cast throws for a non-string value; null or an empty string shows the not-set
			// text.
			if (string.IsNullOrEmpty((string)value) == false)
			{
				return (string)value;
			}
			else
			{
				return Properties.Resources.NotSet;
			}
		}

		/// <summary>
		/// Converts a value back; not supported.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>
		/// Never returns.
		/// </returns>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion IValueConverter
		#endregion Interface Implementations
	}

}
