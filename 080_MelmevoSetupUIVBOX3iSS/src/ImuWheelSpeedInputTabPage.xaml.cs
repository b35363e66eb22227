/*
 * Code-behind for a tab page user control; its constructor only loads the control's XAML-defined
 * content.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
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
