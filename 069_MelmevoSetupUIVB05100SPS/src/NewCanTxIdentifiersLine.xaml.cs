/*
 * Code-behind for a WPF user control whose constructor only calls InitializeComponent to build its
 * XAML-defined elements.
 */
using System.Windows;
using System.Windows.Controls;
namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for NewCanTxIdentifiersLine.xaml
    /// </summary>
    public partial class NewCanTxIdentifiersLine : System.Windows.Controls.UserControl
    {
        public NewCanTxIdentifiersLine()
        {
            InitializeComponent();
        }
    }
}
