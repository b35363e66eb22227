/*
 * Loads settings files into the view model and decides which external modules from those settings
 * get configured on the hardware. A load is accepted only if the file reads, passes a data check
 * or conversion, and suits the current setup; the view model's properties are then rebuilt and the
 * recent-file list updated. Each failure is reported through the Messenger instead. During
 * configuration, a module the base class cannot find can be remapped by the user to another unit,
 * and that choice is added to the dictionary of modules shared with the caller.
 */
namespace Melmevo.VBox.Setup
{
    #region Using Statement
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol;
    using Melmevo.FileRoutines;
    using Melmevo.VBox.Setup.Properties;
    using Melmevo.WPF.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

    #endregion

    /// <summary>
    /// The VBoxModule interacts with the hardware using the API.  There may be occasions where this is not
    /// possible and so it derives from the BaseModule which provides all the functionality of an older module.
    /// </summary>
    public partial class ViewModel : VBoxModule, IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts,
        ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask, IEthernet, IGetRevisions,
        IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IDataErrorInfo, IOutputConfigure,
        ISupportsPitchRollCalibration, IRealTimeClock, IRobotBlend, IRobotSetup,
        ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IVBoxApi, INotifyPropertyChanged, IVehicleDataBase,
        ISupportsReadOnlyModules, ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region Privates

        /// <summary>
        /// Loads the used data.
        /// </summary>
        /// <param name="filename">The filename.</param>
        private void InternalSettingsLoad(string filename)
        {
            // IsLoadingSettings stays true from here until the end of the method, across every
            // branch that returns normally.
            IsLoadingSettings = true;
            byte[]? fileData = null;
            List<ValueTuple<MelmevoSettingsFiles.RsfExtraData, object>>? extraData = null;
            // The load fills fileData and extraData through ref. userCancelled separates a
            // cancelled load from a real error, so only errors are shown to the user.
            if (MelmevoSettingsFiles.Load(filename, UnitType, AllowedSettingsFileSubTypes, new Version(0, 0, 0), null, 
                    ref fileData, ref extraData, out var errorMessage, out var userCancelled))
            {
                // The conversion only runs when TryAssignVolumeRestrictionState returns false; a
                // true from either call lets the data go on. The conversion may replace fileData
                // through ref.
                if (TryAssignVolumeRestrictionState(fileData) || Melmevo.VBox.Setup.Eeprom.VBox4.Helper.ConvertEeepromData((ushort)32773, ref fileData))
                {
                    // The original firmware version from the extra data decides compatibility, and
                    // this call overwrites errorMessage with the reason for any rejection.
                    if (IsRsfCompatibleWithCurrentSetup(fileData, MelmevoSettingsFiles.GetExtraData(extraData, MelmevoSettingsFiles.RsfExtraData.OriginalFirmwareVersionNumber), out errorMessage))
                    {
                        // Properties are rebuilt before the file is reported as recent, so only a
                        // file that was applied reaches the list.
                        RecreateProperties(filename, fileData, extraData);
                        Messenger.Default.Send(new UpdateRecentFileListMessage(filename, true));
                    }
                    else
                    {
                        // The message is sent on the UI dispatcher with the
                        // "SlidingInformationMessage" token, so only recipients registered for
                        // that token receive it.
                        UiDispatcher.Invoke(new Action(() => 
                        { 
                            Messenger.Default.Send(new InformationMessage(errorMessage, BaseModulesResources.Information), "SlidingInformationMessage"); 
                        }));
                    }
                }
                else
                {
                    // Reached when the data neither passed the check nor converted.
                    Messenger.Default.Send(ShowUserPromptMessage.Create(Properties.Resources.Information, VBox4Resources.FileNotValidForThisVersionOfFirmware, ShowUserPromptMessage.UserPromptButtons.OK, ShowUserPromptMessage.UserPromptImage.Information));
                }
            }
            else if (!userCancelled)
            {
                // A cancelled load shows nothing.
                Messenger.Default.Send(ShowUserPromptMessage.Create(Properties.Resources.Information, errorMessage, ShowUserPromptMessage.UserPromptButtons.OK, ShowUserPromptMessage.UserPromptImage.Information));
            }
            // IsBusy is cleared here even though this method never sets it.
            IsBusy = false;
            IsLoadingSettings = false;
        }

        #endregion
        #region Config settings
        #region Class Variables

        /// <summary>
        /// Gets the list of modules to configure.
        /// </summary>
        /// <param name="rsfModules">The RSF modules from the loaded settings</param>
        /// <returns>
        /// a list of modules to configure
        /// </returns>
        private Dictionary<RecordId, (byte[]? Module, List<byte[]?> Channels)> GetModulesToConfigure(IReadOnlyCollection<(byte[]? Module, List<byte[]?> Channels)> rsfModules, bool disableUserDialoguePrompt)
        {
            // The first byte of each module record is its RecordId. Only external modules pass the
            // filter; a CAN hub, or a module identified as sitting on one by its unit type and
            // serial number, is left out.
            return GetModulesToConfigure(rsfModules, disableUserDialoguePrompt, m => ((RecordId)m.Module[0]).IsExternalModule() && !this.IsCanHub(m.Module) && !this.IsCanHubModule((RecordId)m.Module[0], MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(m.Module, true), MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(m.Module)));
                                
        }

        /// <summary>
        /// Configures the RSF module.
        /// </summary>
        /// <param name="rsfModule">The RSF module.</param>
        /// <param name="contenders">The contenders.</param>
        protected override async Task<DeviceConfigurationResults?> ConfigureRsfModule((byte[]? Module, List<byte[]?> Channels) rsfModule, List<(RecordId Id, ushort UnitType, int SerialNumber)> contenders, List<byte[]>? undeployedSlotCache, Dictionary<RecordId, (byte[]? Module, List<byte[]?> Channels)> modulesToConfigure)
        {
            DeviceConfigurationResults? result = await base.ConfigureRsfModule(rsfModule, contenders, undeployedSlotCache, modulesToConfigure);

            // Only NoModuleFound opens the selection dialog; any other result is returned
            // unchanged.
            if(result == DeviceConfigurationResults.NoModuleFound)
            {
                // The dialog lists the missing unit's description and serial number, the names of
                // its channels decoded from each channel record, and each contender's serial
                // number as text.
                RcfUnitSelection unitSelection = new RcfUnitSelection
                {
                    UnitNotFoundDescription = ((RecordId)rsfModule.Module[0]).GetDescription(MelmevoSettingsFiles.GetUnitTypeFromModuleInfo(rsfModule.Module, true)),
                    UnitNotFoundSerialNumber = MelmevoSettingsFiles.GetSerialNumberFromModuleInfo(rsfModule.Module),
                    UnitNotFoundChannels = rsfModule.Channels.Select(c => VBoxApiChannelBase.FromRsfSettingsObject((RecordId)rsfModule.Module[0], c, 0)).Select(VBoxApiChannelBase.GetChannelName).ToList(),
                    UnitsAvailableForSelection = contenders.Select(c => c.SerialNumber.ToString()).ToList()
                };

                // ShowDialog returns a nullable bool; the mapping is only made when it is true and
                // a unit was picked.
                if (unitSelection.ShowDialog().Value && unitSelection.SelectedUnit is not null)
                {
                    // The chosen serial text is matched back to the first contender with that
                    // serial number. Dictionary.Add throws if that contender's Id is already a
                    // key.
                    modulesToConfigure.Add(contenders.First(c => c.SerialNumber.ToString() == unitSelection.SelectedUnit).Id, rsfModule);
                }
            }

            // The result stays NoModuleFound even after the user picks a unit; the caller sees the
            // choice only through modulesToConfigure.
            return result;
        }

        #endregion
        #endregion
        #region Leading module selection

        /// <summary>
        /// Only the first channel of the settings is decoded and sent to the unit.
        /// </summary>
        private async Task<bool> SetLeadingModule((byte[]? Module, List<byte[]?> Channels) rsfSetting)
        {
            // Change the channel of the leading module
            var channel = VBoxApiChannelBase.FromRsfSettingsObject((RecordId)rsfSetting.Module[0], rsfSetting.Channels[0], 0);
            // This starts as a failure code, so if no response callback runs, the request counts
            // as failed.
            ResponseCode channelResult = ResponseCode.ParameterOutOfRange;
            await Port.SendRequest(this.Api.SetChannelInformation(channel), responseReceived: r => channelResult = r.ResponseCode);

            // Any code other than Ok shows the send-failure prompt and returns false.
            if (channelResult != ResponseCode.Ok)
            {
                Messenger.Default.Send(ShowUserPromptMessage.Create(Melmevo.VBox.Setup.Properties.Resources.Error, CommonResources.FailedToSendDataToUnit));
                return false;
            }

            return true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the PropertyChanged event of the StandardCanOutputBank control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        void StandardCanOutputChannel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Senders of any other type are ignored.
            if (sender is StandardCanOutputChannel canOutput)
            {
                // The channel's DefaultIdentifier picks the CAN id entry. That entry is passed by
                // ref, so the shared handler changes the stored value in place.
                CanId_t_PropertyChanged(sender, e, ref GetCanid_t((int)canOutput.DefaultIdentifier));
            }
        }

        #endregion
    }
}
