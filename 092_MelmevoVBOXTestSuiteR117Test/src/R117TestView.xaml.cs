using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.R117Test
{
	/// <summary>
	///  Interaction logic for R117TestView.xaml
	/// </summary>
	[PluginView(ProductIdentifier = "BXY")]
	public partial class R117TestView
	{
		/// <summary>Initializes a new instance of the <see cref="R117TestView" /> class.</summary>
		public R117TestView() => InitializeComponent();
	}
}
