/*
 * Code-behind for the CAN transmit identifiers tab; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VB05_100SPS
{
	public partial class CanTxIdentifiersTabPage : UserControl
	{
		public CanTxIdentifiersTabPage()
		{
			InitializeComponent();
		}
	}
}
