/*
 * Keeps the EEPROM image in _model.eeprom in step with the Kalman filter, roof-mount IMU and log
 * option views, and writes the changed blocks to the unit. Each UI property change first copies
 * its values into that image. When the Kalman filter asks for a unit update, the changed
 * structures are serialised into (address, bytes) pairs, and a background task writes them and
 * then checks whether the filter lost its initialisation. The rest are helpers that read or change
 * the shared kalmanFilter, CanHub, VBoxCan, Robot and module state: CAN channel setup, CAN
 * preview, pass-through usage flags, module identification and byte conversion.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using static Melmevo.VBox.Setup.DataTypes.ByteSwapped;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using Melmevo.CanPackage;
using Melmevo.DataSource;
using Melmevo.Libraries.Adas;
using Melmevo.Setup.ModulesBase;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, ISupportsPitchRollCalibration, IRobotSetup, IVBoxApi, IKalmanFilter, IAdasV2, IAdas,
        ICanPassThrough, IRealTimeClock, IOutputConfigure, IFrontPanel, IBluetooth, IGetRevisions, IExternalBattery, IDebugMode, IElevationMask,
        ICurrentUniversalLeapSeconds, ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules, IDualAntenna, ISupportsInternalA2DCalibration, ICanBusUsage,
        IRobotBlend, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region Kalman Filter

        #region Private methods

        #region Events

        private void KalmanFilter_UIPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            // The enable flag and the three antenna-to-IMU offsets go in by ref, so the Kalman
            // filter writes straight into the EEPROM image before the switch below acts on it. The
            // switch then serialises those updated fields.
            kalmanFilter.PropertyHasChanged(ref _model.eeprom.ImuIntegrationSettings.Enabled,
                ref _model.eeprom.ImuIntegrationSettings.Ant2Imu.X, ref _model.eeprom.ImuIntegrationSettings.Ant2Imu.Y,
                ref _model.eeprom.ImuIntegrationSettings.Ant2Imu.Z, e.PropertyName);

            switch (e.PropertyName)
            {
                case nameof(KalmanFilter.IsImuInUse):
                    // Turning the IMU on or off also changes whether the wheel-speed inputs are
                    // used and whether the robot mode settings still pass their IMU integration
                    // check.
                    ShowHideCanId0x323();
                    if (IsWheelSpeedInputSupported) SetUseWheelSpeed(wheelSpeedInputs, kalmanFilter.IsImuInUse);
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.ImuIntegration);
                    break;
                case nameof(KalmanFilter.UpdateVboxRequired):
                    {
                        // While RCF data is loading, no EEPROM update is queued and IsBusy is left
                        // untouched.
                        if (kalmanFilter.LoadingRcfData)
                        {
                            break;
                        }

                        base.IsBusy = true;
                        // Taken before any write, so the task below can tell whether this update
                        // caused the filter to lose its initialisation. It is false whenever
                        // auto-update is prevented or settings are loading, and then no reset
                        // message can appear.
                        var isKalmanFilterInitialised = !PreventAutoUpdateOfSettingsToUnit && !IsLoadingSettings && IsImuKalmanFilterInitialised();

                        // Each entry is an EEPROM address and the bytes to write there; the
                        // background task hands the whole list over in one call.
                        var update = new List<(int address, List<byte> data)>();

                        // The enabled value is always sent as float bytes at address 4216, whether
                        // the IMU is being turned on or off.
                        update.Add((4216, GetFloatAsBytes((float)_model.eeprom.ImuIntegrationSettings.Enabled)));

                        if (!kalmanFilter.IsImuInUse)
                        {
                            // With the IMU off, roof mount is forced off before
                            // ChangeAccelerometerSettings runs, so the EEPROM RoofMount value
                            // becomes 0 and the ADAS status bit is worked out again.
                            kalmanFilter.RoofMountOptions.IsInUse = false;
                            ChangeAccelerometerSettings();
                            SetImuIntegrationStatusBitsForAdas();
                            kalmanFilter.UpdateSummary();

                            // reset all inputs so they don't get used when the kalman filter is off
                            foreach (var m in ((IVBoxApi)this).Modules.Where(m => m.VbbId == RecordId.Vboxifsx04))
                            {
                                m.Reset.Execute(false);
                            }
                        }
                        else
                        {
                            if (!PreventAutoUpdateOfSettingsToUnit && !IsLoadingSettings)
                            {
                                // The user is asked only once. The nullable answer is kept, so
                                // later updates reuse Yes or No without asking again.
                                if (!AutoEnableKalmanFilterAttitudeTxIdentifiers.HasValue)
                                {
                                    AutoEnableKalmanFilterAttitudeTxIdentifiers =
                                        ShowMessageBoxAlwaysOnTop(
                                            $"{string.Format(BaseModulesResources.EnableModuleChannelsForCanOutput, RecordId.Vboxifsx04.GetDescription())}" +
                                            $"{Environment.NewLine}{Environment.NewLine}{BaseModulesResources.EnableCanDataWarning}",
                                            BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
                                }

                                if (AutoEnableKalmanFilterAttitudeTxIdentifiers.Value)
                                {
                                    // Only output channels with default identifier 0x323 that
                                    // allow being switched on are enabled. Channels with
                                    // IsInUseEnabled false are skipped.
                                    foreach (var channel in VBoxCan.Output.Where(i => i.DefaultIdentifier == 0x323))
                                    {
                                        if (channel.IsInUseEnabled)
                                        {
                                            channel.IsInUse = true;
                                        }
                                    }

                                    // The address is slot 34 of a table of CanId_t records
                                    // starting at 7616, so the CanId323 structure lands at 7616
                                    // plus 34 record sizes.
                                    update.Add((7616 + 34 * Marshal.SizeOf(typeof(CanId_t)), StructureFunctions.StructureToByteArray(_model.eeprom.CanId323).ToList()));
                                }
                            }
                        }

                        // GNSS optimisation is forced to Solution2 whenever this update runs. The
                        // GNSS block at 4104 is written only when that setting actually changed.
                        if (Gps.Optimisation != GpsOptimisation.Solution2)
                        {
                            Gps.Optimisation = GpsOptimisation.Solution2;

                            update.Add((4104, StructureFunctions.StructureToByteArray(_model.eeprom.GnssSettings).ToList()));
                        }
                        // The whole IMU integration structure at 4144 is always written last, so
                        // it carries the roof mount and status bit changes made above.
                        update.Add((4144, StructureFunctions.StructureToByteArray(_model.eeprom.ImuIntegrationSettings).ToList()));

                        // The writes run off the UI thread. IsBusy, set true above, is cleared
                        // only at the end of this task.
                        Task.Factory.StartNew(() =>
                        {
                            UpdateEepromAndRefreshCanModules(update);
                            Gps.CheckForChanges();
                            // A reset is reported only if the filter was initialised before the
                            // write, the IMU is still in use, and the filter is no longer
                            // initialised afterwards.
                            if (isKalmanFilterInitialised && KalmanFilter.IsImuInUse && !IsImuKalmanFilterInitialised())
                            {
                                InformUserKalmanFilterHasBeenReset("");
                            }
                            IsBusy = false;
                        });
                    }
                    break;
                case nameof(KalmanFilter.ImuLeverArmCorrection):
                    // Changing the IMU lever arm raises the calibration loss warning. On units
                    // with wheel-speed input, the IMU-to-wheel offset is also worked out again
                    // from the new lever arm.
                    ShowCalibrationLossWarning(e.PropertyName);
                    if (IsWheelSpeedInputSupported)
                    {
                        UpdateLeverArmImuToWheelOffset();
                    }
                    break;
            }
        }

        // Roof Mount Imu
        private void RoofMountOptions_UIPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Property names are matched as literal strings here, so a renamed
                // RoofMountOptions property would be ignored without any error.
                case "IsInUse":
                    // Order matters. RoofMount is written into the EEPROM image before the summary
                    // is rebuilt and the robot settings are checked against it.
                    ChangeAccelerometerSettings();
                    kalmanFilter.UpdateSummary();
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.ImuRoofMount);
                    ShowCalibrationLossWarning(e.PropertyName);
                    break;
                case "IsAdasLowDynamicsMode":
                    // Low-dynamics mode drives bit 0 of StatusBits, so the bit is updated before
                    // the summary and the ADAS mode check read it.
                    SetImuIntegrationStatusBitsForAdas();
                    kalmanFilter.UpdateSummary();
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.ImuAdasMode);
                    ShowCalibrationLossWarning(e.PropertyName);
                    break;
            }
        }

        private void RoofMountOptions_LeverArmOffset_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Check if the settings actually correspond to the IMU settings before doing anything
            if (_model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X != kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAheadBehindValue ||
                    _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y != kalmanFilter.RoofMountOptions.LeverArmOffset.SignedRightLeftValue ||
                    _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z != kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAboveBelowValue)
            {
                // All three axes are copied together. Ahead/behind maps to X, right/left to Y and
                // above/below to Z, with the signed values.
                _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X = kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAheadBehindValue;
                _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y = kalmanFilter.RoofMountOptions.LeverArmOffset.SignedRightLeftValue;
                _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z = kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAboveBelowValue;
                // The warning is raised only when at least one axis differed. Setting the same
                // offset again stays silent.
                ShowCalibrationLossWarning("LeverArmOffset");
            }
        }
        #endregion

        private void ChangeAccelerometerSettings()
        {
            // RoofMount is held in the EEPROM as a float flag: 1 when in use, 0 otherwise.
            _model.eeprom.ImuIntegrationSettings.RoofMount = kalmanFilter.RoofMountOptions.IsInUse ? 1f : 0f;
            if (this.adas != null)
            {
                // Low-dynamics mode follows the ADAS configuration whenever an ADAS object exists:
                // any mode other than None turns it on. Without ADAS the current value is kept.
                kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = this.adas.CurrentAdasModeNewFormat != AdasMode.None;
            }
        }

        private void SetImuIntegrationStatusBitsForAdas()
        {
            if (IsVBox3iAdas || kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode)
            {
                // Only bit 0 is set or cleared; the other StatusBits are kept. A VBox3i ADAS unit
                // always sets it, whatever low-dynamics mode says.
                _model.eeprom.ImuIntegrationSettings.StatusBits |= 0x00000001;
            }
            else
            {
                _model.eeprom.ImuIntegrationSettings.StatusBits &= ~0x00000001;
            }
        }

        private bool IsKalmanAndIsInUse()
        {
            // Returns false when no Kalman filter object exists, rather than throwing.
            return kalmanFilter?.IsImuInUse ?? false;
        }

        #endregion

        #endregion

        #region Log Options

        #region Private methods

        #region Events

        private void HighSpeedLogging_UIPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            // The 500 Hz ADC setting is stored as a byte-style flag: 255 when high-speed logging
            // is active, 0 when not.
            _model.eeprom.Adc500Hz = logOptions.HighSpeedLogging.IsActive ? 255 : 0;
            logOptions.UpdateSummary();
        }

        private void LogOptions_UIPropertyChanged(object s, PropertyChangedEventArgs e)
        {
            UpdateLogOptions(LogOptions, e.PropertyName, false);
        }

        #endregion

        #endregion

        #endregion

        internal static bool RecommendBetterIdentifier(VBoxApiChannelBase channel, string name)
        {
            VBoxApiCan02Channel vbox3iv3Channel = channel as VBoxApiCan02Channel;

            // True only for a CAN02 channel that has identifier 1607 and exactly the given name;
            // the name match is ordinal and case-sensitive. Channels set up by
            // ConfigureKalmanFilterXandY match when the RefX_pos or RefY_pos name is passed.
            return vbox3iv3Channel != null && vbox3iv3Channel.Identifier == 1607 && string.Equals(vbox3iv3Channel.Name, name);
        }

        #region Private methods

        private bool ModuleUsesKalmanFilter(IVBoxApiModule m)
        {
            return m.VbbId == ImuId;
        }

        private bool IsRoofMountImuAvailable()
        {
            return RoofMountImu04Available;
        }

        internal static void ConfigureKalmanFilterXandY(VBoxApiCan02Channel channel, int index)
        {
            // Edits are grouped between BeginEdit and EndEdit. Index 0 gives RefX_pos in bits 0 to
            // 31, and any other index gives RefY_pos in bits 32 to 63, both on identifier 1607.
            channel.BeginEdit();
            channel.Name = index == 0 ? "RefX_pos" : "RefY_pos";
            channel.Units = "";
            // Scale 0.001 with zero offset, so a signed raw value of 12345 reads as 12.345.
            channel.Scale = 0.001;
            channel.Offset = 0;
            channel.ByteOrder = ByteOrder.MsbFirst;
            channel.DataFormat = DataFormat.Signed;
            channel.StartBit = (byte)(index == 0 ? 0 : 32);
            channel.Length = 32;
            channel.Identifier = 1607;
            channel.EndEdit();
        }

        internal static bool HasReceivedModuleAndChannelFlags(object channel, (RecordId RecordId, byte ScaledChannel) requiredChannel)
        {
            // The match works only when the channel object is exactly a (RecordId,
            // VBoxApiChannelBase, ushort) tuple. Both the record id and the channel index must
            // then equal the required pair.
            return channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> vbox3Channel
                && vbox3Channel.Item1 == requiredChannel.RecordId && vbox3Channel.Item2.Index == requiredChannel.ScaledChannel;
        }

        /// <summary>
        /// Resets the Can Interface
        /// </summary>
        private void ResetCanInterface(uint defaultId)
        {
            // Only the first output channel with this default identifier is reset. If no channel
            // has it, nothing changes.
            var channel = VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == defaultId);
            if (channel != null)
            {
                // Identifier and extended flag go back to their defaults, and the channel is
                // switched on.
                channel.Identifier = channel.DefaultIdentifier;
                channel.IsExtended = channel.DefaultIsExtended;
                channel.IsInUse = true;
            }
        }

        private AvailableChannel GetChannelOrFirstChannel(List<(RecordId RecordId, byte ScaledChannel)> channels, int index)
        {
            // With an index in range, this returns the first available channel that matches that
            // entry. Enumerable.First throws if none matches. An index past the end falls back to
            // the first available channel, which also throws when the list is empty.
            return channels.Count > index
                                    ? base.AvailableChannels.First(ac => HasReceivedModuleAndChannelFlags(ac.Channel, channels[index]))
                                    : base.AvailableChannels.First();
        }

        private string GetBaseModuleSummary()
        {
            // RSF mode starts from an empty summary; every other mode starts with the robot mode
            // description.
            var sb = new StringBuilder(Robot.Mode == RobotMode.RSF ? "" : RobotModeDescription);

            // Extra information is added for the ASM sub-mode, and for a bespoke vehicle only when
            // it is a diesel passenger car.
            if (Robot.SubMode == RobotSubMode.Asm ||
                    (Robot.SubMode == RobotSubMode.BespokeVehicle && Robot.VehicleType == RobotVehicleType.DieselPassengerCar))
            {
                sb.AppendLine();
                sb.Append(VBox3iResources.RobotSummaryExtraInformation);
            }

            return sb.ToString();
        }

        private void SetupPreviewCan(RecordId newValue)
        {
            // The old module is kept before previewModule is replaced, so its preview can be
            // cleared below.
            var oldValue = previewModule;
            previewModule = newValue;
            // The timer is stopped and the hub id cleared first, so no tick can run against the
            // previous module while switching.
            PreviewTimer.Stop();
            PreviewCanHubVci2Id = RecordId.None;

            if (oldValue != RecordId.None)
            {
                // Passing null clears the preview on the module that was being shown.
                Modules?.FirstOrDefault(m => m.VbbId == oldValue)?.UpdatePreview(null);
            }

            if (newValue != RecordId.None)
            {
                var module = Modules?.FirstOrDefault(m => m.VbbId == previewModule);
                // The timer restarts only when the new module exists and supports preview.
                // Otherwise previewing stays stopped even though previewModule holds the new id.
                if (module?.SupportsPreview ?? false)
                {
                    if (module is VBoxApiCanHubModule extModule)
                    {
                        // For a CAN hub module, its Vci2 id is recorded so preview ticks can
                        // address that hub.
                        PreviewCanHubVci2Id = extModule.CanHubVci2;
                    }

                    PreviewTimer.Start();
                }
            }
        }

        internal static List<(string name, string units, float scale, float offset, ChannelStatusBits status, byte[] data)> FixUpCanPreview(IEnumerable<(string name, string units, float scale, float offset, ChannelStatusBits status, byte[] data)> data)
        {
            // The input is listed once, so it is enumerated only a single time. Empty input
            // returns an empty list.
            var previewData = data.ToList();
            var dataCopy = new List<(string name, string units, float scale, float offset, ChannelStatusBits status, byte[] data)>(previewData.Count);

            if (previewData.Count > 0)
            {
                for (int channel = 0; channel < previewData.Count; channel++)
                {
                    // Every copy is sized from its own entry's data length.
                    var bytesCopy = new byte[previewData[channel].data.Length];

                    for (int b = 0; b < bytesCopy.Length; b++)
                    {
                        bytesCopy[b] = previewData[channel].data[b];
                    }

                    dataCopy.Add((previewData[channel].name, previewData[channel].units,
                        previewData[channel].scale, previewData[channel].offset, previewData[channel].status, bytesCopy));
                }
            }

            return dataCopy;
        }

        internal static double GetApiVersionAsDouble(System.Version version)
        {
            // The minor number becomes a tenth added to the major, for example version 2.3 gives
            // 2.3.
            return version.Major + (version.Minor / 10.0);
        }

        private bool ModuleSerialNumberIsForCanHub(KeyValuePair<RecordId, (ResponseCode responseCode, ushort subType, int serialNumber, System.Version version, byte status)> module, bool canHubDetected)
        {
            // A module counts when it is the external battery without CAN, or replied with a
            // good-CRC extension response or raw code 0x8B. It must also not be the VBoxifd with
            // VBox CAN, not an MFD Touch, not the CAN hub already known by serial number, and not
            // an external module of type 30.
            return (module.Key == RecordId.ExternalBatteryWithoutCAN
                                || module.Value.responseCode == ResponseCode.ExtensionModuleGoodCrc || (int)module.Value.responseCode == 0x8B)
                       && module.Key != RecordId.VboxifdWithVboxCan
                       && !IsMfdTouch(module)
                       && !IsCanHubModule(CanHub.SerialNumber, module.Value.subType, module.Value.serialNumber, false)
                       && !module.Key.IsExternalModule(module.Value.subType, 30);
        }

        internal static bool IsCanHubExpanderModule(KeyValuePair<RecordId, (ResponseCode responseCode, ushort subType, int serialNumber, System.Version version, byte status)> module)
        {
            // Needs a good-CRC extension response plus one of the two expander record ids, or an
            // external module of type 23.
            return module.Value.responseCode == ResponseCode.ExtensionModuleGoodCrc &&
                    (module.Key == RecordId.CanHubExpanderv2OrVci2Expander || module.Key == RecordId.CanHubExpanderv2OrVci2GPanel ||
                    module.Key.IsExternalModule(module.Value.subType, 23));
        }

        internal static string GetResetKalmanFilterMessage()
        {
            // Two resource messages joined by a newline: that the filter was reset, then that it
            // must be initialised again.
            return BaseModulesResources.KalmanFilterHasBeenReset
                + Environment.NewLine + BaseModulesResources.KalmanFilterInitialisationRequired;
        }

        internal static bool IsKalmanFilterId(RecordId id)
        {
            // An inclusive range check over the RecordId values, so it depends on the three Kalman
            // filter ids being ordered in the enum.
            return id >= RecordId.Kalmanfilter1 && id <= RecordId.Kalmanfilter3;
        }

        // Lat/Long is in minutes
        internal static VBoxGeodeticWithHeading GetGeodetic(double latitudeMinutes, double longitudeMinutes, string label)
        {
            // Both coordinates are multiplied by the same minute-to-radian factor before the
            // geodetic point is built. The label is passed by name.
            return new VBoxGeodeticWithHeading(0, latitudeMinutes * Core.Maths.MinuteToRadian, longitudeMinutes * Core.Maths.MinuteToRadian, label: label);
        }

        /// <summary>
        /// Gets the Kalman filter index (1 to 3) from the module id
        /// </summary>
        /// <param name="id">module id</param>
        /// <returns>Kalman filter index, or 0 if the id is not a Kalman filter</returns>
        internal static int GetKalmanFilterIndexForId(RecordId id)
        {
            int index = 0;

            if (id >= RecordId.Kalmanfilter1 && id <= RecordId.Kalmanfilter3)
            {
                // Subtracting the first Kalman id makes the result 1-based, so Kalmanfilter2 gives
                // 2.
                index = id - RecordId.Kalmanfilter1 + 1;
            }

            return index;
        }

        private void SpeedSensorCanHubChanges(string propertyName,
            ref CanBusSettings_t.CanHubPortSettings_t portSettings,
            ref CanBusSettings_t.Vci_t baudRate, CanHubPort canHubPort)
        {
            // A baud rate change recomputes the bit timing registers. Termination or mode changes
            // copy the port settings. Any other property changes nothing in the settings
            // structures.
            if (string.Equals(propertyName, nameof(CanHubPort.BaudRate)))
            {
                SetSpeedSensorBaudRate(ref baudRate, canHubPort);
            }
            else if (string.Equals(propertyName, nameof(CanHubPort.IsTerminationEnabled)) ||
                     string.Equals(propertyName, nameof(CanHubPort.Mode)))
            {
                SetSpeedSensorPortModeAndTermination(ref portSettings, canHubPort);
            }

            // Inform any listeners of change
            Messenger.Default.Send(CanHub);
        }

        private void SetSpeedSensorBaudRate(ref CanBusSettings_t.Vci_t baudRate, CanHubPort canHubPort)
        {
            // Bit timing comes from the hub's CAN chip, clock rate and sample count, with the
            // requested port baud rate set on the object.
            var btrs = new CanBaudRate(CanHub.CanChip, CanHub.ClockRateMhz, 0, 0, CanHub.NumberOfSamples, true)
            {
                BaudRate = canHubPort.BaudRate
            };

            // The first two register bytes are written through the ref, straight into the caller's
            // EEPROM structure.
            baudRate.Btr0 = btrs.BitTimingSetting.Btr[0];
            baudRate.Btr1 = btrs.BitTimingSetting.Btr[1];

            // Bus usage is recalculated because the port's baud rate has changed.
            UpdateCanBusUsage();
        }

        private static void SetSpeedSensorPortModeAndTermination(ref CanBusSettings_t.CanHubPortSettings_t portSettings, CanHubPort canHubPort)
        {
            portSettings.Mode = canHubPort.Mode;
            portSettings.TerminationEnabled = canHubPort.IsTerminationEnabled;
        }

        private (uint identifier, bool passThroughEnabled, AvailableChannel VBox, AvailableChannel External) GetPassThroughCanSetting(CanPassThrough_t cp)
        {
            // An enabled entry gives its identifier with the extended flag included, with channel
            // 0 as the VBox source and channel 1 as the external source.
            if (cp.CanId.Enabled)
            {
                return (cp.CanId.IdIncludingXtd, true, AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, cp.Channel[0]),
                    AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, cp.Channel[1]));
            }

            // Switch off everything else
            return (0, false, null, null);
        }

        private void InitialiseCanPassThroughChannel(CanPassThroughChannel channel)
        {
            // Each call adds another handler, so a channel passed twice would raise the change
            // handler twice per change.
            channel.PropertyChanged += CanPassThroughChannel_PropertyChanged;
        }

        private static void RecalculateSourcesInUse(int channelIndex, bool isInUse, AvailableChannel newChannel, AvailableChannel oldChannel, int passThroughIndex)
        {
            // Each pass-through index owns one bit. Index 2, for example, gives mask 4 in the
            // channel's CanPassThroughUsage.
            if (isInUse)
            {
                // When in use, the bit is set on the new channel. Only when the new channel is not
                // a matching tuple is the bit cleared on the old one instead.
                if (newChannel?.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> newChan)
                {
                    newChan.Item2.CanPassThroughUsage |= (CanPassThroughUsage)(1 << passThroughIndex);
                }
                else if (oldChannel?.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> oldChan)
                {
                    oldChan.Item2.CanPassThroughUsage &= ~(CanPassThroughUsage)(1 << passThroughIndex);
                }
            }
            else
            {
                // When not in use, the bit is cleared on the channel passed as newChannel.
                if (newChannel?.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> relocatedChannel)
                {
                    relocatedChannel.Item2.CanPassThroughUsage &= ~(CanPassThroughUsage)(1 << passThroughIndex);
                }
            }
        }

        internal static List<byte> GetFloatAsBigEndianBytes(float value)
        {
            // BitConverter gives bytes in machine order, so the array is reversed to put them high
            // byte first. On a little-endian host 1.0f goes from 00 00 80 3F to 3F 80 00 00.
            byte[] bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes.ToList();
        }

        internal static bool IsCanModuleWithKnownSubType(CanBaseModule module)
        {
            // Needs a CanModule of unit type 23 whose ExtraData byte 5 holds a base (52) or
            // extended (53 to 55) subtype. ExtraData must have at least six bytes.
            return module is CanModule canModule && module.UnitType == 23
                && (IsBaseSubType(canModule.ExtraData[5]) || IsExtendedSubType(canModule.ExtraData[5]));
        }

        internal static bool IsBaseSubType(byte subType)
        {
            return subType == 52;
        }

        internal static bool IsExtendedSubType(byte subType)
        {
            return subType == 53 || subType == 54 || subType == 55;
        }

        private string GetLocalDatumWarning()
        {
            // The general local datum warning is the default when neither robot mode case applies.
            string warning = VBox3iResources.LocalDatumWarning;

            // Elririx mode takes priority; the ABD warning applies only to a bespoke vehicle.
            if (Robot.Mode == RobotMode.Elririx)
            {
                warning = VBox3iResources.LocalDatumElririxWarning;
            }
            else if (Robot.Mode == RobotMode.Abd && Robot.SubMode == RobotSubMode.BespokeVehicle)
            {
                warning = VBox3iResources.LocalDatumAbdWarning;
            }

            return warning;
        }

        private double FastestUsableCanRate()
        {
            // Stays positive infinity when the CAN hub has no ports in Port mode.
            double fastestUsableCanRate = double.PositiveInfinity;
            if (CanHub?.SerialNumber != null)
            {
                // Can hub
                if (CanHub.Ports != null)
                {
                    // Can hub ports
                    if (CanHub.Ports?.Any(p => p.Mode == CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.Port) ?? false)
                    {
                        // The slowest port in Port mode sets the rate. A 500 baud rate gives 500
                        // times 1000 divided by PreviewTimerUpdate.
                        fastestUsableCanRate = CanHub.Ports.Where(p => p.Mode == CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.Port)
                            .Min(p => (int)p.BaudRate * 1000 / PreviewTimerUpdate);
                    }
                }
                else
                {
                    // Can from Expander
                    fastestUsableCanRate = CanHub.CanOut.BaudRateKHz * 1000 / 100;
                }
            }
            else
            {
                // Can from Vbox
                fastestUsableCanRate = VBoxCan.BaudRateKHz * 1000 / 100;
            }

            // The value comes from only one source: CAN hub ports, the hub's expander CAN output,
            // or the VBox CAN bus. The last two divide by 100, so 500 kHz gives 5000.
            return fastestUsableCanRate;
        }

        #endregion
    }
}
