using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iv2 {
	// User control for creating user command to instance calibration
	public partial class DualAntennaCalibration : UserControl {
		/// <summary>
		/// All content comes from the XAML, so this only loads it.
		/// </summary>
		public DualAntennaCalibration() {
			this.InitializeComponent();
		}
	}
}
