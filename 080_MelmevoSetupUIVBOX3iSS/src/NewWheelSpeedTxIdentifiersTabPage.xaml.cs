/*
 * Code-behind that only loads its XAML markup and adds no logic.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
  /// <summary>
  /// Interaction logic for NewWheelSpeedTxIdentifiersTabPage.xaml
  /// </summary>
  public partial class NewWheelSpeedTxIdentifiersTabPage : UserControl
  {
    public NewWheelSpeedTxIdentifiersTabPage()
    {
      InitializeComponent();
    }
  }
}
