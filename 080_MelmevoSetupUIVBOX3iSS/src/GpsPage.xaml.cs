namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for the GPS page. This contains all GPS parameters and relevant software options.
  /// </summary>
  public partial class GpsPage : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="GpsPage"/> class.
    /// </summary>
    public GpsPage()
    {
      // Creates the title row and the GPS control; the title grid sizes to content, the rest
      // fills.
      this.InitializeComponent();
    }
  }
}
