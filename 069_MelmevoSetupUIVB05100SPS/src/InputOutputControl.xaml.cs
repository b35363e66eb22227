/*
 * Code-behind for a WPF user control whose constructor only builds the elements defined in its
 * XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for InputOutputControl.xaml
    /// </summary>
    public partial class InputOutputControl : System.Windows.Controls.UserControl
    {
        public InputOutputControl()
        {
            InitializeComponent();
        }
    }
}
