/*
 * Connects the unit's CAN, CAN FD, dual antenna, Ethernet, leap second, elevation mask and debug
 * settings to the in-memory EEPROM image held in _model.eeprom. PropertyChanged handlers on the
 * CanPort, CanFdPort, DualAntennaSettingsBase and EthernetSettings objects copy each edited value
 * into that image as the ByteSwapped type it is stored as. A few changes also push EEPROM blocks
 * to the unit through Port, on a background task: enabling dual antenna, changing orientation, and
 * writing a calibration. After a calibration write, the values are stored in the original EEPROM
 * copy so change detection treats them as saved. BeginEdit, CancelEdit and EndEdit keep a
 * serialized backup of the image so an edit session can be rolled back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using Melmevo.Core;
using Melmevo.Core.Dialogs;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Behaviours;
using static Melmevo.VBox.Setup.DataTypes.ByteSwapped;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Messaging;
using Melmevo.VBox.Setup.Properties;
using static Melmevo.VBox.Setup.Eeprom.VBox4;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough,
                             ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode, IDualAntenna, IElevationMask,
                             IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi,
                             IDataErrorInfo, IOutputConfigure, ISupportsPitchRollCalibration, IRealTimeClock,
                             IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration,
                             ISupportsInternalA2DCalibration, IVBoxApi, INotifyPropertyChanged, IVehicleDataBase,
                             ISupportsReadOnlyModules, ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput,
                             IWheelSpeedInput
    {
        /// <summary>
        /// Written into a slip offset's longitudinal and lateral fields in place of a measurement
        /// when IsSlipOffsetConfigured returns false for that offset.
        /// </summary>
        private const float unusedDualAntennaFloatValue = -6.5e+06f;

        /// <summary>
        /// Gets the CAN port log rate matching the given update rate.
        /// </summary>
        /// <param name="updateRateHz">rate in hertz used to match the corresponding CAN port log rate.</param>
        /// <returns>
        /// The CAN port log rate.
        /// </returns>
        private LogRate GetCanPortUpdateRate(float updateRateHz)
        {
            // Exact float equality, so only the five listed rates match. Any other value, such as
            // 25 or 100, falls through to OneHundredHertz. This is the reverse of the mapping
            // CanPort_PropertyChanged uses when storing UpdateRateHz.
            if (updateRateHz == 50.0)
            {
                return LogRate.FiftyHertz;
            }
            else if (updateRateHz == 20.0)
            {
                return LogRate.TwentyHertz;
            }
            else if (updateRateHz == 10.0)
            {
                return LogRate.TenHertz;
            }
            else if (updateRateHz == 5.0)
            {
                return LogRate.FiveHertz;
            }
            else if (updateRateHz == 1.0)
            {
                return LogRate.OneHertz;
            }
            else
            {
                return LogRate.OneHundredHertz;
            }
        }

        /// <summary>
        /// Allows to save into the unit eeprom, the changes occur on the CAN 1 and 2 FD ports.
        /// </summary>
        /// <param name="sender">Ui element that triggers the PropertyChanged event.</param>
        /// <param name="e">Parameter used to check the property name of the ui element.</param>
        private void CanFdPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ports of any other type are ignored. Both FD ports share this handler, and PortType
            // picks which of the two EEPROM field sets is written.
            if (sender is CanFdPort canPort &&
                (canPort.PortType == CanPortType.CanOneFD ||
                canPort.PortType == CanPortType.CanTwoFD))
            {
                // Each case only updates the in-memory image. Nothing is uploaded here and no
                // robot-mode check runs, unlike the classic CAN handler below.
                switch (e.PropertyName)
                {
                    case "IsCanFdEnabled":
                        if (canPort.PortType == CanPortType.CanOneFD)
                        {
                            this._model.eeprom.CanFdSettings.CanFd1Settings.IsEnabled = canPort.IsCanFdEnabled;
                        }
                        else
                        {
                            this._model.eeprom.CanFdSettings.CanFd2Settings.IsEnabled = canPort.IsCanFdEnabled;
                        }

                        break;
                    case "IsTerminationEnabled":
                        if (canPort.PortType == CanPortType.CanOneFD)
                        {
                            this._model.eeprom.CanFdSettings.CanFd1Settings.IsTerminationEnabled = canPort.IsTerminationEnabled;
                        }
                        else
                        {
                            this._model.eeprom.CanFdSettings.CanFd2Settings.IsTerminationEnabled = canPort.IsTerminationEnabled;
                        }

                        break;
                    // BaudRate and DataRate are cast to int, so the stored value is the numeric
                    // value of whatever type those properties have.
                    case "BaudRate":
                        if (canPort.PortType == CanPortType.CanOneFD)
                        {
                            this._model.eeprom.CanFdSettings.CanFd1BaudRate = (int)canPort.BaudRate;
                        }
                        else
                        {
                            this._model.eeprom.CanFdSettings.CanFd2BaudRate = (int)canPort.BaudRate;
                        }

                        break;
                    case "DataRate":
                        if (canPort.PortType == CanPortType.CanOneFD)
                        {
                            this._model.eeprom.CanFdSettings.CanFd1DataRate = (int)canPort.DataRate;
                        }
                        else
                        {
                            this._model.eeprom.CanFdSettings.CanFd2DataRate = (int)canPort.DataRate;
                        }

                        break;
                    case "IsBusLoggingEnabled":
                        if (canPort.PortType == CanPortType.CanOneFD)
                        {
                            this._model.eeprom.CanFdSettings.CanFd1Settings.IsLoggingEnabled = canPort.IsBusLoggingEnabled;
                        }
                        else
                        {
                            this._model.eeprom.CanFdSettings.CanFd2Settings.IsLoggingEnabled = canPort.IsBusLoggingEnabled;
                        }

                        break;
                    case "BusName":
                        if (canPort.PortType == CanPortType.CanOneFD)
                        {
                            this._model.eeprom.CanFdSettings.CanFd1BusName = canPort.BusName;
                        }
                        else
                        {
                            this._model.eeprom.CanFdSettings.CanFd2BusName = canPort.BusName;
                        }

                        break;
                    // Property names without a mapping leave the EEPROM image untouched.
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Allows to save into the unit eeprom, the changes occur on the CAN 1 and 2 ports.
        /// </summary>
        /// <param name="sender">Ui element that triggers the PropertyChanged event.</param>
        /// <param name="e">Parameter used to check the property name of the ui element.</param>
        private void CanPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // All changes from a CanPort are written to the Vci1 fields, whichever port raised
            // them.
            if (sender is CanPort canPortId)
            {
                switch (e.PropertyName)
                {
                    case "IsTerminationEnabled":
                        // The write and the robot-mode check happen only when the value actually
                        // differs, so a repeated notification with the same value has no side
                        // effects.
                        if (canPortId.IsTerminationEnabled != this._model.eeprom.CanBusSettings.Vci1Settings.TerminationEnabled)
                        {
                            this._model.eeprom.CanBusSettings.Vci1Settings.TerminationEnabled = canPortId.IsTerminationEnabled;
                            AreRobotModeSettingsStillOk(RobotSettingToCheck.UnitCanIsActive);
                        }

                        break;
                    case "BaudRate":
                        // The baud rate is stored as the Btr0/Btr1 register pair. A change in
                        // either byte rewrites both, rechecks robot mode, and recomputes the bus
                        // usage, which depends on the baud rate.
                        if (canPortId.Btr0 != this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr0 ||
                            canPortId.Btr1 != this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr1)
                        {
                            this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr0 = canPortId.Btr0;
                            this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr1 = canPortId.Btr1;
                            AreRobotModeSettingsStillOk(RobotSettingToCheck.CanBaudRate);
                            UpdateCanBusUsage();
                        }

                        break;
                    case "UpdateRateHz":
                        // Unlike the cases above, this runs on every notification with no
                        // comparison against the stored value. Unknown rates are stored as 100 Hz,
                        // matching the fallback in GetCanPortUpdateRate.
                        switch (canPortId.UpdateRateHz)
                        {
                            case LogRate.FiftyHertz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)50f;
                                break;
                            case LogRate.TwentyHertz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)20f;
                                break;
                            case LogRate.TenHertz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)10f;
                                break;
                            case LogRate.FiveHertz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)5f;
                                break;
                            case LogRate.OneHertz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)1f;
                                break;
                            case LogRate.OneHundredHertz:
                            default:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)100f;
                                break;
                        }

                        // The refresh-rate check runs even when the stored rate did not change.
                        AreRobotModeSettingsStillOk(RobotSettingToCheck.CanTransmitRefreshRate);
                        break;
                    default:
                        return;
                }
            }
        }
        
        /// <summary>
        /// The getter never returns null. The setter stores null as 0.
        /// </summary>
        public int? CurrentUniversalLeapSecond
        {
            get
            {
                return (int)this._model.eeprom.Dtls;
            }

            set
            {
                this._model.eeprom.Dtls = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Int32)(value ?? 0);
                RaisePropertyChanged(nameof(CurrentUniversalLeapSecond));
            }
        }

        /// <summary>
        /// Method allowing to clear the debug mode.
        /// </summary>
        public void ClearDebugMode()
        {
            // Sends two zero bytes at 0x052 through the standard upload protocol. The result of
            // the upload is not checked.
            this.Port.UploadToUnit_StandardProtocol(0x052, new List<byte>() { 0x00, 0x00 }, true);
        }

        /// <summary>
        /// Raises PropertyChanged if the mode has changed.
        /// </summary>
        public CalibrationType CalibrationMode
        {
            get => this.calibrationMode;
            private set
            {
                // Only a real change has effects, so setting the same mode twice does not suspend
                // or resume the live preview twice.
                if (value != this.calibrationMode)
                {
                    this.calibrationMode = value;

                    // Live preview runs only while no calibration is in progress. Any other mode
                    // suspends it.
                    if (value == CalibrationType.None)
                    {
                        ((IVBoxApi)this).ResumeLivePreview();
                    }
                    else
                    {
                        ((IVBoxApi)this).SuspendLivePreview();
                    }

                    // The notification and the CommandManager requery go through UiDispatcher.
                    // This lets the setter be used from background code such as the Task.Run in
                    // DualAntennaSetCalibrationData, while WPF command CanExecute states are
                    // re-evaluated for the new mode.
                    this.UiDispatcher.Invoke(() =>
                    {
                        this.RaisePropertyChanged(nameof(this.CalibrationMode));
                        CommandManager.InvalidateRequerySuggested();
                    });
                }
            }
        }

        /// <summary>
        /// Gets or sets the dual antenna.
        /// </summary>
        /// <value>
        /// The dual antenna.
        /// </value>
        public DualAntennaSettingsBase DualAntenna
        {
            get
            {
                return this.dualAntenna;
            }

            private set
            {
                // No equality check, so PropertyChanged is raised even when the same instance is
                // assigned again.
                this.dualAntenna = value;
                this.RaisePropertyChanged(nameof(this.DualAntenna));
            }
        }

        /// <inheritdoc/>
        public override bool? IsDualAntenna
        {
            get
            {
                // Only the three listed SubType values count as dual antenna. The result is never
                // null despite the nullable type.
                return this.SubType == 99 || this.SubType == 100 || this.SubType == 101;
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the DualAntenna control.
        /// </summary>
        /// <param name="s">The object.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void DualAntennaPropertyHasChanged(object s, PropertyChangedEventArgs e)
        {
            // An offset counts as configured only when it is in use and at least one signed
            // component is non-zero. For example, IsInUse true with both values 0 gives false, and
            // the sentinel is stored instead.
            bool IsSlipOffsetConfigured(ImuLeverArmOffsets offset)
            {
                return offset.IsInUse && (offset.SignedAheadBehindValue != 0 || offset.SignedRightLeftValue != 0);
            }

            switch (e.PropertyName)
            {
                // Enabling or disabling is the only case that always starts an upload. The whole
                // serialized DantConfig block goes to offset 1304, whatever the guard flags say.
                case nameof(this.DualAntenna.IsEnabled):
                    this._model.eeprom.DantConfig.Enabled = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(this.DualAntenna.IsEnabled ? 1f : 0f);

                    var update = new List<(int offset, List<byte> data)>()
                    {
                        (1304, new List<byte>(StructureFunctions.StructureToByteArray(this._model.eeprom.DantConfig).ToList()))
                    };

                    // The CAN identifier handling is skipped while settings are being loaded or
                    // auto-update is suppressed, so loading a configuration never prompts the
                    // user.
                    if (this.DualAntenna.IsEnabled && !this.PreventAutoUpdateOfSettingsToUnit && !this.IsLoadingSettings)
                    {
                        // AutoEnableDualAntennaTxIdentifiers caches the first answer, so the
                        // question is asked only once. The default button is No.
                        if (!this.AutoEnableDualAntennaTxIdentifiers.HasValue)
                        {
                            this.AutoEnableDualAntennaTxIdentifiers = this.ShowMessageBoxAlwaysOnTop(
                                string.Format(BaseModulesResources.EnableModuleChannelsForCanOutput, RecordIdExtensionMethods.GetDescription(RecordId.ImuOutput)) +
                                Environment.NewLine +
                                Environment.NewLine +
                                BaseModulesResources.EnableCanDataWarning,
                                BaseModulesResources.Information,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question,
                                MessageBoxResult.No) == MessageBoxResult.Yes;
                        }

                        if (this.AutoEnableDualAntennaTxIdentifiers.Value)
                        {
                            if (this.VBoxCan != null)
                            {
                                // Only channels whose default identifier is one of the four listed
                                // and whose IsInUseEnabled is true are switched on. Others are
                                // left as they are.
                                var channelsToInUse = from channel in this.VBoxCan.Output
                                                      where channel.DefaultIdentifier == 0x306u || channel.DefaultIdentifier == 0x307u || channel.DefaultIdentifier == 0x313u ||
                                                            channel.DefaultIdentifier == 0x314u
                                                      select channel;

                                foreach (var channel in channelsToInUse.Where(i => i.IsInUseEnabled))
                                {
                                    channel.IsInUse = true;
                                }
                                
                                // CanId306 and CanId307 are serialized back to back, as are
                                // CanId313 and CanId314. Each pair is written as one block
                                // starting at the first record's slot. If CanId_t were N bytes,
                                // the slots would be 7616 + 5N and 7616 + 18N.
                                List<byte> temporaryMessage = new List<byte>(StructureFunctions.StructureToByteArray(this._model.eeprom.CanId306));
                                temporaryMessage.AddRange(StructureFunctions.StructureToByteArray(this._model.eeprom.CanId307));

                                // A copy of temporaryMessage is added, so the Clear on the next
                                // step does not empty the block already queued.
                                update.Add((7616 + (5 * Marshal.SizeOf(typeof(CanId_t))), new List<byte>(temporaryMessage)));

                                temporaryMessage.Clear();

                                temporaryMessage.AddRange(StructureFunctions.StructureToByteArray(this._model.eeprom.CanId313));
                                temporaryMessage.AddRange(StructureFunctions.StructureToByteArray(this._model.eeprom.CanId314));

                                update.Add((7616 + (18 * Marshal.SizeOf(typeof(CanId_t))), new List<byte>(temporaryMessage)));
                            }
                        }
                    }

                    // 787 is the decimal form of 0x313, the identifier shown or hidden on the next
                    // step.
                    if (!this.ShowCanTxId313)
                    {
                        this.DisableCanId(recordId: 787, byteSwap: false);
                    }

                    this.VBoxCan?.ShowHideOutput(new List<uint> { 0x313 }, this.ShowCanTxId313, true);

                    // Fire-and-forget. The handler returns before the upload finishes, and the
                    // result of UpdateEeprom is not observed here.
                    Task.Factory.StartNew(() => this.UpdateEepromAndRefreshCanModules(update));

                    break;
                case nameof(this.DualAntenna.AntennaSeparation):
                    // Only the in-memory image changes. SetSeparation receives UnitType and
                    // SubType as well as the value.
                    this._model.eeprom.DantConfig.SetSeparation(this.UnitType, this.SubType, this.DualAntenna.AntennaSeparation);
                    break;
                case nameof(this.DualAntenna.Orientation):
                    // Forward is stored as 0 and any other orientation as 1.
                    this._model.eeprom.DantConfig.Orientation =
                        (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(this.DualAntenna.Orientation == OrientationMode.Forward ? 0f : 1f);
                    if (!PreventAutoUpdateOfSettingsToUnit && !IsLoadingSettings)
                    {
                        // The new orientation is written to 1312 and zero to 1320. 1320 is also
                        // the slot DualAntennaSetCalibrationData writes the pitch/roll level to.
                        var temporaryUpdate = new List<(int offset, List<byte> data)>()
                        {
                            (
                                1312,
                                GetFloatAsBytes((float)_model.eeprom.DantConfig.Orientation)
                            ),
                            (
                                1320,
                                GetFloatAsBytes(0f)
                            )
                        };

                        IsBusy = true;
                        Task.Factory.StartNew(() =>
                        {
                            // Only a successful write resets PitchRollLevel. That assignment
                            // re-enters this handler through the PitchRollLevel case, which also
                            // sets DantConfig.Level to 0 in the image.
                            if (UpdateEeprom(temporaryUpdate))
                            {
                                DualAntenna.PitchRollLevel = 0f;
                            }

                            // IsBusy is cleared after both success and failure, so the UI unlocks
                            // once the write returns.
                            IsBusy = false;
                        });
                    }

                    break;
                case nameof(this.DualAntenna.CentreOfGravitySlipOffset):
                    // Each slip offset case writes the signed values when the offset is configured
                    // and the sentinel otherwise. It then refreshes the slip channel status
                    // against the ImuOutput module, passing null when no such module is present.
                    this._model.eeprom.DantConfig.COG_Slip_Lng = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.CentreOfGravitySlipOffset) ? Convert.ToSingle(this.DualAntenna.CentreOfGravitySlipOffset.SignedAheadBehindValue) : unusedDualAntennaFloatValue);
                    this._model.eeprom.DantConfig.COG_Slip_Lat = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.CentreOfGravitySlipOffset) ? Convert.ToSingle(this.dualAntenna.CentreOfGravitySlipOffset.SignedRightLeftValue) : unusedDualAntennaFloatValue);
                    this.DualAntenna.UpdateSlipModuleChannelStatus(((IVBoxApi)this).Modules.FirstOrDefault(m => m.VbbId == RecordId.ImuOutput));
                    break;
                case nameof(this.DualAntenna.FrontLeftSlipOffset):
                    this._model.eeprom.DantConfig.FL_Slip_Lng = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.FrontLeftSlipOffset) ? Convert.ToSingle(this.DualAntenna.FrontLeftSlipOffset.SignedAheadBehindValue) : unusedDualAntennaFloatValue);
                    this._model.eeprom.DantConfig.FL_Slip_Lat = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.FrontLeftSlipOffset) ? Convert.ToSingle(dualAntenna.FrontLeftSlipOffset.SignedRightLeftValue) : unusedDualAntennaFloatValue);
                    this.DualAntenna.UpdateSlipModuleChannelStatus(((IVBoxApi)this).Modules.FirstOrDefault(m => m.VbbId == RecordId.ImuOutput));
                    break;
                case nameof(this.DualAntenna.FrontRightSlipOffset):
                    this._model.eeprom.DantConfig.FR_Slip_Lng = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.FrontRightSlipOffset) ? Convert.ToSingle(this.DualAntenna.FrontRightSlipOffset.SignedAheadBehindValue) : unusedDualAntennaFloatValue);
                    this._model.eeprom.DantConfig.FR_Slip_Lat = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.FrontRightSlipOffset) ? Convert.ToSingle(dualAntenna.FrontRightSlipOffset.SignedRightLeftValue) : unusedDualAntennaFloatValue);
                    this.DualAntenna.UpdateSlipModuleChannelStatus(((IVBoxApi)this).Modules.FirstOrDefault(m => m.VbbId == RecordId.ImuOutput));
                    break;
                case nameof(this.DualAntenna.RearLeftSlipOffset):
                    this._model.eeprom.DantConfig.RL_Slip_Lng = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.RearLeftSlipOffset) ? Convert.ToSingle(this.DualAntenna.RearLeftSlipOffset.SignedAheadBehindValue) : unusedDualAntennaFloatValue);
                    this._model.eeprom.DantConfig.RL_Slip_Lat = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.RearLeftSlipOffset) ? Convert.ToSingle(dualAntenna.RearLeftSlipOffset.SignedRightLeftValue) : unusedDualAntennaFloatValue);
                    this.DualAntenna.UpdateSlipModuleChannelStatus(((IVBoxApi)this).Modules.FirstOrDefault(m => m.VbbId == RecordId.ImuOutput));
                    break;
                case nameof(this.DualAntenna.RearRightSlipOffset):
                    this._model.eeprom.DantConfig.RR_Slip_Lng = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.RearRightSlipOffset) ? Convert.ToSingle(this.DualAntenna.RearRightSlipOffset.SignedAheadBehindValue) : unusedDualAntennaFloatValue);
                    this._model.eeprom.DantConfig.RR_Slip_Lat = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)(IsSlipOffsetConfigured(this.DualAntenna.RearRightSlipOffset) ? Convert.ToSingle(dualAntenna.RearRightSlipOffset.SignedRightLeftValue) : unusedDualAntennaFloatValue);
                    this.DualAntenna.UpdateSlipModuleChannelStatus(((IVBoxApi)this).Modules.FirstOrDefault(m => m.VbbId == RecordId.ImuOutput));
                    break;
                case nameof(this.DualAntenna.TrueHeadingAlignment):
                    // Alignment and level changes only update the image. Uploading them is done by
                    // DualAntennaSetCalibrationData.
                    this._model.eeprom.DantConfig.Alignment = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)this.DualAntenna.TrueHeadingAlignment;
                    break;
                case nameof(this.DualAntenna.PitchRollLevel):
                    this._model.eeprom.DantConfig.Level = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)this.DualAntenna.PitchRollLevel;
                    break;
                case nameof(this.DualAntenna.TrueHeadingAlignmentMinimumCalibrationSpeedKmh):
                    // The minimum calibration speed exists only from layout V9_0 on. Older layouts
                    // ignore the change. The value is converted from km/h to m/s before storing.
                    if (this._model.eeprom.EepromLayout >= EepromLayout.V9_0)
                    {
                        this._model.eeprom.DantConfig.AlignmentSpeedMetresPerSecond =
                            (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)Convert.ToSingle(this.DualAntenna.TrueHeadingAlignmentMinimumCalibrationSpeedKmh * SpeedConstants.KilometresPerHourToMetresPerSecond);
                    }

                    break;
            }
        }

        /// <summary>
        /// Sets the dual antenna calibration data.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="newValue">The new value.</param>
        /// <param name="calibration">The calibration.</param>
        /// <returns>If setting the dual antenna calibration data was a success.</returns>
        /// <exception cref="ArgumentException">ViewModel.DualAntennaSetCalibrationData => mode cannot be DualAntennaCalibrationType.None.</exception>
        /// <exception cref="ArgumentException">ViewModel.DualAntennaSetCalibrationData => mode cannot be DualAntennaCalibrationType.ImuGyro or ImuPitchRoll.</exception>
        private async Task<bool> DualAntennaSetCalibrationData(CalibrationType mode, float newValue, DualAntennaCalibrationBase calibration)
        {
            // The whole body runs on a thread pool thread. The argument exceptions are therefore
            // raised inside the task and surface when the caller awaits it.
            return await Task.Run<bool>(() =>
            {
                if (mode == CalibrationType.None)
                {
                    throw new ArgumentException("ViewModel.DualAntennaSetCalibrationData => mode cannot be DualAntennaCalibrationType.None");
                }

                if (mode == CalibrationType.ImuGyro || mode == CalibrationType.ImuPitchRoll)
                {
                    throw new ArgumentException("ViewModel.DualAntennaSetCalibrationData => mode cannot be DualAntennaCalibrationType.ImuGyro or ImuPitchRoll");
                }

                // The current status is saved so it can be restored afterwards. Without a
                // calibration object it is Unknown, and every status call below is skipped.
                CalibrationStatusType previousStatus = calibration?.CalibrationStatus ?? CalibrationStatusType.Unknown;
                if (calibration != null)
                {
                    calibration.IsUpdatingSettings = true;
                }

                calibration?.SetCalibrationStatus(CalibrationStatusType.Writing);

                this.IsBusy = true;

                bool success = true;

                var temporaryUpdate = new List<(int offset, List<byte> data)>();

                // A pitch/roll level goes to 1320. Any other allowed mode goes to 1316, and from
                // layout V9_0 on, the stored alignment speed is also resent at 1364 alongside it.
                if (mode == CalibrationType.PitchRollLevel)
                {
                    temporaryUpdate.Add((1320, GetFloatAsBytes(newValue)));
                }
                else
                {
                    temporaryUpdate.Add((1316, GetFloatAsBytes(newValue)));
                    if (this._model.eeprom.EepromLayout >= EepromLayout.V9_0)
                    {
                        temporaryUpdate.Add((1364, GetFloatAsBytes((float)this._model.eeprom.DantConfig.AlignmentSpeedMetresPerSecond)));
                    }
                }

                // Blocks are uploaded in list order. The loop stops at the first failed upload, so
                // later blocks are not sent and false is returned.
                foreach ((int offset, List<byte> data) in temporaryUpdate)
                {
                    if (!this.Port.UploadToUnit_StandardProtocol(offset, data, true))
                    {
                        success = false;
                        break;
                    }
                }

                // The original copy and the DualAntenna properties are updated only when every
                // upload and the EEPROM reload succeed. If only the reload fails, the method still
                // returns true but leaves them unchanged.
                if (success && this.Port.ReloadEEPROM_StandardProtocol(string.Empty))
                {
                    foreach ((int offset, List<byte> data) in temporaryUpdate)
                    {
                        // Writing the uploaded bytes into the original EEPROM copy makes
                        // comparisons against GetOriginalEeprom treat these values as already
                        // saved to the unit.
                        this.SetOriginalEeprom(offset, data);
                    }

                    if (mode == CalibrationType.PitchRollLevel)
                    {
                        // Setting these properties goes through DualAntennaPropertyHasChanged,
                        // which copies the value into DantConfig.Level or DantConfig.Alignment in
                        // the image.
                        DualAntenna.PitchRollLevel = newValue;
                    }

                    if (mode == CalibrationType.TrueHeading)
                    {
                        DualAntenna.TrueHeadingAlignment = newValue;
                    }
                }

                if (calibration != null)
                {
                    calibration.IsUpdatingSettings = false;
                }

                // The status is restored to its value from before Writing, whether or not the
                // write succeeded.
                calibration?.SetCalibrationStatus(previousStatus);

                this.IsBusy = false;

                return success;
            });
        }

        /// <summary>
        /// Begins the edit by backing up the model and setting a flag to keep track if editing has begun
        /// Allows CancelEdit() to cancel edit and reset the model to its pre-edit state.
        /// </summary>
        public override void BeginEdit()
        {
            // A second BeginEdit while already editing keeps the first snapshot, so CancelEdit
            // always rolls back to the state at the start of the session.
            if (!this.IsEditing)
            {
                // The snapshot is a byte-serialized copy of the whole EEPROM structure,
                // independent of later edits to _model.
                this._backupModel = new Model(StructureFunctions.StructureToByteArray(this._model.eeprom));
                this.IsEditing = true;
            }
        }

        /// <summary>
        /// Cancels the edit.
        /// </summary>
        public override void CancelEdit()
        {
            if (this.IsEditing)
            {
                // The model and backup are passed by reference so the helper can swap or replace
                // the model with the snapshot.
                CancelEdit(ref this._model, ref this._backupModel);
            }
        }

        /// <summary>
        /// Concludes the edit process.
        /// Won't do anything if BeginEdit hasn't been called first
        /// </summary>
        public override void EndEdit()
        {
            if (this.IsEditing)
            {
                // The backup is replaced by an empty model, which drops the snapshot when the
                // session ends.
                this._backupModel = new Model(new byte[] { });
                this.IsEditing = false;
            }
        }

        /// <summary>
        /// Gets the available elevation masks.
        /// </summary>
        /// <value>
        /// The available elevation masks.
        /// </value>
        public ReadOnlyCollection<ushort> AvailableElevationMasks { get; private set; }

        /// <summary>
        /// Gets or sets the elevation mask.
        /// </summary>
        /// <value>
        /// The elevation mask.
        /// </value>
        public ushort? ElevationMask
        {
            get
            {
                // The stored float is converted to ushort with Convert.ToUInt16, which rounds to
                // the nearest whole number. For example, 12.4 becomes 12.
                ushort value = Convert.ToUInt16((float)this._model.eeprom.GnssSettings.ElevationMask);

                // Reading the property also repairs the image: a value missing from
                // AvailableElevationMasks is overwritten with 15. No PropertyChanged is raised for
                // that repair.
                if (!this.AvailableElevationMasks.Contains(value))
                {
                    this._model.eeprom.GnssSettings.ElevationMask = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)15f;
                }

                return Convert.ToUInt16((float)this._model.eeprom.GnssSettings.ElevationMask);
            }

            set
            {
                // Null is ignored. The stored mask stays as it was, and no notification is raised.
                if (value != null)
                {
                    this._model.eeprom.GnssSettings.ElevationMask = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.Single)Convert.ToSingle((ushort)value);
                    this.RaisePropertyChanged(nameof(this.ElevationMask));
                }
            }
        }

        /// <summary>
        /// Gets the Ethernet UI adapter object containing the associated settings for the module.
        /// </summary>
        /// <value>EthernetSettings object of <b>null</b> if the unit does not support Ethernet</value>
        public EthernetSettings Ethernet
        {
            get
            {
                // Stays null until CreateEthernet has run.
                return this.ethernetSettingsBackingField;
            }
        }

        /// <inheritdoc />
        bool IEthernet.HasEthernet
        {
            get
            {
                // Always true for this class, so the HasEthernet checks in SetMode, GetMode,
                // CreateEthernet and EthernetSettingsHaveChanged always pass.
                return true;
            }
        }

        /// <inheritdoc />
        bool IEthernet.EthernetSettingsHaveChanged
        {
            get
            {
                // Only the Ethernet mode is compared with the original copy. Address, subnet and
                // port changes do not make this return true.
                if (!((IEthernet)this).HasEthernet || this.Ethernet == null)
                {
                    return false;
                }

                // The mode is split into four bytes, most significant first, and compared with the
                // four original bytes at 656. For example, a mode value of 2 matches 00 00 00 02.
                uint backing = (uint)this.Ethernet.Mode;
                byte[] original = this.GetOriginalEeprom().Skip(656).Take(4).ToArray();
                return ((byte)(backing >> 24)) != original[0] ||
                    ((byte)(backing >> 16)) != original[1] ||
                    ((byte)(backing >> 8)) != original[2] ||
                    ((byte)backing) != original[3];
            }
        }

        /// <summary>
        /// Sets the mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        void SetMode(EthernetMode mode)
        {
            if (((IEthernet)this).HasEthernet)
            {
                // Requires CreateEthernet to have run first, since Ethernet is read through the
                // backing field.
                this.Ethernet.Mode = mode;
            }
        }

        /// <summary>
        /// Gets the mode.
        /// </summary>
        /// <returns>The current mode, or Off if the unit has no Ethernet.</returns>
        EthernetMode GetMode()
        {
            if (((IEthernet)this).HasEthernet)
            {
                return this.Ethernet.Mode;
            }

            // Reached only when HasEthernet is false.
            return EthernetMode.Off;
        }

        /// <summary>
        /// Creates the Ethernet settings object if the unit supports Ethernet.
        /// </summary>
        private void CreateEthernet()
        {
            if (((IEthernet)this).HasEthernet)
            {
                // The settings object is built from the EEPROM's Ethernet block. It is subscribed
                // so later UI edits flow back into the image through the handler below.
                this.ethernetSettingsBackingField = new EthernetSettings(this._model.eeprom.EthernetSettings);
                this.ethernetSettingsBackingField.PropertyChanged += this.EthernetSettingsBackingField_PropertyChanged;
            }
        }

        /// <summary>
        /// Ethernet settings have changed, update the model eeprom settings.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void EthernetSettingsBackingField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is EthernetSettings ethernetSettings)
            {
                switch (e.PropertyName)
                {
                    case nameof(ethernetSettings.MelmevoUnitIpAddress):
                        // Addresses, subnet and port are stored as ByteSwapped.UInt32 values.
                        this._model.eeprom.EthernetSettings.MelmevoUnitIP = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.UInt32)ethernetSettings.MelmevoUnitIpAddress;
                        return;
                    case nameof(ethernetSettings.Subnet):
                        this._model.eeprom.EthernetSettings.Subnet = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.UInt32)ethernetSettings.Subnet;
                        return;
                    case nameof(ethernetSettings.DestinationIpAddress):
                        this._model.eeprom.EthernetSettings.DestinationIP = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.UInt32)ethernetSettings.DestinationIpAddress;
                        return;
                    case nameof(ethernetSettings.DestinationPort):
                        this._model.eeprom.EthernetSettings.DestinationPort = (Melmevo.VBox.Setup.DataTypes.ByteSwapped.UInt32)ethernetSettings.DestinationPort;
                        return;
                    case nameof(ethernetSettings.Mode):
                        this._model.eeprom.EthernetSettings.Mode = ethernetSettings.Mode;
                        // The defaults are applied only when switching to Unicast with no unit
                        // address set, so an existing address is never overwritten.
                        if (ethernetSettings.Mode == EthernetMode.Unicast && this.Ethernet.MelmevoUnitIpAddress == 0)
                        {
                            // The low bits take the last two decimal digits of the serial number
                            // (serial minus serial/100*100). For example, 123456 gives 56, so the
                            // address is 0xC3000038.
                            this.Ethernet.MelmevoUnitIpAddress = 0xC3000000 | ((uint)this.SerialNumber - ((uint)this.SerialNumber / 100 * 100));
                            // These assignments go through the Ethernet object. When it raises
                            // PropertyChanged for them, the earlier cases copy each default into
                            // the EEPROM image.
                            this.Ethernet.Subnet = 0xFFFFFF00;
                            this.Ethernet.DestinationIpAddress = 0xC3000064;
                            this.Ethernet.DestinationPort = 0x00000401;
                        }

                        // Robot mode is rechecked on every mode change, not only when defaults are
                        // filled in.
                        this.AreRobotModeSettingsStillOk(RobotSettingToCheck.EthernetActive);
                        return;
                }
            }
        }

        /// <summary>
        /// Returns revisions/versions the selected unit's Bluetooth module reports.
        /// </summary>
        /// <returns>
        /// A List<string> containing the revisions.
        /// </returns>
        public List<string> GetRevisions()
        {
            // Delegates to the port, passing the unit type.
            return this.Port.GetRevisions(this.UnitType);
        }
    }
}
