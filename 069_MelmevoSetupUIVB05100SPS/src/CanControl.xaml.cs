/*
 * Code-behind for the CAN user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VB05_100SPS
{
	public partial class CanControl : UserControl
	{
		public CanControl()
		{
			InitializeComponent();
		}
	}
}
