using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
	/// <summary>
	/// Interaction logic for R79LaneKeepTestView.xaml
	/// </summary>
	[PluginView(ProductIdentifier = "BXT")]
	public partial class R79LaneKeepTestView : UserControl
	{
		/// <summary>
		/// Initialises a new instance of the <see cref="R79LaneKeepTestView"/> class.
		/// </summary>
		public R79LaneKeepTestView()
		{
			// This loads the XAML, which defines the empty DashboardArea border.
			this.InitializeComponent();
		}
	}
}
