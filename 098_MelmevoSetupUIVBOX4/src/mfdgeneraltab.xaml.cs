/*
 * Code-behind for the MFD general tab that lets a double-click on the screen-items image switch
 * between the ScreenItems2 and ScreenItems4 radio buttons.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for MfdGeneralTab.xaml
    /// </summary>
    public partial class MfdGeneralTab : UserControl
    {
        public MfdGeneralTab()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// HitTest limits the toggle to clicks over the image. A checked ScreenItems2 moves to
        /// ScreenItems4, and any other state, including a null IsChecked, selects ScreenItems2.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.ScreenItemsImage.HitTest(e))
            {
                if (this.ScreenItems2RadioButton.IsChecked == true)
                    this.ScreenItems4RadioButton.IsChecked = true;
                else
                    this.ScreenItems2RadioButton.IsChecked = true;
            }
        }
    }
}
