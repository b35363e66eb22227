/*
 * Turns edits made in the dual-antenna, GPS, advanced-logging and output-configuration sub-models
 * into changes to the fields of _model.eeprom. Each handler switches on the changed property name
 * and writes the matching eeprom field. Some handlers also build a list of (memory address, bytes)
 * pairs and pass it on a background task to UpdateEeprom or UpdateEepromAndRefreshCanModules.
 * Channels record their use in flag fields: AdvancedLoggingUsage has one bit per log filter slot,
 * and OutputConfigureUsage has one flag per output. So a handler clears the flag on the channel it
 * replaces before it sets the flag on the new channel.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel.Composition;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.Setup.ModulesBase;
using Melmevo.WPF.Utilities;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.CommandWpf;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

#pragma warning disable CS0618

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Setup's ViewModel class. The class that holds all setup logic.
    /// </summary>
    public partial class ViewModel : VBoxModule
    {
        /// <summary>
        /// Keeps DantConfig in step with the dual-antenna sub-model. Only the IsEnabled and
        /// Orientation cases queue writes to the unit. The other cases change only the in-memory
        /// eeprom structure, and the slip cases also refresh the slip channel status of the module
        /// found by VbbId VBOX_DAT_191.
        /// </summary>
        private void DualAntennaPropertyHasChanged(object s, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DualAntenna.IsEnabled):
                    // The flag is stored as an integer, 1 for enabled and 0 for disabled, because
                    // that is how DantConfig holds it.
                    _model.eeprom.DantConfig.Enabled = DualAntenna.IsEnabled ? 1 : 0;
                    var update = new List<(int memAddress, List<byte> memValue)>();
                    // The whole serialised DantConfig is queued at address 1304 first. The write
                    // is sent whether dual antenna is being turned on or off.
                    update.Add((1304, _model.eeprom.DantConfig.StructureToByteArray().ToList()));

                    // CAN outputs 0x313 and 0x314 are shown when dual antenna is enabled and
                    // hidden when it is disabled.
                    VBoxCan.ShowHideOutput(new List<uint> { 0x313, 0x314 }, DualAntenna.IsEnabled);
                    if (DualAntenna.IsEnabled)
                    {
                        // While settings are loading, or auto-update is suppressed, the prompt and
                        // the automatic CAN changes below are skipped. Only DantConfig is then
                        // written.
                        if (!PreventAutoUpdateOfSettingsToUnit && !this.IsLoadingSettings)
                        {
                            // AutoEnableDualAntennaTxIdentifiers is nullable, so the user is asked
                            // once. The answer is kept and reused on later enables. The dialog
                            // defaults to No.
                            if (!AutoEnableDualAntennaTxIdentifiers.HasValue)
                            {
                                var result = ShowMessageBoxAlwaysOnTop(string.Format(Melmevo.VBox.Setup.Properties.BaseModulesResources.EnableModuleChannelsForCanOutput, RecordIdExtensionMethods.GetDescription(Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.VBOX_DAT_191, 0)) + Environment.NewLine + Environment.NewLine + Melmevo.VBox.Setup.Properties.BaseModulesResources.EnableCanDataWarning, Melmevo.VBox.Setup.Properties.BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                                AutoEnableDualAntennaTxIdentifiers = result == MessageBoxResult.Yes;
                            }

                            if (AutoEnableDualAntennaTxIdentifiers.Value == true)
                            {
                                if (VBoxCan != null)
                                {
                                    // Only channels whose default identifier is 0x306, 0x307,
                                    // 0x313 or 0x314 are touched. Of these, a channel is switched
                                    // on only if IsInUseEnabled allows it.
                                    foreach (StandardCanOutputChannel c in VBoxCan.Output.Where(i => i.DefaultIdentifier == 0x306 || i.DefaultIdentifier == 0x307 || i.DefaultIdentifier == 0x313 || i.DefaultIdentifier == 0x314))
                                    {
                                        if (c.IsInUseEnabled == true)
                                        {
                                            c.IsInUse = true;
                                        }
                                    }

                                    // CanId306 and CanId307 are joined into one block so they are
                                    // written together.
                                    var bytes = new List<byte>(_model.eeprom.CanId306.StructureToByteArray());
                                    bytes.AddRange(_model.eeprom.CanId307.StructureToByteArray());
                                    // The address is 7616 plus five CanId_t records, so 0x306 and
                                    // 0x307 sit in slots 5 and 6 of the table. A copy of the list
                                    // is queued because the buffer is cleared and reused just
                                    // below.
                                    update.Add((7616 + (5 * System.Runtime.InteropServices.Marshal.SizeOf(typeof(Melmevo.VBox.Setup.Eeprom.CanId_t))), new List<byte>(bytes)));
                                    bytes.Clear();

                                    bytes.AddRange(_model.eeprom.CanId313.StructureToByteArray());
                                    bytes.AddRange(_model.eeprom.CanId314.StructureToByteArray());
                                    // 0x313 and 0x314 go to slots 18 and 19. That is 13 records,
                                    // or 13 times sizeof(CanId_t) bytes, past the 0x306 block.
                                    update.Add((7616 + (18 * System.Runtime.InteropServices.Marshal.SizeOf(typeof(Melmevo.VBox.Setup.Eeprom.CanId_t))), new List<byte>(bytes)));
                                }
                            }
                        }
                    }

                    // Runs on a thread-pool task so the UI thread does not wait on the device. The
                    // lambda captures the finished update list.
                    Task.Factory.StartNew(() => UpdateEepromAndRefreshCanModules(update));
                    break;

                case nameof(DualAntenna.AntennaSeparation):
                    _model.eeprom.DantConfig.Separation = DualAntenna.AntennaSeparation;
                    break;

                case nameof(DualAntenna.Orientation):
                    // LeftRight is stored as 0.0f and any other orientation as 1.0f.
                    _model.eeprom.DantConfig.Orientation = DualAntenna.Orientation == OrientationMode.LeftRight ? 0.0f : 1.0f;
                    
                    if (!PreventAutoUpdateOfSettingsToUnit && !this.IsLoadingSettings)
                    {
                        // This reuses the update variable declared in the IsEnabled section, since
                        // all switch sections share one scope. It is given a new list here.
                        update = new List<(int memAddress, List<byte> memValue)>();
                        update.Add((1312, this.GetFloatAsBytes((float)_model.eeprom.DantConfig.Orientation)));
                        // Two float values are queued: the orientation at 1312 and 0.0f at 1320.
                        update.Add((1320, this.GetFloatAsBytes(0.0f)));

                        // IsBusy is set on the UI thread before the task starts. The task clears
                        // it whatever UpdateEeprom returns.
                        IsBusy = true;
                        Task.Factory.StartNew(() =>
                        {
                            if (UpdateEeprom(update))
                            {
                                // PitchRollLevel is reset to 0 only when UpdateEeprom reports
                                // success. Its own change notification then copies 0 into
                                // DantConfig.Level.
                                DualAntenna.PitchRollLevel = 0;
                            }
                            IsBusy = false;
                        });
                    }

                    break;

                case nameof(DualAntenna.CentreOfGravitySlipOffset):
                    // A null offset writes -6.5e6f into both the longitudinal and lateral fields.
                    // Otherwise the signed ahead/behind and right/left values are converted to
                    // float.
                    _model.eeprom.DantConfig.COG_Slip_Lng = DualAntenna.CentreOfGravitySlipOffset != null ? Convert.ToSingle(DualAntenna.CentreOfGravitySlipOffset.SignedAheadBehindValue) : -6.5e6f;
                    _model.eeprom.DantConfig.COG_Slip_Lat = DualAntenna.CentreOfGravitySlipOffset != null ? Convert.ToSingle(dualAntenna.CentreOfGravitySlipOffset.SignedRightLeftValue) : -6.5e6f;
                    // The slip cases after this one repeat the same pattern for each wheel
                    // position.
                    DualAntenna.UpdateSlipModuleChannelStatus(Modules.FirstOrDefault(m => m.VbbId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.VBOX_DAT_191));
                    break;

                case nameof(DualAntenna.FrontLeftSlipOffset):
                    _model.eeprom.DantConfig.FL_Slip_Lng = DualAntenna.FrontLeftSlipOffset != null ? Convert.ToSingle(DualAntenna.FrontLeftSlipOffset.SignedAheadBehindValue) : -6.5e6f;
                    _model.eeprom.DantConfig.FL_Slip_Lat = DualAntenna.FrontLeftSlipOffset != null ? Convert.ToSingle(dualAntenna.FrontLeftSlipOffset.SignedRightLeftValue) : -6.5e6f;
                    DualAntenna.UpdateSlipModuleChannelStatus(Modules.FirstOrDefault(m => m.VbbId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.VBOX_DAT_191));
                    break;

                case nameof(DualAntenna.FrontRightSlipOffset):
                    _model.eeprom.DantConfig.FR_Slip_Lng = DualAntenna.FrontRightSlipOffset != null ? Convert.ToSingle(DualAntenna.FrontRightSlipOffset.SignedAheadBehindValue) : -6.5e6f;
                    _model.eeprom.DantConfig.FR_Slip_Lat = DualAntenna.FrontRightSlipOffset != null ? Convert.ToSingle(dualAntenna.FrontRightSlipOffset.SignedRightLeftValue) : -6.5e6f;
                    DualAntenna.UpdateSlipModuleChannelStatus(Modules.FirstOrDefault(m => m.VbbId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.VBOX_DAT_191));
                    break;

                case nameof(DualAntenna.RearLeftSlipOffset):
                    _model.eeprom.DantConfig.RL_Slip_Lng = DualAntenna.RearLeftSlipOffset != null ? Convert.ToSingle(DualAntenna.RearLeftSlipOffset.SignedAheadBehindValue) : -6.5e6f;
                    _model.eeprom.DantConfig.RL_Slip_Lat = DualAntenna.RearLeftSlipOffset != null ? Convert.ToSingle(dualAntenna.RearLeftSlipOffset.SignedRightLeftValue) : -6.5e6f;
                    DualAntenna.UpdateSlipModuleChannelStatus(Modules.FirstOrDefault(m => m.VbbId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.VBOX_DAT_191));
                    break;

                case nameof(DualAntenna.RearRightSlipOffset):
                    _model.eeprom.DantConfig.RR_Slip_Lng = DualAntenna.RearRightSlipOffset != null ? Convert.ToSingle(DualAntenna.RearRightSlipOffset.SignedAheadBehindValue) : -6.5e6f;
                    _model.eeprom.DantConfig.RR_Slip_Lat = DualAntenna.RearRightSlipOffset != null ? Convert.ToSingle(dualAntenna.RearRightSlipOffset.SignedRightLeftValue) : -6.5e6f;
                    DualAntenna.UpdateSlipModuleChannelStatus(Modules.FirstOrDefault(m => m.VbbId == Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId.VBOX_DAT_191));
                    break;

                case nameof(DualAntenna.TrueHeadingAlignment):
                    _model.eeprom.DantConfig.Alignment = DualAntenna.TrueHeadingAlignment;
                    break;

                // PitchRollLevel is copied into DantConfig.Level here. This covers the reset made
                // after a successful orientation write.
                case nameof(DualAntenna.PitchRollLevel):
                    _model.eeprom.DantConfig.Level = this.DualAntenna.PitchRollLevel;
                    break;
            }
        }

        /// <summary>
        /// Maps GPS sub-model changes onto eeprom GnssSettings. The DGPS, baud-rate and
        /// optimisation cases then call AreRobotModeSettingsStillOk with the setting that changed.
        /// </summary>
        private void GpsPropertyHasChanged(object s, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // When no DGPS modes are offered, nothing is adjusted.
                case nameof(this.gps.Dgps):
                    // Here we need to adapt to the different DGPS modes supported.
                    if (!(gps.Dgps.AvailableModes?.Count > 0))
                        break;

                    // IsRtk becomes true as soon as one offered mode is RTK or RTK_Moving. The
                    // inner break stops after the first match.
                    foreach (var m in gps.Dgps.AvailableModes.Where(m => m == DgpsMode.RTK || m == DgpsMode.RTK_Moving))
                    {
                        IsRtk = true;
                        break;
                    }

                    // Without RTK support, every mode in the RTK-related list below is removed
                    // from the offered modes. For example, offered modes {RTCM_V3, NTRIP} become
                    // {RTCM_V3}.
                    if (IsRtk == false)
                    {
                        var rtkModes = new List<DgpsMode>() {
                            DgpsMode.NTRIP,
                            DgpsMode.SatellitePhaseCorrectionRtk,
                            DgpsMode.AuscosLataccCorrections,
                            DgpsMode.MovingBaseRTK,
                            DgpsMode.Base_Rover_SNA1_4_message,
                            DgpsMode.BasePlusRover,
                            DgpsMode.BasePlusRoverSNA58
                        };

                        List<DgpsMode> modes = new List<DgpsMode>();
                        foreach (var m in gps.Dgps.AvailableModes.Where(m => !rtkModes.Contains(m))) modes.Add(m);
                        gps.Dgps.UpdateAvailableModes(modes);
                    }
                    break;

                case "DgpsMode":
                    // Three UI modes are stored under a different mode code: RTK_Moving as
                    // RTCM_V3, RTK as MovingBaseRTK, and BasePlusRoverSNA58 as
                    // AuscosLataccCorrections. Every other mode is stored as its own numeric value
                    // cast to float.
                    switch (gps.Dgps.Mode)
                    {
                        case DgpsMode.RTK_Moving: _model.eeprom.GnssSettings.DgnssMode = (float)DgpsMode.RTCM_V3; break;
                        case DgpsMode.RTK: _model.eeprom.GnssSettings.DgnssMode = (float)DgpsMode.MovingBaseRTK; break;
                        case DgpsMode.BasePlusRoverSNA58: _model.eeprom.GnssSettings.DgnssMode = (float)DgpsMode.AuscosLataccCorrections; break;
                        default: _model.eeprom.GnssSettings.DgnssMode = (float)gps.Dgps.Mode; break;
                    }

                    AreRobotModeSettingsStillOk(RobotSettingToCheck.DgpsRtcmV3);
                    break;

                case "DgpsBaudRate":
                    // The baud rate enum is cast to its integer value and then stored as a float.
                    _model.eeprom.GnssSettings.DgnssBaudRate = Convert.ToSingle((int)gps.Dgps.BaudRate.Value);
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.DgpsBaudRate);
                    break;

                case nameof(this.gps.EngineType):
                    // NoviAtel and Ublox engines are offered masks from 10 to 25. Any other engine
                    // type also gets 5.
                    switch (gps.EngineType)
                    {
                        case Core.GpsEngineType.NoviAtel:
                        case Core.GpsEngineType.Ublox:
                            this.AvailableElevationMasks = new ReadOnlyCollection<ushort>(new List<ushort>() { 10, 15, 20, 25 });
                            break;

                        default:
                            this.AvailableElevationMasks = new ReadOnlyCollection<ushort>(new List<ushort>() { 5, 10, 15, 20, 25 });
                            break;
                    }
                    break;

                case nameof(this.gps.Optimisation):
                    // DynamicMode receives the engine's low, medium or high dynamics value, chosen
                    // by the optimisation level. Any other optimisation value leaves DynamicMode
                    // unchanged.
                    switch (gps.Optimisation)
                    {
                        case GpsOptimisation.Low:
                            _model.eeprom.GnssSettings.DynamicMode = Convert.ToSingle(gps.LowDynamics);
                            break;

                        case GpsOptimisation.Medium:
                            _model.eeprom.GnssSettings.DynamicMode = Convert.ToSingle(gps.MediumDynamics);
                            break;

                        case GpsOptimisation.High:
                            _model.eeprom.GnssSettings.DynamicMode = Convert.ToSingle(gps.HighDynamics);
                            break;
                    }

                    AreRobotModeSettingsStillOk(RobotSettingToCheck.GpsOptimisation);
                    break;

                case nameof(this.gps.IsInternalSlipAngleEnabled):
                    break;
            }
        }

        private bool IsVciCanUseEnabled(CanBusType busType)
        {
            return true;
        }

        /// <summary>
        /// Keeps one advanced log filter slot in step with its AdvancedLoggingChannel. The slot
        /// number pos is the option's index in AdvancedLogOptions. Each channel's
        /// AdvancedLoggingUsage uses bit 1 &lt;&lt; pos to mark that slot; for example, slot 2 is
        /// bit 4.
        /// </summary>
        private void LogOptionAdvancedLogOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is AdvancedLoggingChannel logOption)
            {
                int pos = LogOptions.AdvancedLogOptions.IndexOf(logOption);
                if (pos == -1)
                {
                    // Senders that are not in the collection are rejected, because pos would have
                    // no filter slot.
                    throw new ArgumentOutOfRangeException(nameof(logOption), "LogOptions.PropertyHasChanged - AdvancedLoggingChannel logOption is not part of the ObservableCollection AdvancedLogOptions");
                }

                if (logOption.Channel.Channel is (RecordId id, VBoxApiChannelBase channel, ushort instance))
                {
                    // When a VBox API channel is selected, the Ignore condition clears the slot's
                    // bit and any other condition sets it.
                    channel.AdvancedLoggingUsage = logOption.Condition == VBoxValidity.Ignore ? channel.AdvancedLoggingUsage & ~((AdvancedLoggingUsage)(1 << pos)) : channel.AdvancedLoggingUsage | ((AdvancedLoggingUsage)(1 << pos));
                }
                else if (logOption.Channel.Channel is string && logOption.OldChannel?.Channel is (RecordId, VBoxApiChannelBase old, ushort))
                {
                    // When the selection becomes a string entry and the previous channel was a
                    // VBox API channel, the slot's bit is removed from that old channel.
                    old.AdvancedLoggingUsage = old.AdvancedLoggingUsage & ~((AdvancedLoggingUsage)(1 << pos));
                }

                // check to remove usage. ugly but works!!!!
                AdvancedLoggingUsage[] values = (AdvancedLoggingUsage[])Enum.GetValues(typeof(AdvancedLoggingUsage));

                // Checks the previous channel's usage bits. The same check runs twice.
                for (int j = 0; j < 2; j++)
                {
                    if (logOption.OldChannel?.Channel is (RecordId vbbId, VBoxApiChannelBase c, ushort inst))
                    {
                        if (c.AdvancedLoggingUsage != 0)
                        {
                            AdvancedLoggingUsage[] enumValues = (AdvancedLoggingUsage[])Enum.GetValues(typeof(AdvancedLoggingUsage));
                            // Starts at 1 and pairs the enum element at index i with log option i
                            // - 1.
                            for (int i = 1; i < enumValues.Length; i++)
                            {
                                if ((c.AdvancedLoggingUsage & values[i]) == values[i])
                                {
                                    // A bit is kept only when the matching option still points at
                                    // this same CAN module channel. It is cleared when that option
                                    // holds a different CAN module channel or a channel of another
                                    // kind.
                                    if ((LogOptions.AdvancedLogOptions[i - 1].Channel.Channel is CanModuleChannel && (VBoxApiChannelBase)LogOptions.AdvancedLogOptions[i - 1].Channel.Channel != c) ||
                                        !(LogOptions.AdvancedLogOptions[i - 1].Channel.Channel is CanModuleChannel))
                                    {
                                        c.AdvancedLoggingUsage &= ~enumValues[i];
                                    }
                                }
                            }
                        }
                    }
                }

                // The eeprom filter entry at pos takes the channel, the condition as a byte, and
                // the threshold value.
                _model.eeprom.LoggerSettings.Filter[pos].Channel = AvailableChannel.GetChannel_tFromAvailableChannel(logOption.Channel);
                _model.eeprom.LoggerSettings.Filter[pos].Condition = (byte)logOption.Condition;
                _model.eeprom.LoggerSettings.Filter[pos].Value = logOption.Value;

                if (logOption.Channel?.Channel is StandardChannel sc && sc.Name == VBox.Setup.Properties.BaseModulesResources.Speed)
                {
                    // A speed threshold is entered in km/h. It is multiplied by
                    // KilometresPerHourToKnots before storage.
                    _model.eeprom.LoggerSettings.Filter[pos].Value *= (float)Melmevo.DataSource.SpeedConstants.KilometresPerHourToKnots;
                }

                LogOptions.SetIsModified();

                // Setting the Condition to Ignore removes the whole option. This runs after the
                // eeprom entry and the usage bits have been updated.
                if (string.Equals(e.PropertyName, nameof(AdvancedLoggingChannel.Condition)) && logOption.Condition == VBoxValidity.Ignore)
                {
                    LogOptions.RemoveAdvancedLogCondition.Execute(logOption);
                }
            }
        }

        private void Modules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset in Modules raises RoofMountImu04Available, so bindings read
            // its value again.
            this.RaisePropertyChanged(nameof(RoofMountImu04Available));
        }

        /// <summary>
        /// Passes the changed API channel tuple on to UpdateAvailableChannels unchanged.
        /// </summary>
        private void OnVBoxApiChannelChange((RecordId VbbId, VBoxApiChannelBase channel, ushort instance, int type) channel)
        {
            UpdateAvailableChannels(channel);
        }

        /// <summary>
        /// Sends each output-configuration change to the matching eeprom update routine. Other
        /// property names are ignored.
        /// </summary>
        private void OutputConfigure_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(OutputConfigure.FrequencySettings):
                    OutputConfigure_UpdateFrequencySetup();
                    break;

                case nameof(OutputConfigure.AnalogueSettings):
                    OutputConfigure_UpdateAnalogueSetup();
                    break;

                case nameof(OutputConfigure.LevelSettings):
                    OutputConfigure_UpdateLevelSettingsSetup();
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the analogue output entries. The new settings are computed by
        /// OutputConfigure.UpdateAnalogueSetup, starting from default definitions and an empty CAN
        /// module configuration array.
        /// </summary>
        private void OutputConfigure_UpdateAnalogueSetup()
        {
            // The array is sized to the number of analogue outputs in the eeprom, so both arrays
            // are indexed together.
            Melmevo.VBox.Setup.VBox3AnalogueOutputDefinition[] newAnalogueSettings = new Melmevo.VBox.Setup.VBox3AnalogueOutputDefinition[_model.eeprom.DigitalOutput.Analogue.Length];

            for (int k = 0; k < newAnalogueSettings.Length; k++) newAnalogueSettings[k] = new Melmevo.VBox.Setup.VBox3AnalogueOutputDefinition();
            newAnalogueSettings = OutputConfigure.UpdateAnalogueSetup(new Melmevo.VBox.Setup.CanModuleConfigurationDefinition[] {}, newAnalogueSettings);

            for (int i = 0; i < newAnalogueSettings.Length; i++)
            {
                // Scale and Offset are written together, and only when either differs from the
                // stored value by more than a tolerance of 1e-05.
                if (Melmevo.Core.Maths.Compare((float)_model.eeprom.DigitalOutput.Analogue[i].Scale, newAnalogueSettings[i].Scale, 1e-05) != Melmevo.Core.ValueIs.Equal || Melmevo.Core.Maths.Compare((float)_model.eeprom.DigitalOutput.Analogue[i].Offset, newAnalogueSettings[i].Offset, 1e-05) != Melmevo.Core.ValueIs.Equal)
                {
                    _model.eeprom.DigitalOutput.Analogue[i].Scale = newAnalogueSettings[i].Scale;
                    _model.eeprom.DigitalOutput.Analogue[i].Offset = newAnalogueSettings[i].Offset;
                }

                // TestValue is copied on every pass, with no comparison.
                _model.eeprom.DigitalOutput.Analogue[i].TestValue = newAnalogueSettings[i].TestValue;

                // The channel currently stored in the eeprom is looked up before it is
                // overwritten. This lets its usage flag be cleared.
                AvailableChannel avc = AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, _model.eeprom.DigitalOutput.Analogue[i].Channel);
                // Index 0 maps to AnalogueChannel1 and any higher index maps to AnalogueChannel2.
                OutputConfigureUsage usage = i == 0 ? OutputConfigureUsage.AnalogueChannel1 : OutputConfigureUsage.AnalogueChannel2;

                if (avc?.Channel is (RecordId, VBoxApiChannelBase, ushort))
                {
                    (avc.Channel as (RecordId, VBoxApiChannelBase, ushort)?).Value.Item2.OutputConfigureUsage &= ~usage;
                }

                // The new channel is stored and then flagged. When the old and new channels are
                // the same, it ends up flagged.
                _model.eeprom.DigitalOutput.Analogue[i].Channel = AvailableChannel.GetChannel_tFromAvailableChannel(OutputConfigure.AnalogueSettings[i].Channel);
                if (OutputConfigure.AnalogueSettings[i].Channel.Channel is (RecordId, VBoxApiChannelBase, ushort))
                {
                    (OutputConfigure.AnalogueSettings[i].Channel.Channel as (RecordId, VBoxApiChannelBase, ushort)?).Value.Item2.OutputConfigureUsage |= usage;
                }
            }
        }

        /// <summary>
        /// Copies the recomputed frequency constants into the eeprom.
        /// </summary>
        private void OutputConfigure_UpdateFrequencySetup()
        {
            Melmevo.VBox.Setup.OutputConfigureFrequencyDefinition newFrequencySettings = OutputConfigure.UpdateFrequencySetup(new Melmevo.VBox.Setup.OutputConfigureFrequencyDefinition());

            _model.eeprom.DigitalOutput.Frequency.Constant1 = newFrequencySettings.NewFrequencyConstant1;
            _model.eeprom.DigitalOutput.Frequency.Constant2 = newFrequencySettings.NewFrequencyConstant2;
            // The speed limits are divided by 100 before storage. For example, 12000 is stored as
            // 120.
            _model.eeprom.DigitalOutput.Frequency.MaxSpeed = newFrequencySettings.NewFrequencyMaxSpeed / 100;
            _model.eeprom.DigitalOutput.Frequency.MinSpeed = newFrequencySettings.NewFrequencyMinSpeed / 100;
        }
        /// <summary>
        /// Rebuilds the digital pulse output from the first level setting. It uses the same
        /// clear-old, set-new DigitalTrigger usage pattern as the analogue outputs.
        /// </summary>
        private void OutputConfigure_UpdateLevelSettingsSetup()
        {
            Melmevo.VBox.Setup.DigitalPulseOutputDefinition newLevelSettings = OutputConfigure.UpdateLevelSettingsSetup(new Melmevo.VBox.Setup.CanModuleConfigurationDefinition[] {}, new Melmevo.VBox.Setup.DigitalPulseOutputDefinition());

            if (OutputConfigure.LevelSettings[0].Channel.Channel is (RecordId, VBoxApiChannelBase, ushort) )
            {
                // Bit 0x0001 of StatusFlags is set when the trigger channel is a VBox API channel.
                // The flags are then narrowed to ushort for storage.
                newLevelSettings.StatusFlags |= 0x0001;
            }

            _model.eeprom.DigitalOutput.Pulse.StatusFlags = (ushort)newLevelSettings.StatusFlags;
            _model.eeprom.DigitalOutput.Pulse.TriggerValue = newLevelSettings.TriggerValue;
            _model.eeprom.DigitalOutput.Pulse.Hysteresis = newLevelSettings.Hysteresis;

            // The previous trigger channel is resolved from the stored eeprom channel before
            // Pulse.Channel is replaced.
            AvailableChannel avc = AvailableChannel.GetAvailableChannelFromChannelInfo_t(AvailableChannels, _model.eeprom.DigitalOutput.Pulse.Channel);
            if (avc?.Channel is (RecordId, VBoxApiChannelBase, ushort))
            {
                (avc.Channel as (RecordId, VBoxApiChannelBase, ushort)?).Value.Item2.OutputConfigureUsage &= ~OutputConfigureUsage.DigitalTrigger;
            }

            // The new trigger channel is stored first and then marked as the DigitalTrigger user.
            _model.eeprom.DigitalOutput.Pulse.Channel = AvailableChannel.GetChannel_tFromAvailableChannel(OutputConfigure.LevelSettings[0].Channel);
            if (OutputConfigure.LevelSettings[0].Channel.Channel is (RecordId, VBoxApiChannelBase, ushort))
            {
                (OutputConfigure.LevelSettings[0].Channel.Channel as (RecordId, VBoxApiChannelBase, ushort)?).Value.Item2.OutputConfigureUsage |= OutputConfigureUsage.DigitalTrigger;
            }
        }
    }
}
