namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using Comms.Serial.ComPort.ApiProtocol;
    using Converters;
    using Core;
    using DataSource;
    using DataTypes;
    using static Eeprom.VBox4;
    using Entities;
    using FileRoutines;
    using FileRoutines.MelmevoDataFile;
    using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;
    using static FileRoutines.MelmevoSettingsFiles;
    using Libraries.Adas;
    using ModulesContract;
    using ModulesBase;
    using Utilities;
    using GalaSoft.MvvmLight.Messaging;
    using Properties;

    /// <summary>
    /// The view model for the VBOX 4 base module loaded into the VBOX 4 Setup application.
    /// </summary>
    public partial class ViewModel : VBoxModule, IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask, IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IDataErrorInfo, IOutputConfigure, ISupportsPitchRollCalibration, IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IVBoxApi, INotifyPropertyChanged, IVehicleDataBase, ISupportsReadOnlyModules, ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        /// <summary>
        /// Firmware versions from which features are supported.
        /// </summary>
        internal struct FirmwareSupport
        {
            /// <summary>
            /// The firmware version used to disable static initialisation.
            /// </summary>
            internal static Version DisableStaticInitialisation = new Version(0, 0, 0);

            /// <summary>
            /// The firmware version from which the module supports CAN IDs 317 and 318.
            /// </summary>
            internal static Version CanId317_318 = new Version(0, 0, 0);

            /// <summary>
            /// The firmware version from which the module supports LoadSettings2 command.
            /// </summary>
            internal static Version ReloadEepromV2 = new Version(0, 0, 0);

            /// <summary>
            /// The firmware version from which the module supports Hotspot information.
            /// </summary>
            internal static Version MediaApi = new Version(0, 0, 0);
        }

        /// <summary>
        /// Handles a property change of the Kalman filter.
        /// </summary>
        /// <param name="s">The object that raised the event.</param>
        /// <param name="e">The PropertyChangedEventArgs thing.</param>
        private void OnKalmanFilterPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            KalmanFilter.PropertyHasChanged(
                ref this._model.eeprom.ImuIntegrationSettings.Enabled, 
                ref this._model.eeprom.ImuIntegrationSettings.Ant2Imu.X, 
                ref this._model.eeprom.ImuIntegrationSettings.Ant2Imu.Y, 
                ref this._model.eeprom.ImuIntegrationSettings.Ant2Imu.Z, 
                e.PropertyName);

            if (string.Equals(e.PropertyName, "IsImuInUse"))
            {
                // CAN ID 787 (0x313) is disabled before it is hidden, so a hidden output does not
                // stay enabled.
                if (!this.ShowCanTxId313)
                {
                    this.DisableCanId(787);
                }

                this.VBoxCan.ShowHideOutput(new List<uint> { 787u }, this.ShowCanTxId313, true);
                this.ShowHideCanId0x323();
                if (this.IsWheelSpeedInputSupported)
                {
                    // Wheel speed inputs follow the IMU state.
                    this.SetUseWheelSpeed(this.wheelSpeedInputs, KalmanFilter.IsImuInUse);
                }

                this.AreRobotModeSettingsStillOk(RobotSettingToCheck.CanId802);
            }
            else if (string.Equals(e.PropertyName, "UpdateVboxRequired"))
            {
                // While RCF data is loading, the settings are not written to the unit and the busy
                // state is left untouched.
                if (KalmanFilter.LoadingRcfData)
                {
                    return;
                }

                IsBusy = true;

                // Captured before the update runs so the background task can tell whether writing
                // the settings reset an already initialised Kalman filter; it stays false during
                // loading or when auto-update is suppressed, so no reset message is shown then.
                bool isKalmanFilterInitialised = !this.PreventAutoUpdateOfSettingsToUnit && !this.IsLoadingSettings && this.IsImuKalmanFilterInitialised();
                var update = new List<(int Address, List<byte> Data)>();
                // The enabled flag is written as a float, matching the float field it is stored
                // in.
                update.Add((4216, GetFloatAsBytes((float)this._model.eeprom.ImuIntegrationSettings.Enabled)));

                // Turning IMU integration off also turns off roof mount, sets the IMU status bit,
                // and resets every inertial comms module, so nothing that depends on the IMU is
                // left active.
                if (!KalmanFilter.IsImuInUse)
                {
                    KalmanFilter.RoofMountOptions.IsInUse = false;
                    this.UpdateRoofMount();
                    this.ResetImuStatusBits();
                    KalmanFilter.UpdateSummary();

                    // Disable all the IVBoxApiModules used for IMU integration if IMU integration is not enabled
                    foreach (var module in ((IVBoxApi)this).Modules.Where((IVBoxApiModule m) => m.VbbId == RecordId.VVInherComms))
                    {
                        module.Reset.Execute(false);
                    }
                }
                else if (!this.PreventAutoUpdateOfSettingsToUnit && !this.IsLoadingSettings)
                {
                    // If this property has not been set then ask the user if we should auto-set the settings or not...
                    if (this.AutoEnableKalmanFilterAttitudeTxIdentifiers == null)
                    {
                        this.AutoEnableKalmanFilterAttitudeTxIdentifiers =
                            this.ShowMessageBoxAlwaysOnTop(
                                string.Format(BaseModulesResources.EnableModuleChannelsForCanOutput, RecordId.VVInherComms.GetDescription()) + Environment.NewLine + Environment.NewLine + BaseModulesResources.EnableCanDataWarning,
                                BaseModulesResources.Information,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question,
                                MessageBoxResult.No) == MessageBoxResult.Yes;
                    }

                    if (this.AutoEnableKalmanFilterAttitudeTxIdentifiers.Value)
                    {
                        foreach (var item in this.VBoxCan.Output.Where(i => i.DefaultIdentifier == 803u))
                        {
                            // Outputs whose in-use flag cannot be changed are skipped.
                            if (item.IsInUseEnabled)
                            {
                                item.IsInUse = true;
                            }
                        }

                        // The offset skips 34 CanId_t entries from the CAN ID table start, so it
                        // writes the entry for 0x323 (803); the entry size comes from
                        // Marshal.SizeOf, so the offset follows any change to the CanId_t layout.
                        update.Add((7616 + (34 * Marshal.SizeOf(typeof(Eeprom.CanId_t))), new List<byte>(StructureFunctions.StructureToByteArray(this._model.eeprom.CanId323))));
                    }
                }

                // Any non-normal GNSS optimisation is forced back to Normal when IMU settings are
                // written, and the GNSS block is added to the same update.
                if (Gps.Optimisation != GpsOptimisation.Normal)
                {
                    Gps.Optimisation = GpsOptimisation.Normal;
                    update.Add((4104, Enumerable.ToList<byte>(StructureFunctions.StructureToByteArray(this._model.eeprom.GnssSettings))));
                }

                // The whole IMU integration block is written last, so edits made above (roof
                // mount, status bits, offsets) go out in one write.
                update.Add((4144, Enumerable.ToList<byte>(StructureFunctions.StructureToByteArray(this._model.eeprom.ImuIntegrationSettings))));

                // The memory write and CAN module refresh run off the UI thread; IsBusy is cleared
                // only when they finish, so the unit stays marked busy for the whole write.
                Task.Factory.StartNew(() =>
                {
                    this.UpdateEepromAndRefreshCanModules(update);
                    this.Gps.CheckForChanges();

                    // The user is told only when the filter was initialised before the write, IMU
                    // integration is still on, and the filter is no longer initialised afterwards.
                    if (isKalmanFilterInitialised && this.KalmanFilter.IsImuInUse && !this.IsImuKalmanFilterInitialised())
                    {
                        this.InformUserKalmanFilterHasBeenReset(string.Empty);
                    }

                    this.IsBusy = false;
                });
            }
            else if (string.Equals(e.PropertyName, "ImuLeverArmCorrection"))
            {
                if (!IsLoadingSettings)
                {
                    ShowCalibrationLossWarning(e.PropertyName);

                    if (IsWheelSpeedInputSupported)
                    {
                        UpdateLeverArmImuToWheelOffset();
                    }
                }
            }
            else if (string.Equals(e.PropertyName, "UwbToImuOffset"))
            {
                if (!IsLoadingSettings)
                {
                    // The UWB offset is copied into memory only outside settings loading, so
                    // values read from the unit are not overwritten while they load.
                    this._model.eeprom.ImuIntegrationSettings.Uwb2Imu.X = KalmanFilter.UwbToImuOffset.SignedAheadBehindValue;
                    this._model.eeprom.ImuIntegrationSettings.Uwb2Imu.Y = KalmanFilter.UwbToImuOffset.SignedRightLeftValue;
                    this._model.eeprom.ImuIntegrationSettings.Uwb2Imu.Z = KalmanFilter.UwbToImuOffset.SignedAboveBelowValue;
                    RaisePropertyChanged(nameof(VipsExternalImuEnabled));
                }
            }
        }

        /// <summary>
        /// Handles a property change of the roof mount options.
        /// </summary>
        /// <param name="s">The object that raised the event.</param>
        /// <param name="e">The PropertyChangedEventArgs thing.</param>
        private void OnRoofMountOptionsPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IRoofMount.IsInUse):
                    this.UpdateRoofMount();
                    KalmanFilter.UpdateSummary();
                    ShowCalibrationLossWarning(e.PropertyName);
                    break;
                case nameof(IRoofMount.IsAdasLowDynamicsMode):
                    this.ResetImuStatusBits();
                    KalmanFilter.UpdateSummary();
                    this.AreRobotModeSettingsStillOk(RobotSettingToCheck.AdasModeAndIsInUse);
                    ShowCalibrationLossWarning(e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// Handles a property change of the roof mount lever arm offset.
        /// </summary>
        /// <param name="s">The object that raised the event.</param>
        /// <param name="e">The PropertyChangedEventArgs thing.</param>
        private void OnLeverArmOffsetPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            // The memory is written and the calibration warning shown only when at least one axis
            // really differs, so a change event that repeats the same values raises no warning.
            if (this._model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X != KalmanFilter.RoofMountOptions.LeverArmOffset.SignedAheadBehindValue
                || this._model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y != KalmanFilter.RoofMountOptions.LeverArmOffset.SignedRightLeftValue
                || this._model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z != KalmanFilter.RoofMountOptions.LeverArmOffset.SignedAboveBelowValue)
            {
                this._model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X = KalmanFilter.RoofMountOptions.LeverArmOffset.SignedAheadBehindValue;
                this._model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y = KalmanFilter.RoofMountOptions.LeverArmOffset.SignedRightLeftValue;
                this._model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z = KalmanFilter.RoofMountOptions.LeverArmOffset.SignedAboveBelowValue;
                ShowCalibrationLossWarning("LeverArmOffset");
            }
        }

        /// <summary>
        /// Updates the roof mount.
        /// </summary>
        private void UpdateRoofMount()
        {
            if (!IsLoadingSettings)
            {
                // Roof mount is stored as a float flag: 1 for in use, 0 otherwise.
                _model.eeprom.ImuIntegrationSettings.RoofMount = KalmanFilter.RoofMountOptions.IsInUse ? 1f : 0f;
            }
        }

        /// <summary>
        /// Resets the Imu status bits.
        /// </summary>
        private void ResetImuStatusBits()
        {
            // Only sub-type 101 units get the status bit; other sub-types and loading leave the
            // bits as they are.
            if (!IsLoadingSettings && SubType == 101)
            {
                // Only bit 0 is set; the other status bits keep their values.
                _model.eeprom.ImuIntegrationSettings.StatusBits |= 1;
            }
        }

        /// <summary>
        /// Resets the busy state to false and tells the user the file they selected contained no valid data.
        /// </summary>
        private void InformUserFileContainsNoValidData()
        {
            this.IsBusy = false;
            MessageBox.Show(BaseModulesResources.FileDoesNotContainAnyValidData, BaseModulesResources.Information);
        }

        /// <summary>
        /// Checks whether the Kalman filter has IMU integration in use.
        /// </summary>
        /// <returns>A value indicating whether the IMU is in use.</returns>
        private bool IsKalmanFilterImuEnabled()
        {
            return this.KalmanFilter?.IsImuInUse == true;
        }

        /// <summary>
        /// Handles a property change of the high speed logging option.
        /// </summary>
        /// <param name="s">The object that raised the event.</param>
        /// <param name="e">The PropertyChangedEventArgs thing.</param>
        private void OnHighSpeedLoggingPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            // 255 turns high speed (500 Hz) ADC logging on and 0 turns it off.
            _model.eeprom.Adc500Hz = logOptions.HighSpeedLogging.IsActive ? 255 : 0;
            logOptions.UpdateSummary();
        }

        /// <summary>
        /// Handles a property change of the log options.
        /// </summary>
        /// <param name="s">The object that raised the event.</param>
        /// <param name="e">The PropertyChangedEventArgs thing.</param>
        private void OnLogOptionsPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            this.UpdateLogOptions(LogOptions, e.PropertyName, false);
        }

        /// <summary>
        /// Downloads a block of memory from the unit into the state's data.
        /// </summary>
        /// <param name="address">Byte address to start.</param>
        /// <param name="count">Number of bytes to read.</param>
        /// <param name="state">The state.</param>
        private void DownloadBlock(int address, int count, ref State state)
        {
            // Download with start address but standard protocol
            var memory = Port.DownloadFromUnit_StandardProtocol(address, count, true, state.unlockRequired);

            // If we have requested data check we have received the right amount
            if (memory.Count == count)
            {
                for (int i = 0; i < count; i++)
                {
                    // Overwrite data with that downloaded
                    state.data[address + i] = memory[i];
                }
            }
        }

        /// <summary>
        /// Handles recovery when entering Robot mode.
        /// </summary>
        /// <param name="userHasCancelledChanges">
        /// Indicates whether the user has cancelled change of mode to Robot
        /// </param>
        private void RestoreRobotModeSettings(bool userHasCancelledChanges)
        {
            // Run as task to prevent UI blocking which was massively annoying
            Task.Factory.StartNew(() =>
            {
                // Invoke on UI thread
                this.dispatcher.Invoke(new System.Action(() =>
                {
                    ((IVBoxApi)this).SuspendLivePreview();
                    Robot.UpdateModeSettings(false, false, userHasCancelledChanges);

                    ((IVBoxApi)this).ResumeLivePreview();
                }));
            });
        }

        /// <summary>
        /// Gets the Tag object for the RSF file.
        /// </summary>
        /// <returns>
        /// A tag object for RSF files.
        /// </returns>
        private (RsfExtraData RsfExtraData, object Tag) GetRsfTag()
        {
            var data = new List<(byte[] ConnectedModuleInfo, List<byte[]> Channels)>();
            Modules.ForEach(m => { data.Add(m.ToRsfSettingsObject()); });
            return (RsfExtraData.EssentialAndModules, data);
        }

        internal static void ApplyCanFdBusSettings(CanFdPort canFd, string busName, DefaultBaudRate baudRate, DefaultBaudRate dataRate, Eeprom.VBox4.CanFdSettings_t.CanFdBusSettingsMode_t settings)
        {
            canFd.BusName = busName;
            canFd.IsCanFdEnabled = settings.IsEnabled;
            canFd.BaudRate = baudRate;
            canFd.DataRate = dataRate;
            canFd.IsBusLoggingEnabled = settings.IsLoggingEnabled;
            canFd.IsTerminationEnabled = settings.IsTerminationEnabled;
        }

        private bool RestoreModuleChannelInformation(List<(byte[], List<byte[]>)> modulesSaved, RecordId requiredId, ChannelRequests requiredInformation, ref string error)
        {
            bool success = false;
            // DefaultIfEmpty stops FirstOrDefault from failing on an empty list; the first byte of
            // the module info holds the record ID. When nothing matches, Item1 is null and the
            // method returns false.
            var requiredModule = modulesSaved.DefaultIfEmpty((null, null)).FirstOrDefault(m => m.Item1 != null && m.Item1[0] == (int)requiredId);
            if (requiredModule.Item1 != null)
            {
                // A saved module with no channels returns false and sets no error.
                if (requiredModule.Item2?.Count > 0)
                {
                    // Channel count comes from the connected module with the same ID, or 0 when
                    // none is connected.
                    var channelCount = Modules?.Any(m => (int)m.VbbId == requiredModule.Item1[0]) == true ? Modules?.First(m => (int)m.VbbId == requiredModule.Item1[0]).Channels.Count ?? 0 : 0;
                    // With no connected channels this counts as success and nothing is sent;
                    // otherwise at most as many saved channels as the connected module has are
                    // restored. For example, 8 saved and 6 connected sends 6.
                    success = (channelCount == 0)
                        || this.Port.Api.SetChannelInformation(requiredId, (from c in requiredModule.Item2.Take(Math.Min(channelCount, requiredModule.Item2.Count)) select VBoxApiChannelBase.FromRsfSettingsObject(requiredId, c, 0)).ToList(), requiredInformation).Item1;
                    if (!success)
                    {
                        // The second byte of the module info becomes the high byte of the unit
                        // type used for the description.
                        error = "An error occured updating " + requiredId.GetDescription(((ushort)(requiredModule.Item1[1] << 8)));
                    }
                }
            }

            return success;
        }

        private bool IsSavedExternalNonHubModule((byte[], List<byte[]>) m)
        {
            return ((RecordId)m.Item1[0]).IsExternalModule() && !this.IsCanHub(m.Item1) && !this.IsCanHubModule((RecordId)m.Item1[0], m.Item1.GetUnitTypeFromModuleInfo(true), m.Item1.GetSerialNumberFromModuleInfo());
        }

        private bool IsNotCanHubModule(KeyValuePair<RecordId, (byte[], List<byte[]>)> i)
        {
            return !this.IsCanHub(i.Value.Item1) && !this.IsCanHubModule(i.Key, i.Value.Item1.GetUnitTypeFromModuleInfo(true), i.Value.Item1.GetSerialNumberFromModuleInfo());
        }

        internal static bool HasOutputChannels((byte[], List<byte[]>) module)
        {
            // True only when a saved module has at least one channel that decodes as an output.
            return module.Item1 != null && module.Item2?.Count > 0 && module.Item2.Select(c => VBoxApiChannelBase.FromRsfSettingsObject((RecordId)module.Item1[0], c, 0)).Any(s => s.IsOutput);
        }

        private bool IsRestorableExternalModule((byte[], List<byte[]>) m)
        {
            return ((RecordId)m.Item1[0]).IsExternalModule() && !this.IsCanHub(m.Item1) && !this.IsCanHubModule((RecordId)m.Item1[0], m.Item1.GetUnitTypeFromModuleInfo(true), m.Item1.GetSerialNumberFromModuleInfo());
        }

        internal static string GetChannelName(RecordId id, byte[] channelInfo)
        {
            return VBoxApiChannelBase.FromRsfSettingsObject(id, channelInfo, 0).Name;
        }

        internal static List<(string, string, float, float, ChannelStatusBits, byte[])> CopyChannelDefaults(IEnumerable<(string channelName, string channelId, float minimum, float maximum, ChannelStatusBits channelStatusBits, byte[] @default)> data)
        {
            var channels = data.ToList();
            var copies = new List<(string channelName, string channelId, float minimum, float maximum, ChannelStatusBits channelStatusBits, byte[] @default)>(channels.Count);
            if (channels.Count > 0)
            {
                for (int i = 0; i < channels.Count; i++)
                {
                    // Each default byte array is copied, so changing the result never alters the
                    // source data.
                    var defaultCopy = new byte[channels[i].@default.Length];
                    for (int j = 0; j < defaultCopy.Length; j++)
                    {
                        defaultCopy[j] = channels[i].@default[j];
                    }

                    copies.Add((channels[i].channelName, channels[i].channelId, channels[i].minimum, channels[i].maximum, channels[i].channelStatusBits, defaultCopy));
                }
            }

            return copies;
        }

        #region CAN modules
        private bool IsCanModuleSelectable(KeyValuePair<RecordId, (ResponseCode, ushort, int, Version, byte)> module, bool canHubDetected)
        {
            // VBoxCAN2 is selectable whatever its response code; other modules must be in use or
            // empty. Displays, MFD units, DSP03, CAN hub modules and type 30 external modules are
            // always excluded.
            return (module.Key == RecordId.VBoxCAN2 || module.Value.Item1 == ResponseCode.InUse || module.Value.Item1 == ResponseCode.Empty)
                && module.Key != RecordId.MFD
                && !this.IsMfdTouch(module)
                && !this.IsDsp03(module)
                && !this.IsCanHubModule(this.GetCanHubSerialNumber(), module.Value.Item2, module.Value.Item3, false)
                && !module.Key.IsExternalModule(module.Value.Item2, 30)
                && module.Key != RecordId.VBoxDisplay
                && module.Key != RecordId.VBoxDisplay2;
        }

        internal static bool IsRecognisedModule(KeyValuePair<RecordId, (ResponseCode, ushort, int, Version, byte)> module)
        {
            // We have a module that is recognised
            return module.Value.Item1 == ResponseCode.InUse && (module.Key == RecordId.VVInherComms
                || module.Key == RecordId.VVIntComms
                || module.Key == RecordId.VVRoadsterCanAdaptor
                || module.Key.IsExternalModule(module.Value.Item2, 23));
        }

        private IVBoxApiModule CreateVBoxApiModule(IVBoxApi vboxApi, RecordId id, ushort unitType, int serialNumber, Version version, ResponseCode code)
        {
            // Type 35 external modules get the CAN02 module, which also uses the port; every other
            // module gets the default one.
            if (id.IsExternalModule(unitType, 35))
            {
                return new ExternalCan02ApiModule(vboxApi, id, unitType, serialNumber, version, code, this.Port);
            }
            else
            {
                return new DefaultVBoxApiModule(vboxApi, id, unitType, serialNumber, version, code);
            }
        }

        /// <summary>
        /// Determines whether the module is an external module of type 23 whose unit type does not have both bits of mask 48 set.
        /// </summary>
        /// <param name="id">The module record id.</param>
        /// <param name="unitType">The unit type of the module as an integer.</param>
        /// <returns>True if the module matches.</returns>
        internal static bool IsStandardExternalModule(RecordId id, ushort unitType)
        {
            return id.IsExternalModule(unitType, 23) && (unitType & 48) != 48;
        }

        /// <summary>
        /// Gets the external CAN channel no.
        /// </summary>
        /// <param name="id">The module's record ID.</param>
        /// <returns>The external module's CAN channel number or 0 if not a external module.</returns>
        internal static int GetExternalCanChannelNumber(RecordId id)
        {
            int channelNo = 0;
            // This relies on ExternalCH1 to ExternalCH3 having consecutive enum values:
            // ExternalCH2 gives 2. Any other ID gives 0.
            if (id >= RecordId.ExternalCH1 && id <= RecordId.ExternalCH3)
            {
                channelNo = id - RecordId.ExternalCH1 + 1;
            }

            return channelNo;
        }

        /// <summary>
        /// Test if this is a module which supports the Hotspot feature.
        /// </summary>
        /// <param name="module">The CAN module to test.</param>
        /// <returns>True if this module supports hotspot.</returns>
        internal static bool SupportsHotspot(CanBaseModule module)
        {
            CanModule canModule = module as CanModule;
            // ExtraData index 5 holds the sub-type; only unit type 23 CanModule instances are
            // checked.
            return canModule != null && module.UnitType == 23 && (IsCan94(canModule.ExtraData[5]) || IsHotspotSubType(canModule.ExtraData[5]));
        }

        /// <summary>
        /// Determines whether the subtype indicates this is a CAN094 module.
        /// </summary>
        /// <param name="subType">The sub-type of the module.</param>
        /// <returns>True if this is a CAN094.</returns>
        internal static bool IsCan94(byte subType)
        {
            return subType == 52;
        }

        /// <summary>
        /// Determines whether the subtype is one of the further sub-types that support the hotspot feature.
        /// </summary>
        /// <param name="subType">The sub-type of the module.</param>
        /// <returns>True if the sub-type is one of them.</returns>
        internal static bool IsHotspotSubType(byte subType)
        {
            return subType == 53 || subType == 54 || subType == 55;
        }
        #endregion
        /// <summary>
        /// Temporary call placed here so external calls can still work.
        /// </summary>
        private void RescanCanModules()
        {
            this.RescanCan();
        }
    }
}
