namespace Melmevo.VBOXTestSuite.PluginBase.Graph;

/// <summary>
/// Interaction logic for ChartScaleDialog.xaml.
/// </summary>
public partial class ChartScaleDialog
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ChartScaleDialog"/> class.
	/// </summary>
	public ChartScaleDialog()
	{
		// Loads the window defined in ChartScaleDialog.xaml, which has no content.
		this.InitializeComponent();
	}
}
