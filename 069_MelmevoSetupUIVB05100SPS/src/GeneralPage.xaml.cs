/*
 * Code-behind for the general page; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VB05_100SPS
{
	public partial class GeneralPage : UserControl
	{
		public GeneralPage()
		{
			InitializeComponent();
		}
	}
}
