namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for the GPS user control. This contains all GPS parameter displays.
  /// </summary>
  public partial class GpsControl : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="GpsControl"/> class.
    /// </summary>
    public GpsControl()
    {
      // Builds the three tab pages declared in XAML; each page constructs its own children.
      this.InitializeComponent();
    }
  }
}
