using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
  /// <summary>
  /// Interaction logic for AdasPage.xaml
  /// </summary>
  public partial class AdasPage : UserControl
  {
    /// <summary>
    /// Code-behind only loads the XAML; the page has no logic of its own.
    /// </summary>
    public AdasPage()
    {
      InitializeComponent();
    }
  }
}
