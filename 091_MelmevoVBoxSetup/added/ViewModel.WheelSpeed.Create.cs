namespace Melmevo.VBox.Setup
{
    using System.Linq;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.VBox.Setup.Eeprom;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

    /// <summary>
    /// The wheel speed inputs' set-up, which the module's files start and none of them holds:
    /// written after the VBOX 3i module's (050, ViewModel.EventsAndWheelSpeed.cs and ViewModel.WheelSpeedInputs.cs), on the VBOX 4
    /// image's fields (ImuWheelSpeed1 and 2, the IMU integration's Ant2Wss, the module channels).
    /// </summary>
    public partial class ViewModel
    {
        private void CreateWheelSpeed()
        {
            this.wheelSpeedVehicleDataBase = new VehicleEcuDataBase(false, SpeedSensorModule.WheelSpeedChannelFilter);
            this.wheelSpeedVehicleDataBase.PropertyChanged += (s, e) =>
            {
                // A source chosen for the wheel speeds becomes the vehicle database's too.
                if (string.Equals(e.PropertyName, nameof(VehicleEcuDataBase.Source)))
                {
                    this.VehicleDataBase.Source = this.wheelSpeedVehicleDataBase.Source;
                }
            };

            this.ClearWheelSpeedInput = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteClearWheelSpeedInput, this.CanClearWheelSpeedInput);

            // The offset is shown Y, X, Z, as the module's load does (ViewModel.SaveAndRestoreSettings.cs).
            this.gpsAntennaToWheelSpeedOffset = new ImuLeverArmOffsets((float)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Y, (float)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.X, (float)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Z, true, true, true);
            this.gpsAntennaToWheelSpeedOffset.PropertyChanged += (s, e) => this.UpdateLeverArmImuToWheelOffset();

            this.wheelSpeedInputs = new CanModuleChannel[2];
            this.CreateWheelSpeedInputs(this._model.eeprom.ImuWheelSpeed1, "WheelSpd 1", ref this.wheelSpeedInputs[0]);
            this.CreateWheelSpeedInputs(this._model.eeprom.ImuWheelSpeed2, "WheelSpd 2", ref this.wheelSpeedInputs[1]);

            this.wheelSpeedModuleChannels = new[] { this._model.eeprom.Imu_WheelSpeedModuleChannel1, this._model.eeprom.Imu_WheelSpeedModuleChannel2 };
        }

        /// <summary>
        /// Clears the input given, or with none every input and both module channels (index 255 of
        /// no module marks a slot unused), in the image too.
        /// </summary>
        private void ExecuteClearWheelSpeedInput(object param)
        {
            var inputs = param is VciChannel vciChannel ? new[] { vciChannel } : this.WheelSpeedInputs.Cast<VciChannel>().ToArray();
            foreach (var input in inputs)
            {
                input.Identifier = 0;
            }

            this.UpdateImuWheelSpeed((VciChannel)this.wheelSpeedInputs[0], ref this._model.eeprom.ImuWheelSpeed1);
            this.UpdateImuWheelSpeed((VciChannel)this.wheelSpeedInputs[1], ref this._model.eeprom.ImuWheelSpeed2);

            if (!(param is VciChannel))
            {
                for (int i = 0; i < this.WheelSpeedModuleChannels.Length; ++i)
                {
                    this.WheelSpeedModuleChannels[i] = new ChannelInfo_t { ModuleId = RecordId.NotRequired, Index = 255 };
                }

                this._model.eeprom.Imu_WheelSpeedModuleChannel1 = this.WheelSpeedModuleChannels[0];
                this._model.eeprom.Imu_WheelSpeedModuleChannel2 = this.WheelSpeedModuleChannels[1];
            }

            this.RaisePropertyChanged(nameof(this.WheelSpeedInputs));
            this.RaisePropertyChanged(nameof(this.WheelSpeedModuleChannels));
            Messenger.Default.Send(WheelSpeedControlState.Unknown);
        }
    }
}
