namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for the IMU Orientation tab page.
  /// </summary>
  public partial class ImuOrientationTabPage : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ImuOrientationTabPage"/> class.
    /// </summary>
    public ImuOrientationTabPage()
    {
      // Loads the XAML, creating the downward and forward face group boxes.
      this.InitializeComponent();
    }
  }
}
