/*
 * Code-behind for a tab page that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class NewCanPassThroughTabPage
    {
        public NewCanPassThroughTabPage()
        {
            InitializeComponent();
        }
    }
}
