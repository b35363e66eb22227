namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for the IMU user control. This contains all IMU parameter displays.
  /// </summary>
  public partial class ImuControl : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ImuControl"/> class.
    /// </summary>
    public ImuControl()
    {
      // Builds the settings, orientation and wheel speed tab pages declared in the XAML.
      this.InitializeComponent();
    }
  }
}
