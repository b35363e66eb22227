/*
 * Code-behind for one CAN transmit identifier line; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VB05_100SPS
{
	public partial class CanTxIdentifiersLine : UserControl
	{
		public CanTxIdentifiersLine()
		{
			InitializeComponent();
		}
	}
}
