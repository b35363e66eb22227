namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for the GPS settings tab page.
  /// </summary>
  public partial class GpsSettingsTabPage : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="GpsSettingsTabPage"/> class.
    /// </summary>
    public GpsSettingsTabPage()
    {
      // Loads the XAML, creating the dynamics radio buttons, correction combo boxes and leap
      // second spinner.
      this.InitializeComponent();
    }
  }
}
