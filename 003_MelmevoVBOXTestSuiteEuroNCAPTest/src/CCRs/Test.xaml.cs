namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRs
{
  using System.Windows.Controls;
  using PluginBase;

  /// <summary>
  /// Interaction logic for TestView.xaml
  /// </summary>
  [PluginView(ProductIdentifier = "BAM")]
  public partial class EuroNCAPCCRsTestView : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EuroNCAPCCRsTestView"/> class.
    /// </summary>
    public EuroNCAPCCRsTestView()
    {
      // This loads the XAML that defines the DashboardArea border.
      this.InitializeComponent();
    }
  }
}
