namespace Melmevo.SetupUI.VBOX3iSS
{
  using System.Windows.Controls;

  /// <summary>
  /// Class to contain the IMU offset user control.
  /// </summary>
  public partial class ImuOffsetControl : UserControl
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ImuOffsetControl"/> class.
    /// </summary>
    public ImuOffsetControl()
    {
      // Loads the XAML; the root name is private, so outer code cannot reach it by that field.
      this.InitializeComponent();
    }
  }
}
