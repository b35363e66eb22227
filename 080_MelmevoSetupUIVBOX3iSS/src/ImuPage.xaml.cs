namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for the IMU page. This contains all IMU parameters and relevant software options.
  /// </summary>
  public partial class ImuPage : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ImuPage"/> class.
    /// </summary>
    public ImuPage()
    {
      // Creates the title row and the IMU control; the title grid sizes to content, the rest
      // fills.
      this.InitializeComponent();
    }
  }
}
