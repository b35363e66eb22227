/*
 * Code-behind for the gyro calibration control, which only loads its XAML.
 */
using System.Windows.Controls;
namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for GyroCalibrationControl.xaml
    /// </summary>
    public partial class GyroCalibrationControl : UserControl
    {
        public GyroCalibrationControl()
        {
            this.InitializeComponent();
        }
    }
}
