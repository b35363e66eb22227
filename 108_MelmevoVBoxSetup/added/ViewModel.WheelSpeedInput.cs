namespace Melmevo.VBox.Setup
{
    using System.ComponentModel;

    /// <summary>
    /// A change to one of the two wheel speed inputs is written into its place in the settings
    /// (UpdateImuWheelSpeed, the inverse of CreateWheelSpeedInputs) and the "enabled but not
    /// configured" warning is refreshed.
    /// </summary>
    public partial class ViewModel
    {
        private void WheelSpeedInput_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is VciChannel wheelSpeed)
            {
                if (ReferenceEquals(sender, this.wheelSpeedInputs[0]))
                {
                    this.UpdateImuWheelSpeed(wheelSpeed, ref this._model.eeprom.imu_WheelSpeed1);
                }
                else if (ReferenceEquals(sender, this.wheelSpeedInputs[1]))
                {
                    this.UpdateImuWheelSpeed(wheelSpeed, ref this._model.eeprom.imu_WheelSpeed2);
                }
            }

            this.RaisePropertyChangedOnUI(nameof(this.WheelSpeedsEnabledButNotConfigured));
        }
    }
}
