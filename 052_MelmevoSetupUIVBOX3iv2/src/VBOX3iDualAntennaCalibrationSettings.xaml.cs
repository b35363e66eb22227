/*
 * Exposes whether the ViewModel in the data context reports a VBOX3i ADAS unit, as a bindable
 * property with change notification. The value is read once: in the constructor if a ViewModel is
 * already the data context, otherwise on the first data-context change that supplies one, after
 * which the handler unsubscribes. Later changes are not tracked.
 */
using System.Windows.Controls;
using System.ComponentModel;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2 {
    // User control for displaying user command to instance calibration
    public partial class DualAntennaCalibrationSettings : UserControl, INotifyPropertyChanged {
		private bool isVBox3iAdas = false;

		public DualAntennaCalibrationSettings() {
			this.InitializeComponent();
            ViewModel Vm = this.DataContext as ViewModel;
            if(Vm != null)
            {
                IsVBox3iAdas = Vm.IsVBox3iAdas;
            }
            else
            {
                this.DataContextChanged += DualAntennaCalibrationSettings_DataContextChanged;
            }
		}

		private void DualAntennaCalibrationSettings_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			ViewModel Vm = this.DataContext as ViewModel;
			if (Vm != null)
			{
				IsVBox3iAdas = Vm.IsVBox3iAdas;
				this.DataContextChanged -= DualAntennaCalibrationSettings_DataContextChanged;
			}
		}

		public bool IsVBox3iAdas
		{
			get
			{
				return isVBox3iAdas;
			}
			// Private setter; raising PropertyChanged lets bindings update when the flag is copied
			// in.
			private set
			{
				isVBox3iAdas = value;
				RaisePropertyChanged("IsVBox3iAdas");
			}
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		private void RaisePropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
