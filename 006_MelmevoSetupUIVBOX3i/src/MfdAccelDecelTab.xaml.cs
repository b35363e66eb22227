/*
 * Code-behind for a WPF user control that, on its Loaded event, preselects the first entry of
 * PresetListBox when the list holds any items.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3i
{
	/// <summary>
	/// Interaction logic for MfdAccelDecelTab.xaml
	/// </summary>
	public partial class MfdAccelDecelTab : UserControl
	{
		public MfdAccelDecelTab()
		{
			this.InitializeComponent();
			this.Loaded += new RoutedEventHandler(OnControlLoaded);
		}

		private void OnControlLoaded(object sender, RoutedEventArgs e)
		{
			if(this.PresetListBox.Items.Count > 0)
			{
				this.PresetListBox.SelectedIndex = 0;
			}
		}
	}
}
