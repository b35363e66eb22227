/*
 * Code-behind for a tab where double-clicking the screen-items image toggles between two
 * radio-button choices.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX3i
{
  public partial class MfdGeneralTab : UserControl
  {
    public MfdGeneralTab()
    {
      InitializeComponent();
    }

    private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (ScreenItemsImage.HitTest(e))
      {
        // A null or false state selects the 2 option, so only an already checked 2 option flips to
        // 4.
        if (ScreenItems2RadioButton.IsChecked == true)
          ScreenItems4RadioButton.IsChecked = true;
        else
          ScreenItems2RadioButton.IsChecked = true;
      }
    }
  }
}
