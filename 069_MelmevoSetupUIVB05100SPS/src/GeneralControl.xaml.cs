/*
 * Code-behind for the general user control; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VB05_100SPS
{
	public partial class GeneralControl : UserControl
	{
		public GeneralControl()
		{
			InitializeComponent();
		}
	}
}
