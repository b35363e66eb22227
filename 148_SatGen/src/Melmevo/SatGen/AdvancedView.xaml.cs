/*
 * Code-behind for a window whose only behaviour beyond loading its XAML is closing itself when the
 * OK icon is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for AdvancedView.xaml
    /// </summary>
    public partial class AdvancedView : Window
    {
        public AdvancedView()
        {
            this.InitializeComponent();
        }

        private void AdvancedDialogueView_OnOKIconClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
