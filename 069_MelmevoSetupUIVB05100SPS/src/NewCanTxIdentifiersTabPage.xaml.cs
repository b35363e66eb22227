/*
 * Code-behind for a WPF user control that adds no behaviour in code; its constructor only builds
 * the elements declared in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for NewCanTxIdentifiersTabPage.xaml
    /// </summary>
    public partial class NewCanTxIdentifiersTabPage : System.Windows.Controls.UserControl
    {
        public NewCanTxIdentifiersTabPage()
        {
            InitializeComponent();
        }
    }
}
