namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for the GPS dual antenna tab page.
  /// </summary>
  public partial class DualAntennaTabPage : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="DualAntennaTabPage"/> class.
    /// </summary>
    public DualAntennaTabPage()
    {
      // Loads the XAML and creates the named group boxes and the separation spinner before any
      // use.
      this.InitializeComponent();
    }
  }
}
