namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for the IMU settings tab page.
  /// </summary>
  public partial class ImuSettingsTabPage : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ImuSettingsTabPage"/> class.
    /// </summary>
    public ImuSettingsTabPage()
    {
      // Loads the XAML, creating the integration, location, mounting and offset group boxes.
      this.InitializeComponent();
    }
  }
}
