using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using Melmevo.Core.Windows;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.WPF.Utilities;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Members of IEthernet, IVBoxApi and IWheelSpeedInput that none of the module's files holds,
    /// written after the VBOX 3i module's (050) and the speed sensor's (105) copies, on the VBOX 4
    /// image: the Ethernet block at 640 (010's VBox4.Addresses), the wheel speed inputs at 800 and
    /// 816 (as ViewModel.ResetDefaults.cs keeps them) and the antenna to wheel speed offset in the IMU
    /// integration settings.
    /// </summary>
    public partial class ViewModel
    {
        void IEthernet.UpdateEthernetSettings()
        {
            if (this.PreventAutoUpdateOfSettingsToUnit || this.IsLoadingSettings)
            {
                return;
            }

            if (((IEthernet)this).EthernetSettingsHaveChanged)
            {
                this.IsBusy = true;

                Task.Factory.StartNew(() =>
                {
                    var bytes = this._model.eeprom.EthernetSettings.StructureToByteArray().ToList();

                    // The single & runs the unlock even if quiet mode fails; the upload and reload
                    // only happen when both succeed.
                    if (this.Port.SetQuiet_StandardProtocol(true, false, true) & this.Port.Unlock_StandardProtocol(false) && this.Port.UploadToUnit_StandardProtocol(Eeprom.VBox4.Addresses.EthernetSettings, bytes, false) && this.Port.ReloadEEPROM_StandardProtocol(string.Empty))
                    {
                        this.SetOriginalEeprom(Eeprom.VBox4.Addresses.EthernetSettings, bytes);
                    }

                    this.Port.Lock_StandardProtocol();
                    this.Port.SetQuiet_StandardProtocol(false, false, true);
                    this.IsBusy = false;
                });
            }
        }

        public bool IsImuKalmanFilterInitialised()
        {
            var (success, returnedData) = this.Port.Api.GetLiveChannelData(new List<RecordId> { RecordId.GpsModule });
            // Bit value 8 of live channel 22 of the GPS module is the initialised flag; a failed
            // read counts as not initialised.
            return success && (Convert.ToUInt32(returnedData[0].liveData[22]) & 8u) == 8u;
        }

        public void InformUserKalmanFilterHasBeenReset(string message = "")
        {
            Messenger.Default.Send(new MessageBoxMessage(null)
            {
                Buttons = MessageBoxButton.OK,
                Title = Properties.BaseModulesResources.Information,
                Text = string.IsNullOrEmpty(message) ? Properties.BaseModulesResources.KalmanFilterHasBeenReset : message + Environment.NewLine + Environment.NewLine + Properties.BaseModulesResources.KalmanFilterHasBeenReset,
                CloseButtonVisibility = Visibility.Collapsed
            }, "SlidingMessageBoxMessage");
        }

        /// <summary>The image's place of the antenna to wheel speed offset.</summary>
        private static uint Ant2WssAddress => (uint)Model.offsetof(nameof(ImuIntegrationSettings_t.Ant2Wss));

        public List<(uint eepromAddress, byte[] data)> GetWheelSpeedEepromData()
        {
            return new List<(uint eepromAddress, byte[] data)>
            {
                (800, StructureFunctions.StructureToByteArray(this._model.eeprom.ImuWheelSpeed1)),
                (816, StructureFunctions.StructureToByteArray(this._model.eeprom.ImuWheelSpeed2)),
                (Ant2WssAddress, StructureFunctions.StructureToByteArray(this._model.eeprom.ImuIntegrationSettings.Ant2Wss)),
            };
        }

        public void SetWheelSpeedEepromData(List<(uint eepromAddress, byte[] data)> newData)
        {
            // The inputs are bound channels, so they are replaced on the UI thread.
            Action apply = () =>
            {
                foreach (var (address, data) in newData)
                {
                    if (address == 800)
                    {
                        this.CreateWheelSpeedInputs((Can02Data_t)StructureFunctions.Create(data, typeof(Can02Data_t)), "WheelSpd 1", ref this.wheelSpeedInputs[0]);
                        this.UpdateImuWheelSpeed((VciChannel)this.wheelSpeedInputs[0], ref this._model.eeprom.ImuWheelSpeed1);
                    }
                    else if (address == 816)
                    {
                        this.CreateWheelSpeedInputs((Can02Data_t)StructureFunctions.Create(data, typeof(Can02Data_t)), "WheelSpd 2", ref this.wheelSpeedInputs[1]);
                        this.UpdateImuWheelSpeed((VciChannel)this.wheelSpeedInputs[1], ref this._model.eeprom.ImuWheelSpeed2);
                    }
                    else if (address == Ant2WssAddress)
                    {
                        this._model.eeprom.ImuIntegrationSettings.Ant2Wss = (LeverArmOffsets_t)StructureFunctions.Create(data, typeof(LeverArmOffsets_t));
                        // The offset is shown Y, X, Z, as the module's load does (ViewModel.SaveAndRestoreSettings.cs).
                        this.AntennaToWheelSpeedOffset.SetOffsetValue((float)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Y,
                            (float)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.X, (float)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Z);
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Invalid address for SetWheelSpeedEepromData : {0}", address));
                    }
                }
            };

            if (this.dispatcher != null)
            {
                this.dispatcher.Invoke(apply);
            }
            else
            {
                apply();
            }
        }
    }
}
