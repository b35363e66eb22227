/*
 * Code-behind for a WPF user control with no logic beyond loading the elements declared in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for ImuControl.xaml
    /// </summary>
    public partial class ImuControl : System.Windows.Controls.UserControl
    {
        public ImuControl()
        {
            InitializeComponent();
        }
    }
}
