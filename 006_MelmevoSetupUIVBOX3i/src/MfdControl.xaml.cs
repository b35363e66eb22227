/*
 * Code-behind for a user control whose content comes entirely from its markup.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
  public partial class MfdControl : UserControl
  {
    public MfdControl()
    {
      InitializeComponent();
    }
  }
}
