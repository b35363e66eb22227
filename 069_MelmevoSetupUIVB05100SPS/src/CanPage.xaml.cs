/*
 * Code-behind for the CAN page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VB05_100SPS
{
	public partial class CanPage : UserControl
	{
		public CanPage()
		{
			InitializeComponent();
		}
	}
}
