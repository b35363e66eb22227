using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
  /// <summary>
  /// Interaction logic for NewCanTxIdentifiersLine.xaml
  /// </summary>
  public partial class NewCanTxIdentifiersLine : UserControl
  {
    /// <summary>
    /// Code-behind only loads the XAML for one identifier row.
    /// </summary>
    public NewCanTxIdentifiersLine()
    {
      InitializeComponent();
    }
  }
}
