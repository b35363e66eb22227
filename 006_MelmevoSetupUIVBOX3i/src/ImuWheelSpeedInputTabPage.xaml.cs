/*
 * Code-behind for this tab page; it loads the XAML-defined layout and adds no behaviour of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for ImuWheelSpeedInputTabPage.xaml
    /// </summary>
    public partial class ImuWheelSpeedInputTabPage : UserControl
    {
        public ImuWheelSpeedInputTabPage()
        {
            InitializeComponent();
        }
    }
}
