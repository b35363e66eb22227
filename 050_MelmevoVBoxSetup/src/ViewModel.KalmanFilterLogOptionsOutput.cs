/*
 * Builds the Kalman filter, logging, output and clock objects from the in-memory EEPROM image in
 * _model.eeprom, and sends changes back to the unit. Each lazy getter builds its object once from
 * EEPROM fields and then subscribes to PropertyChanged. UI edits are then copied into the EEPROM
 * image or trigger side effects. Writes go through UpdateEeprom, which uploads address/byte blocks
 * in order, asks the unit to reload its EEPROM and then records those blocks as the original
 * image. The Kalman filter handler collects a batch of blocks and sends it on a background task,
 * guarded by IsBusy and the loading flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using GalaSoft.MvvmLight.Command;

using Microsoft.Win32;

using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.MVVM;
using static Melmevo.VBox.Setup.DataTypes.ByteSwapped;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Flatbeds;
using Melmevo.VBox.Setup.Properties;
using System.Text;

using Melmevo.Utilities;

using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;
using static Melmevo.VBox.Setup.VBoxHelpers;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, ISupportsPitchRollCalibration, IRobotSetup, IVBoxApi, IKalmanFilter, IAdasV2, IAdas, ICanPassThrough, IRealTimeClock, IOutputConfigure, IFrontPanel, IBluetooth, IGetRevisions, IExternalBattery, IDebugMode, IElevationMask, ICurrentUniversalLeapSeconds, ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules, IDualAntenna, ISupportsInternalA2DCalibration, ICanBusUsage, IRobotBlend, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        /// <summary>
        /// Sub-types 52 and 101 also appear in IsVBox3iAdas, so those units report both dual
        /// antenna and ADAS.
        /// </summary>
        public override bool? IsDualAntenna => (int)SubType == 50 || (int)SubType == 52 || (int)SubType == 99 || (int)SubType == 101;

        public bool IsVBox3iAdas => (int)SubType == 51 || (int)SubType == 52 || (int)SubType == 100 || (int)SubType == 101;

        /// <summary>
        /// RoofMountImu04Available ORs with this value, so that property returns true whatever CAN
        /// modules are detected.
        /// </summary>
        public bool IsTranslationOfImuWhenRoofMountNotEnabledSupported => true;

        /// <summary>
        /// Returns the float's bytes in the reverse of BitConverter's order. On a little-endian
        /// machine, 1.0f gives 00 00 80 3F from BitConverter and 3F 80 00 00 here.
        /// </summary>
        private List<byte> GetFloatAsBytes(float value)
        {
            var bytes = BitConverter.GetBytes(value);
            Array.Reverse(bytes);
            return bytes.ToList();
        }

        /// <summary>
        /// Does nothing while automatic updates are suppressed or settings are loading, so bulk
        /// loads do not write each change to the unit.
        /// </summary>
        private void UpdateEepromAndRefreshCanModules(List<(int, List<byte>)> value)
        {
            if (PreventAutoUpdateOfSettingsToUnit)
            {
                return;
            }

            if (IsLoadingSettings == false)
            {
                IsBusy = true;

                // The API module list is refreshed only when every block uploaded; a failed reload
                // alone does not stop the refresh.
                if (UpdateEeprom(value))
                {
                    ((IVBoxApi)this).RefreshAvailableApiModules();
                }

                IsBusy = false;
            }
        }

        /// <summary>
        /// Each item is an (address, bytes) pair, uploaded in list order.
        /// </summary>
        private bool UpdateEeprom(List<(int, List<byte>)> value)
        {
            var allAreSuccessful = true;
            foreach (var item in value)
            {
                if (Port.UploadToUnit_StandardProtocol(item.Item1, item.Item2, true) == false)
                {
                    allAreSuccessful = false;
                    // Stops at the first failed upload. With three blocks where the second fails,
                    // the third is never sent, no reload is requested and false is returned.
                    break;
                }

            }

            if (allAreSuccessful)
            {
                // The original EEPROM copy is updated only after the unit confirms the reload. A
                // reload failure still returns true, because the result reflects the uploads only.
                if (Port.ReloadEEPROM_StandardProtocol())
                {
                    foreach (var item in value)
                    {
                        SetOriginalEeprom(item.Item1, item.Item2);
                    }
                }
            }

            return allAreSuccessful;
        }

        /// <summary>
        /// Reads null when no ADAS object exists. A write is silently dropped in that case.
        /// </summary>
        private bool? AutoEnableAdasCanTxIdentifiers
        {
            get
            {
                return this.adas?.AutoEnableCanTxIdentifiers;
            }

            set
            {
                if (this.adas != null)
                {
                    this.adas.AutoEnableCanTxIdentifiers = value;
                }
            }
        }

        public KalmanFilter KalmanFilter
        {
            get
            {
                // Built once on first access. Setting the property replaces the instance without
                // re-running this wiring.
                if (kalmanFilter == null)
                {
                    // For ADAS sub-types, bit 0 of StatusBits is forced on and the 4144 block is
                    // written at once, before the filter is built from the updated settings.
                    if (IsVBox3iAdas && ((_model.eeprom.ImuIntegrationSettings.StatusBits & 1) != 1))
                    {
                        _model.eeprom.ImuIntegrationSettings.StatusBits |= 1;
                        UpdateEeprom(new List<(int Address, List<byte> value)>
                        {
                            (4144, _model.eeprom.ImuIntegrationSettings.StructureToByteArray().ToList())
                        });

                    }

                    kalmanFilter = new KalmanFilter(this, false, _model.eeprom.ImuIntegrationSettings.Enabled != 0, _model.eeprom.ImuIntegrationSettings.Ant2Imu.X, _model.eeprom.ImuIntegrationSettings.Ant2Imu.Y, _model.eeprom.ImuIntegrationSettings.Ant2Imu.Z, KalmanFilterStatusChanged);
                    // Imu2Selpnt is passed in Y, X, Z order. The LeverArmOffset handler below maps
                    // X to ahead/behind and Y to right/left when writing back.
                    kalmanFilter.RoofMountOptions = new ImuRoofMount(kalmanFilter,
                                                            _model.eeprom.ImuIntegrationSettings.RoofMount != 0,
                                                            _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y,
                                                            _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X,
                                                            _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z,
                                                            (_model.eeprom.ImuIntegrationSettings.StatusBits & 1) == 1,
                                                            () => RoofMountImu04Available,
                                                            !IsVBox3iAdas,
                                                            0);
                    kalmanFilter.UpdateSummary();

                    // Runs after UpdateSummary, once the filter and its roof-mount options both
                    // exist.
                    CreateOldKalmanFilterSettings();

                    kalmanFilter.PropertyChanged += (s, e) =>
                    {
                        // Every property change copies the filter's enabled flag and
                        // antenna-to-IMU offsets back into the EEPROM image by reference before
                        // any case-specific handling.
                        kalmanFilter.PropertyHasChanged(ref _model.eeprom.ImuIntegrationSettings.Enabled, ref _model.eeprom.ImuIntegrationSettings.Ant2Imu.X, ref _model.eeprom.ImuIntegrationSettings.Ant2Imu.Y, ref _model.eeprom.ImuIntegrationSettings.Ant2Imu.Z, e.PropertyName);

                        if (string.Equals(e.PropertyName, nameof(kalmanFilter.IsImuInUse)))
                        {
                            ShowHideCanId0x323();
                            if (IsWheelSpeedInputSupported)
                                SetUseWheelSpeed(wheelSpeedInputs, kalmanFilter.IsImuInUse);
                            AreRobotModeSettingsStillOk(RobotSettingToCheck.ImuIntegration);
                        }
                        else if (string.Equals(e.PropertyName, nameof(kalmanFilter.UpdateVboxRequired)))
                        {
                            // Skipped while RCF data is loading, so file loads do not push EEPROM
                            // writes to the unit.
                            if (kalmanFilter.LoadingRcfData == false)
                            {
                                IsBusy = true;

                                // Captured before any write so the background task can tell
                                // whether this update reset a previously initialised filter.
                                var isKalmanFilterInitialised = PreventAutoUpdateOfSettingsToUnit == false && IsLoadingSettings == false && IsImuKalmanFilterInitialised();

                                var update = new List<(int Address, List<byte> Data)>();
                                // The enabled flag is stored on the unit as a float, and
                                // GetFloatAsBytes reverses it into the unit's byte order.
                                update.Add((4216, GetFloatAsBytes(_model.eeprom.ImuIntegrationSettings.Enabled)));
                                if (kalmanFilter.IsImuInUse == false)
                                {
                                    // Turning the IMU off also turns off roof mount, updates
                                    // accelerometer settings and ADAS status bits, and resets
                                    // every attitude-sensor API module.
                                    kalmanFilter.RoofMountOptions.IsInUse = false;
                                    ChangeAccelerometerSettings();
                                    SetImuIntegrationStatusBitsForAdas();
                                    kalmanFilter.UpdateSummary();

                                    foreach (var module in ((IVBoxApi)this).Modules.Where(m => m.VbbId == (RecordId)VBoxApi.AttitudeSensorVbbId))
                                    {
                                        module.Reset.Execute(false);
                                    }
                                }
                                else
                                {
                                    if (PreventAutoUpdateOfSettingsToUnit == false && IsLoadingSettings == false)
                                    {
                                        // The user is asked only while the answer is null. Later
                                        // updates reuse the stored Yes or No; a default No leaves
                                        // the channels alone.
                                        this.AutoEnableKalmanFilterAttitudeTxIdentifiers = this.AutoEnableKalmanFilterAttitudeTxIdentifiers ?? ShowMessageBoxAlwaysOnTop(string.Format(BaseModulesResources.EnableModuleChannelsForCanOutput, VBoxApi.AttitudeSensorVbbId.GetDescription()) + $"{Environment.NewLine}{Environment.NewLine}" + BaseModulesResources.EnableCanDataWarning, BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;

                                        if (this.AutoEnableKalmanFilterAttitudeTxIdentifiers.Value)
                                        {
                                            foreach (var channel in VBoxCan.Output.Where(i => i.DefaultIdentifier == 0x323))
                                            {
                                                // Only channels whose in-use flag may be changed are
                                                // switched on.
                                                if (channel.IsInUseEnabled)
                                                {
                                                    channel.IsInUse = true;
                                                }
                                            }

                                            // The address is the CanId_t entry at index 34 of a
                                            // table that starts at 7616, so it follows the
                                            // struct's marshalled size.
                                            update.Add((7616 + (34 * Marshal.SizeOf(typeof(CanId_t))), _model.eeprom.CanId323.StructureToByteArray().ToList()));
                                        }
                                    }
                                }

                                // Any Kalman update that reaches here forces GPS optimisation to
                                // VeryLowDynamics, and the GNSS block is sent only when it
                                // actually changed.
                                if (Gps.Optimisation != GpsOptimisation.VeryLowDynamics)
                                {
                                    Gps.Optimisation = GpsOptimisation.VeryLowDynamics;
                                    update.Add((address: 4104, _model.eeprom.GnssSettings.StructureToByteArray().ToList()));
                                }

                                // Added last so the block includes the status bits and roof-mount
                                // changes made above.
                                update.Add((4144, _model.eeprom.ImuIntegrationSettings.StructureToByteArray().ToList()));

                                // The upload runs off the UI thread. IsBusy is cleared in the
                                // finally block even if the upload throws, and exceptions are
                                // shown as an error message box instead of being lost.
                                Task.Factory.StartNew(() =>
                                {
                                    try
                                    {
                                        UpdateEepromAndRefreshCanModules(update);

                                        Gps.CheckForChanges();

                                        // Warns only if the filter was initialised before the
                                        // write, the IMU is still in use and the unit now reports
                                        // it uninitialised.
                                        if (isKalmanFilterInitialised && this.KalmanFilter.IsImuInUse && IsImuKalmanFilterInitialised() == false)
                                        {
                                            InformUserKalmanFilterHasBeenReset();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        ShowMessageBoxAlwaysOnTop(ex.Message, BaseModulesResources.Warning, MessageBoxButton.OK, MessageBoxImage.Error);
                                    }
                                    finally
                                    {
                                        IsBusy = false;
                                    }
                                });
                            }
                        }
                        else if (string.Equals(e.PropertyName, nameof(kalmanFilter.ImuLeverArmCorrection)))
                        {
                            ShowCalibrationLossWarning(e.PropertyName);
                            if (IsWheelSpeedInputSupported)
                            {
                                UpdateLeverArmImuToWheelOffset();
                            }
                        }
                    };

                    // Roof-mount changes update the summary and re-check robot settings. IsInUse
                    // adjusts accelerometer settings and IsAdasLowDynamicsMode adjusts the ADAS
                    // status bits.
                    kalmanFilter.RoofMountOptions.PropertyChanged += (s, e) =>
                    {
                        switch (e.PropertyName)
                        {
                            case nameof(kalmanFilter.RoofMountOptions.IsInUse):
                                ChangeAccelerometerSettings();
                                kalmanFilter.UpdateSummary();
                                AreRobotModeSettingsStillOk(RobotSettingToCheck.ImuRoofMount);
                                ShowCalibrationLossWarning(e.PropertyName);
                                break;
                            case nameof(kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode):
                                SetImuIntegrationStatusBitsForAdas();
                                kalmanFilter.UpdateSummary();
                                AreRobotModeSettingsStillOk(RobotSettingToCheck.ImuAdasMode);
                                ShowCalibrationLossWarning(e.PropertyName);
                                break;
                            default:
                                break;
                        }
                    };

                    kalmanFilter.RoofMountOptions.LeverArmOffset.PropertyChanged += (s, e) =>
                    {
                        // The EEPROM offsets and the calibration-loss warning are touched only
                        // when at least one axis differs, so repeated notifications with equal
                        // values do nothing.
                        if ((_model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X != kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAheadBehindValue)
                            || (_model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y != kalmanFilter.RoofMountOptions.LeverArmOffset.SignedRightLeftValue)
                            || (_model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z != kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAboveBelowValue))
                        {
                            _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X = kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAheadBehindValue;
                            _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y = kalmanFilter.RoofMountOptions.LeverArmOffset.SignedRightLeftValue;
                            _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z = kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAboveBelowValue;
                            ShowCalibrationLossWarning(nameof(kalmanFilter.RoofMountOptions.LeverArmOffset));
                        }
                    };
                }

                return kalmanFilter;
            }

            set
            {
                kalmanFilter = value;
                RaisePropertyChanged(nameof(KalmanFilter));
            }
        }

        public override LogOptions LogOptions
        {
            get
            {
                // Built once from the logger, telemetry and GNSS settings in the EEPROM image.
                if (logOptions == null)
                {
                    // Any stored rate not listed below, such as 100 or 25, stays at Hz100.
                    LogRate encoderRate = LogRate.Hz100;
                    switch (_model.eeprom.LoggerSettings.Rate)
                    {
                        case 50:
                            encoderRate = LogRate.Hz50;
                            break;
                        case 20:
                            encoderRate = LogRate.Hz20;
                            break;
                        case 10:
                            encoderRate = LogRate.Hz10;
                            break;
                        case 5:
                            encoderRate = LogRate.Hz5;
                            break;
                        case 1:
                            encoderRate = LogRate.Hz1;
                            break;
                    }

                    var advancedLogOptions = new List<(AvailableChannel Channel, AdvancedLogCondition Condition, float Value)>(_model.eeprom.LoggerSettings.Filter.Length);
                    for (int i = 0; i < _model.eeprom.LoggerSettings.Filter.Length; i++)
                    {
                        var availableChannel = AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, _model.eeprom.LoggerSettings.Filter[i].Channel);
                        // A condition is kept only when its value is defined in
                        // AdvancedLogCondition and the channel was found; otherwise it becomes
                        // None.
                        var advancedLogCondition = Enum.IsDefined(typeof(AdvancedLogCondition), (int)(ushort)_model.eeprom.LoggerSettings.Filter[i].Condition) && availableChannel != null ? (AdvancedLogCondition)(byte)(ushort)_model.eeprom.LoggerSettings.Filter[i].Condition : AdvancedLogCondition.None;

                        // A condition of -1 forces the slot onto the first available channel. A
                        // slot already on that first channel has its condition cleared to None.
                        if ((int)advancedLogCondition == -1)
                        {
                            availableChannel = AvailableChannels[0];
                        }
                        else if (availableChannel == AvailableChannels[0])
                        {
                            advancedLogCondition = AdvancedLogCondition.None;
                        }

                        advancedLogOptions.Add((availableChannel, advancedLogCondition, _model.eeprom.LoggerSettings.Filter[i].Value));
                    }

                    // The stored post-trigger delay is divided by 5, so 250 becomes 50. The
                    // minimum speed is converted through float to ushort, which drops the
                    // fraction, so 2.7 becomes 2.
                    logOptions = new LogOptions(
                        UnitType,
                        LogRate.Hz100,
                        encoderRate,
                        (SerialOutputRate)_model.eeprom.TelemetrySettings.Rs232.OutputRate,
                        (byte)(_model.eeprom.LoggerSettings.PostTriggerDelay / 5),
                        (ushort)(float)_model.eeprom.GnssSettings.MinimumSpeed_ms,
                        advancedLogOptions,
                        this,
                        CheckLogEnabledStatus,
                        CalculateSerialUsage,
                        true)
                    {
                        Vbox = this,
                        IsImuIntegrationEnabled = () => kalmanFilter?.IsImuInUse == true,
                        ImuRequiredDefultLogRate = false
                    };

                    // The 500 Hz ADC flag is on when the stored byte is non-zero. Toggling
                    // high-speed logging writes 0xFF or 0 back and refreshes the summary.
                    logOptions.HighSpeedLogging = new VB3iv2HighSpeedLogging(logOptions, null, _model.eeprom.Adc500Hz != 0);

                    ((VB3iv2HighSpeedLogging)logOptions.HighSpeedLogging).PropertyChanged += (s, e) =>
                    {
                        _model.eeprom.Adc500Hz = logOptions.HighSpeedLogging.IsActive ? 0xFF : 0;
                        logOptions.UpdateSummary();
                    };

                    logOptions.PropertyChanged += (s, e) =>
                    {
                        // Passes the property getter rather than the field; by this point the
                        // field is already set, so the same instance is used.
                        UpdateLogOptions(LogOptions, e.PropertyName);
                    };

                    foreach (var item in logOptions.AdvancedLogOptions)
                    {
                        // Each advanced filter slot reports its own changes through a shared
                        // handler.
                        item.PropertyChanged += LogOptionAdvancedLogOptions_PropertyChanged;

                    }

                }
                return logOptions;
            }
            set
            {
                if (logOptions != value)
                {
                    logOptions = value;
                }
                RaisePropertyChanged(nameof(LogOptions));
            }
        }

        public override OutputConfigure OutputConfigure
        {
            get
            {
                if (outputConfigure == null)
                {
                    // Stored speeds are scaled by 100 into ushort, so a MaxSpeed of 12.5 becomes
                    // 1250.
                    var frequencyDefinition = new OutputConfigureFrequencyDefinition
                    {
                        NewFrequencyConstant1 = _model.eeprom.DigitalOutput.Frequency.Constant1,
                        NewFrequencyConstant2 = _model.eeprom.DigitalOutput.Frequency.Constant2,
                        NewFrequencyMaxSpeed = (ushort)(_model.eeprom.DigitalOutput.Frequency.MaxSpeed * 100),
                        NewFrequencyMinSpeed = (ushort)(_model.eeprom.DigitalOutput.Frequency.MinSpeed * 100)
                    };

                    // Only GPS output channels get a channel index; channels from any other module
                    // get 0xFF.
                    var pulseChannelNumber = _model.eeprom.DigitalOutput.Pulse.Channel.ModuleId == RecordId.GpsOutputData
                        ? AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, _model.eeprom.DigitalOutput.Pulse.Channel).Index
                        : (byte)0xFF;

                    var pulseDefinition = new DigitalPulseOutputDefinition
                    {
                        StatusFlags = (byte)_model.eeprom.DigitalOutput.Pulse.StatusFlags,
                        Hysteresis = _model.eeprom.DigitalOutput.Pulse.Hysteresis,
                        TriggerValue = _model.eeprom.DigitalOutput.Pulse.TriggerValue,
                        ChannelNumber = pulseChannelNumber
                    };

                    var analogs = new VBox3AnalogueOutputDefinition[_model.eeprom.DigitalOutput.Analogue.Length];

                    for (int i = 0; i < _model.eeprom.DigitalOutput.Analogue.Length; i++)
                    {
                        analogs[i] = new VBox3AnalogueOutputDefinition
                        {
                            Scale = _model.eeprom.DigitalOutput.Analogue[i].Scale,
                            Offset = _model.eeprom.DigitalOutput.Analogue[i].Offset,
                            TestValue = _model.eeprom.DigitalOutput.Analogue[i].TestValue,
                            ChannelNumber = _model.eeprom.DigitalOutput.Analogue[i].Channel.ModuleId == RecordId.GpsOutputData
                            ? AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, _model.eeprom.DigitalOutput.Analogue[i].Channel).Index
                            : (byte)0xFF
                        };
                    }

                    // Unlike ChannelNumber above, these lookups ignore the module id and resolve
                    // every analogue channel.
                    var analogueChannels = new AvailableChannel[_model.eeprom.DigitalOutput.Analogue.Length];
                    for (int i = 0; i < analogueChannels.Length; i++)
                    {
                        analogueChannels[i] = AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, _model.eeprom.DigitalOutput.Analogue[i].Channel);
                    }
                    var pulseChannel = AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, _model.eeprom.DigitalOutput.Pulse.Channel);

                    outputConfigure = new OutputConfigure(ApplyOutputConfigureChanges, this, frequencyDefinition, analogs, analogueChannels, pulseDefinition, pulseChannel, this != null);

                    outputConfigure.PropertyChanged += OutputConfigure_PropertyChanged;
                }
                return outputConfigure;
            }
            set
            {
                outputConfigure = value;
                RaisePropertyChanged(nameof(OutputConfigure));

            }
        }

        public RealTimeClock RealTimeClock
        {
            // Created on first read. The setter can replace it and notifies listeners.
            get => realTimeClock ?? (realTimeClock = new RealTimeClock(this, false));
            set
            {
                realTimeClock = value;
                RaisePropertyChanged(nameof(RealTimeClock));
            }
        }

        public bool RobotBlend
        {
            get => _model.eeprom.ImuIntegrationSettings.AbdSmoothing != 0;
            set
            {
                // The warning is shown before the value is stored, on every set, even when the
                // value does not change.
                ShowCalibrationLossWarning(nameof(this.RobotBlend));
                // Stored as a float: 1 when enabled, 0 when disabled. The getter treats any
                // non-zero value as enabled.
                _model.eeprom.ImuIntegrationSettings.AbdSmoothing = value ? 1f : 0f;
                RaisePropertyChanged(nameof(RobotBlend));
                AreRobotModeSettingsStillOk(RobotSettingToCheck.ImuRobotBlend);
                // The getter here builds the filter if it does not exist yet, so the null check
                // never skips the call.
                KalmanFilter?.UpdateSummary();
            }
        }

        public bool RoofMountImu04Available
        {
            get
            {
                //Any of the modules support 0x334
                var imu04ModuleDetected = CanModules?.Modules?.Any(m => IsCanModuleWithKnownSubType(m)) ?? false;
                // The CAN module scan still runs, but its result does not change the answer while
                // the translation flag is true.
                return IsTranslationOfImuWhenRoofMountNotEnabledSupported || imu04ModuleDetected;
            }
        }

        public ICommand SaveCanOutputToDbc { get; private set; }

        public override StandardVBoxChannels StandardChannels
        {
            // Built once on demand. Assigning a value throws NotSupportedException.
            get => standardChannels ?? (standardChannels = new StandardVBoxChannels(this));
            set => throw new NotSupportedException();
        }

        public override int TotalChannelsBeingSentOverSerial
        {
            get
            {
                // A missing CAN module list or ADAS v2 interface counts as zero channels.
                var total = CanModules?.TotalChannelsBeingSentSerially ?? 0;
                total += (this as IAdasV2)?.ChannelsBeingSentOverSerialCount ?? 0;
                return total;
            }

        }
    }
}
