/*
 * Code-behind for a tab control that only loads its markup-defined content.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
  public partial class MfdLapTimesTab : UserControl
  {
    public MfdLapTimesTab()
    {
      InitializeComponent();
    }
  }
}
