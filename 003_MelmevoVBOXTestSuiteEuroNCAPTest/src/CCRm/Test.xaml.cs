namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRm
{
  using System.Windows.Controls;
  using PluginBase;

  /// <summary>
  /// Interaction logic for TestView.xaml
  /// </summary>
  [PluginView(ProductIdentifier = "BAN")]
  public partial class EuroNCAPCCRmTestView : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EuroNCAPCCRmTestView"/> class.
    /// </summary>
    public EuroNCAPCCRmTestView()
    {
      // This loads the XAML that defines the DashboardArea border.
      this.InitializeComponent();
    }
  }
}
