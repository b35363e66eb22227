/*
 * Opens a modal CAN bitrate dialog from an edit button, after running the button's own command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Melmevo.MVVM;

namespace Melmevo.SetupUI.VB05_100SPS
{
	public partial class CanSettingsTabPage : UserControl
	{
		public CanSettingsTabPage()
		{
			InitializeComponent();
		}

		private void OnEditCustomBitrateButtonClick(object sender, RoutedEventArgs e)
		{
			Button button = sender as Button;
			if (button == null)
			{
				return;
			}

			// The command runs first, and only if it can execute.
			ICommand command = button.Command;
			if (command != null && command.CanExecute(null))
			{
				command.Execute(null);
			}

			CANBitRateDialog dialog = new CANBitRateDialog();
			// The dialog is bound to a path under the current DataContext, so later changes along
			// that path reach the dialog.
			Binding binding = new Binding("Module.VBoxCan.CustomBaudRateViewModel");
			binding.Source = DataContext;
			dialog.SetBinding(FrameworkElement.DataContextProperty, binding);
			// Copying the merged dictionaries lets the separate dialog window resolve this page's
			// resources.
			foreach (ResourceDictionary dictionary in Resources.MergedDictionaries)
			{
				dialog.Resources.MergedDictionaries.Add(dictionary);
			}

			dialog.Owner = Melmevo.WPF.Utilities.Extensions.FindVisualParent<Window>(this, int.MaxValue);
			dialog.ShowDialog();
		}
	}
}
