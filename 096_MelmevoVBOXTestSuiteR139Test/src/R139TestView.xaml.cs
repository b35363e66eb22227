using System.Windows;
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.R139Test
{
	/// <summary>
	/// Interaction logic for R139TestView.xaml
	/// </summary>
	public partial class R139TestView : UserControl
	{
		public R139TestView()
		{
			// Loads the XAML markup, which holds only the DashboardArea border.
			InitializeComponent();
		}
	}
}
