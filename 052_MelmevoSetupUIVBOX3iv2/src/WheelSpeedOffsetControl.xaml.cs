/*
 * Code-behind whose only work is loading the control's XAML layout in its constructor.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for WheelSpeedOffsetControl.xaml
    /// </summary>
    public partial class WheelSpeedOffsetControl : UserControl
    {
        public WheelSpeedOffsetControl()
        {
            InitializeComponent();
        }
    }
}
