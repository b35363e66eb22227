/*
 * Restores the unit's CAN buses, CAN pass-through list, digital and analogue outputs, ADAS scene,
 * robot setup and module channel lists from the settings image held in _model.eeprom. Each
 * Recreate method reads fields from that image and writes them into the view model's own objects,
 * raising change notification where bindings need it. RecreateModules runs its four module steps
 * through a short-circuiting && chain, so a step runs only when every step before it returned
 * true. Failures are reported through ref error strings rather than exceptions. The ADAS and
 * module steps also take an optional extra-data tuple whose second item must be of an exact list
 * type to be used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Melmevo.Adas.Settings;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using Melmevo.Core.CanPorts;
using Melmevo.Core.EnumExtentions;
using Melmevo.Core.MelmeVoCan;
using Melmevo.Core.Win.WindowsHelpers;
using Melmevo.Core.Win.WpfHelpers;
using Melmevo.CanPackage;
using Melmevo.Core.Win.Logging;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.LaneDefinition;
using Melmevo.FileRoutines.MelmevoDataFile;
using static Melmevo.FileRoutines.MelmevoSettingsFiles;
using Melmevo.Geodetics;
using Melmevo.MVVM.Invariant;
using Melmevo.Setup.ModulesBase;
using Melmevo.Setup.ModulesContract;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Common.VBox4.Common;
using Melmevo.VBox.Setup.Eeprom;
using static Melmevo.VBox.Setup.Eeprom.VBox4;
using GalaSoft.MvvmLight.Messaging;
using CanTermination = Melmevo.VBox.Setup.CanTermination;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, IAdasV2, IAdas, IBluetooth, ICanBusUsage, ICanPassThrough, ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode, 
        IDualAntenna, IElevationMask, IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IDataErrorInfo, IOutputConfigure, 
        ISupportsPitchRollCalibration, IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, 
        IVBoxApi, INotifyPropertyChanged, IVehicleDataBase, ISupportsReadOnlyModules, ISupportsReloadEepromV2, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        /// <summary>
        /// Copies CAN settings from the eeprom image onto VBoxCan, any CAN hub, every output
        /// identifier and every port in CanPorts, then notifies bindings that CanPorts changed.
        /// </summary>
        private void RecreateCan()
        {
            // Maps one CAN FD bus's stored name, rates and enable, logging and termination flags
            // onto a port, so the CanFd1 and CanFd2 cases below share one assignment path.
            void UpdateCanFdPort(CanFdPort canFd, string busName, DefaultBaudRate baudRate, DefaultBaudRate dataRate,
                                 CanFdSettings_t.CanFdBusSettingsMode_t settings)
            {
                canFd.BusName = busName;
                canFd.IsCanFdEnabled = settings.IsEnabled;
                canFd.BaudRate = baudRate;
                canFd.DataRate = dataRate;
                canFd.IsBusLoggingEnabled = settings.IsLoggingEnabled;
                canFd.IsTerminationEnabled = settings.IsTerminationEnabled;
            }

            // VBoxCan's bit timing is built from the Vci1 BTR0/BTR1 register pair, with a fixed
            // 500 as the third argument.
            VBoxCan.BitTimingSetting = new BitTimingSetting(_model.eeprom.CanBusSettings.Vci1BaudRate.Btr0,
                _model.eeprom.CanBusSettings.Vci1BaudRate.Btr1, 500);
            // Termination is restored only for non-ADAS units. Any exception from reading or
            // converting the old termination format leaves termination at None instead of aborting
            // the restore.
            if (!IsAdasUnit)
            {
                try
                {
                    VBoxCan.ActiveTermination = (CanTermination)_model.eeprom.CanBusSettings.OldTerminationFormat;
                }
                catch
                {
                    VBoxCan.ActiveTermination = CanTermination.None;
                }
            }

            // Only 50, 20, 10, 5 and 1 Hz are matched explicitly. Any other stored value falls
            // back to Hz_100, whether it is 100, 0 or something unexpected such as 25.
            if (_model.eeprom.CanBusSettings.UpdateRateHz == 50) VBoxCan.UpdateRateHz = LogRate.Hz_50;
            else if (_model.eeprom.CanBusSettings.UpdateRateHz == 20) VBoxCan.UpdateRateHz = LogRate.Hz_20;
            else if (_model.eeprom.CanBusSettings.UpdateRateHz == 10) VBoxCan.UpdateRateHz = LogRate.Hz_10;
            else if (_model.eeprom.CanBusSettings.UpdateRateHz == 5) VBoxCan.UpdateRateHz = LogRate.Hz_5;
            else if (_model.eeprom.CanBusSettings.UpdateRateHz == 1) VBoxCan.UpdateRateHz = LogRate.Hz_1;
            else VBoxCan.UpdateRateHz = LogRate.Hz_100;

            // The orientation is narrowed to a byte before lookup and, like termination, is
            // skipped on ADAS units.
            if (!IsAdasUnit) VBoxCan.CanBusConfiguration = GetCanBusConfig((byte) _model.eeprom.CanBusSettings.Orientation);
            // Any non-zero stabilised-output value enables the CAN delay.
            VBoxCan.IsCanDelayEnabled = _model.eeprom.CanBusSettings.StablilisedOutput != 0;

            // Hub ports are updated only when this view model implements ICanHubV2 and the hub has
            // a serial number and at least one port. The mapping is Vci1 from Can1, Vci2 from
            // Can2, Vci3 from the stored Vci1 settings and Vci4 from the stored Vci2 settings.
            if (this is ICanHubV2 canHub && canHub.CanHub?.SerialNumber != null && canHub.CanHub?.Ports?.Count > 0)
            {
                canHub.CanHub?.UpdatePortFromRsfSettings(CanPortType.Vci1, _model.eeprom.CanBusSettings.Can1Settings,
                                                         (_model.eeprom.CanBusSettings.Can1BaudRate.Btr0,
                                                          _model.eeprom.CanBusSettings.Can1BaudRate.Btr1));
                canHub.CanHub?.UpdatePortFromRsfSettings(CanPortType.Vci2, _model.eeprom.CanBusSettings.Can2Settings,
                                                         (_model.eeprom.CanBusSettings.Can2BaudRate.Btr0,
                                                          _model.eeprom.CanBusSettings.Can2BaudRate.Btr1));
                canHub.CanHub?.UpdatePortFromRsfSettings(CanPortType.Vci3, _model.eeprom.CanBusSettings.Vci1Settings,
                                                         (_model.eeprom.CanBusSettings.Vci1BaudRate.Btr0,
                                                          _model.eeprom.CanBusSettings.Vci1BaudRate.Btr1));
                canHub.CanHub?.UpdatePortFromRsfSettings(CanPortType.Vci4, _model.eeprom.CanBusSettings.Vci2Settings,
                                                         (_model.eeprom.CanBusSettings.Vci2BaudRate.Btr0,
                                                          _model.eeprom.CanBusSettings.Vci2BaudRate.Btr1));
            }

            // Each output's identifier, extended flag and in-use flag are replaced by the stored
            // entry that GetCanid_t returns for that output's default identifier.
            foreach (var output in VBoxCan.Output)
            {
                var canIdSettings = GetCanid_t(Convert.ToInt32(output.DefaultIdentifier));
                output.Identifier = canIdSettings.Id;
                output.IsExtended = canIdSettings.Extended;
                output.IsInUse = canIdSettings.Enabled;
            }

            // Every plain CanPort takes the Vci1 baud rate and termination, whichever port it is.
            // CAN FD ports are matched by port type, and ports of any other type are left
            // unchanged.
            foreach (var canPort in CanPorts)
            {
                switch (canPort)
                {
                    case CanPort can:
                        // Converts the stored BTR0/BTR1 pair into a bit timing for this port's
                        // chip and clock rate.
                        can.BitTimingSetting = CanBaudRateCalculator.GetBaudRateKhz(
                            can.CanChip, can.ClockRateMHz,
                            _model.eeprom.CanBusSettings.Vci1BaudRate.Btr0,
                            _model.eeprom.CanBusSettings.Vci1BaudRate.Btr1);
                        can.IsTerminationEnabled = _model.eeprom.CanBusSettings.Vci1Settings.TerminationEnabled;
                        can.UpdateRateHz = GetCanPortUpdateRate(_model.eeprom.CanBusSettings.UpdateRateHz);
                        break;
                    case CanFdPort canFd:
                        // CAN FD ports of a type other than CanFd1 or CanFd2 keep their current
                        // settings.
                        switch (canFd.PortType)
                        {
                            case CanPortType.CanFd1:
                                UpdateCanFdPort(canFd, _model.eeprom.CanFdSettings.CanFd1BusName,
                                                (DefaultBaudRate)_model.eeprom.CanFdSettings.CanFd1BaudRate,
                                                (DefaultBaudRate)_model.eeprom.CanFdSettings.CanFd1DataRate,
                                                _model.eeprom.CanFdSettings.CanFd1Settings);
                                break;
                            case CanPortType.CanFd2:
                                UpdateCanFdPort(canFd, _model.eeprom.CanFdSettings.CanFd2BusName,
                                                (DefaultBaudRate)_model.eeprom.CanFdSettings.CanFd2BaudRate,
                                                (DefaultBaudRate)_model.eeprom.CanFdSettings.CanFd2DataRate,
                                                _model.eeprom.CanFdSettings.CanFd2Settings);
                                break;
                        }

                        break;
                }
            }

            RaisePropertyChanged(nameof(CanPorts));
        }

        /// <summary>
        /// Clears the current selection first, so entries from a previous configuration do not
        /// survive. A disabled stored entry becomes a (0, false, null, null) placeholder, which
        /// keeps the array the same length and order as the stored pass-through list.
        /// </summary>
        private void RecreateCanPassThrough()
        {
            CanPassThrough.DeselectAll.Execute(null);
            CanPassThrough.SetChannels(
                _model.eeprom.CanPassThrough.Select(cp => cp.CanId.Enabled
                                                        ? (cp.CanId.IdIncludingXtd, true,
                                                           AvailableChannel.GetAvailableChannelFromChannelInfo_t(
                                                               AvailableChannels, cp.Channel[0]),
                                                           AvailableChannel.GetAvailableChannelFromChannelInfo_t(
                                                               AvailableChannels, cp.Channel[1]))
                                                        : (0u, false, null, null)).ToArray());
        }

        /// <summary>
        /// Restores the first frequency output, the first level output and every analogue output
        /// from the stored digital output settings.
        /// </summary>
        private void RecreateOutputConfigure()
        {
            // Stored speeds are scaled by 100 and truncated to ushort. For example, 12.345 becomes
            // 1234.
            OutputConfigure.FrequencySettings[0].LoadFromSettings(_model.eeprom.DigitalOutput.Frequency.Constant1,
                _model.eeprom.DigitalOutput.Frequency.Constant2,
                (ushort)(_model.eeprom.DigitalOutput.Frequency.MinSpeed * 100),
                (ushort)(_model.eeprom.DigitalOutput.Frequency.MaxSpeed * 100));

            var outputChannelHyterisis = _model.eeprom.DigitalOutput.Pulse.Hysteresis;
            var outputChannelTriggerValue = _model.eeprom.DigitalOutput.Pulse.TriggerValue;
            // Keeps bits 1 and 2 of the status flags as the condition code. For example, flags
            // 0b0101 mask to 0b0100, which shifts to 2.
            var outputChannelCondition =
                ((ushort) _model.eeprom.DigitalOutput.Pulse.StatusFlags & 0b0110) >> 1;

            OutputConfigure.LevelSettings[0].Channel = AvailableChannel.GetAvailableChannelFromChannelInfo_t(
                AvailableChannels, _model.eeprom.DigitalOutput.Pulse.Channel);
            OutputConfigure.LevelSettings[0].Hysteresis = outputChannelHyterisis;
            OutputConfigure.LevelSettings[0].TriggerValue = outputChannelTriggerValue;
            // A condition code with no matching enum member falls back to Off instead of holding
            // an undefined enum value.
            OutputConfigure.LevelSettings[0].Condition = (OutputConfigureLevelSettingsCondition)
                (Enum.IsDefined(typeof(OutputConfigureLevelSettingsCondition), outputChannelCondition)
                     ? outputChannelCondition
                     : (int)OutputConfigureLevelSettingsCondition.Off);

            // Resolves one channel per stored analogue entry before the settings loop, which
            // assigns them afterwards.
            var analogueChannels = new AvailableChannel[_model.eeprom.DigitalOutput.Analogue.Length];
            for (var i = 0; i < analogueChannels.Length; i++)
            {
                analogueChannels[i] = AvailableChannel.GetAvailableChannelFromChannelInfo_t(
                    AvailableChannels, _model.eeprom.DigitalOutput.Analogue[i].Channel);
            }

            // The loop is bounded by AnalogueSettings, but it indexes the stored Analogue array
            // and analogueChannels with the same i, so the stored array must have at least as many
            // entries.
            for (var i = 0; i < OutputConfigure.AnalogueSettings.Length; i++)
            {
                // ChannelNumber is the resolved channel's Index only when the channel belongs to
                // the main input module. Any other module gets byte.MaxValue (255).
                var settings = new VBox3AnalogueOutputDefinition
                {
                    Scale = _model.eeprom.DigitalOutput.Analogue[i].Scale,
                    Offset = _model.eeprom.DigitalOutput.Analogue[i].Offset,
                    TestValue = _model.eeprom.DigitalOutput.Analogue[i].TestValue,
                    ChannelNumber = _model.eeprom.DigitalOutput.Analogue[i].Channel.ModuleId ==
                        MelmevoDataFile.VbbFile.RecordId.MainInputModule
                                        ? AvailableChannel.GetAvailableChannelFromChannelInfo_t(
                                            AvailableChannels,
                                            _model.eeprom.DigitalOutput.Analogue[i].Channel).Index
                                        : byte.MaxValue
                };
                OutputConfigure.AnalogueSettings[i].LoadFromSettings(settings);
                // Channel is assigned after LoadFromSettings, so the resolved channel is the value
                // that remains.
                OutputConfigure.AnalogueSettings[i].Channel = analogueChannels[i];
            }
        }

        /// <summary>
        /// Rebuilds the ADAS reference point, smoothing thresholds, vehicle shape, targets,
        /// signposts, lane lines, CAN outputs and mode from the stored ADAS settings. The reference
        /// must be set before the lane lines, which are built from it.
        /// </summary>
        private void RecreateAdas((RsfExtraData, object)? adasLineData)
        {
            ((IAdasV2)this).Reference = new GEODETICpoint_t
            {
                LatRad = _model.eeprom.AdasSettings.Reference.LatRad,
                LngRad = _model.eeprom.AdasSettings.Reference.LngRad,
                Alt = _model.eeprom.AdasSettings.Reference.Alt
            };
            Adas.SpeedThreshold = _model.eeprom.AdasSettings.SmoothingSpeedThreshold;
            Adas.SmoothingDistance = _model.eeprom.AdasSettings.SmoothingDistanceThreshold;
            Adas.SubjectVehicle.Initialize(
                _model.eeprom.AdasSettings.SubjectVehicleShape,
                _model.eeprom.AdasSettings.SubjectContactPoint);
            Adas.VBoxTargets.Initialize(_model.eeprom.AdasSettings);
            Adas.StaticTargets.Initialize(_model.eeprom.AdasSettings.Reference,
                                          _model.eeprom.AdasSettings.StaticTarget);
            Adas.SignPosts.Initialize(
                _model.eeprom.AdasSettings.Reference, _model.eeprom.AdasSettings.SignpostSettings,
                _model.eeprom.AdasSettings.Signposts);

            // Lines stay null when there is no extra data or when its second item is not the
            // expected lane list. In that case LineSettings is initialised with null.
            List<(byte[], LaneDefinition.LaneTypeIndicator, int)> lines = null;
            if (adasLineData != null && adasLineData.Value.Item2 is List<(byte[], LaneDefinition.LaneTypeIndicator, int)> v) lines = v;
            Adas.LineSettings.Initialize(((IAdasV2)this).Reference.ToGeodetic(), lines);

            // Applies the same stored identifier lookup as for the VBoxCan outputs to every ADAS
            // CAN output.
            foreach (var output in Adas.AllCanOutput)
            {
                var canIdSettings = GetCanid_t(Convert.ToInt32(output.DefaultIdentifier));
                output.Identifier = canIdSettings.Id;
                output.IsExtended = canIdSettings.Extended;
                output.IsInUse = canIdSettings.Enabled;
            }

            // The mode is resolved last, from the stored mode value and the target mode settings.
            Adas.CurrentAdasModeNewFormat = Adas.InitializeCurrentMode(_model.eeprom.AdasSettings.Mode.Value, Adas.TargetModeSettings);
        }

        private void RecreateRobotConfig() => CheckInitalRobotSettings();

        /// <summary>
        /// Returns true when there is no module data or its second item is not the expected list,
        /// because there is then nothing to restore. Otherwise external channels are disabled, then
        /// internal, external and CAN input modules are restored in that order, stopping at the
        /// first false.
        /// </summary>
        private bool RecreateModules((RsfExtraData, object)? modulesData,
            ref string errorMessage, ref string externalModuleInformation)
        {
            // The first byte of each moduleId is treated as the RecordId throughout the module
            // steps.
            if (!(modulesData?.Item2 is List<(byte[] moduleId, List<byte[]> channels)> rsfModules)) return true;
            return DisableExternalChannels()
                && RecreateInternalModules(rsfModules, ref errorMessage)
                && RecreateExternalModules(rsfModules, ref errorMessage, ref externalModuleInformation)
                && RecreateCanInputModules(rsfModules, ref errorMessage, ref externalModuleInformation);
        }

        /// <summary>
        /// Switches off serial output, CAN output and logging for every channel of each external
        /// module that has channels. Modules with a null or empty list are skipped. It always
        /// returns true, so the chain continues.
        /// </summary>
        private bool DisableExternalChannels()
        {
            Modules.Where(m => m.VbbId.IsExternalModule() && m.Channels?.Count > 0)
                   .ForEach(m =>
                    {
                        m.Channels.ForEach(c =>
                        {
                            c.IsBeingSentOverSerial = false;
                            c.IsBeingSentOverCan = false;
                            c.IsBeingLogged = false;
                        });
                    });

            return true;
        }

        /// <summary>
        /// Restores channel lists for stored modules that are neither external nor CAN input, since
        /// those types are handled by later steps.
        /// </summary>
        private bool RecreateInternalModules(List<(byte[] moduleId, List<byte[]> channels)> rsfModules,
                                             ref string errorMsg)
        {
            // Broadcasts RecordId.Unknown on the "ModuleChannelsUpdated" token through the default
            // messenger before any channels are restored.
            Messenger.Default.Send(RecordId.Unknown, "ModuleChannelsUpdated");

            var mayContinue = true;
            foreach (var module in rsfModules.Where(
                m => !((RecordId)m.moduleId[0]).IsExternalModule() && (RecordId)m.moduleId[0] != RecordId.CanInput))
            {
                // Stops at the first module whose channel update fails. The method then returns
                // false, which also ends the RecreateModules chain.
                if (!mayContinue)
                {
                    break;
                }

                switch ((RecordId)module.moduleId[0])
                {
                    case RecordId.Imu:
                    case RecordId.SensorInputModule:
                        // The IMU and sensor input entries are matched against Modules by
                        // comparing the VbbId's integer value with the stored first byte.
                        var foundModule = Modules.FirstOrDefault(m => (int)m.VbbId == module.moduleId[0]);
                        // An IMU or sensor input entry is restored only when the matching module
                        // exists, is an IMU or sensor input module and was found; otherwise it is
                        // skipped without error.
                        if (foundModule == null || (foundModule.VbbId != RecordId.Imu && foundModule.VbbId != RecordId.SensorInputModule) || foundModule.NotFound) continue;
                        // Passes the whole stored module list together with the record id, so the
                        // matching entry is picked by SetChannelInformation.
                        mayContinue = SetChannelInformation(rsfModules, (RecordId)module.moduleId[0], ChannelRequests.Reset, ref errorMsg);
                        break;
                    default:
                        // Indicator light channels are requested with LogBitsLength20 added to
                        // Reset, while every other internal module uses Reset alone.
                        if ((RecordId)module.moduleId[0] == RecordId.IndicatorLights) mayContinue = SetChannelInformation(rsfModules, (RecordId)module.moduleId[0], ChannelRequests.Reset | ChannelRequests.LogBitsLength20, ref errorMsg);
                        else mayContinue = SetChannelInformation(rsfModules, (RecordId)module.moduleId[0], ChannelRequests.Reset, ref errorMsg);
                        break;
                }
            }

            return mayContinue;
        }

        /// <summary>
        /// Collects, per external RecordId, the stored channels to send. It first fills the
        /// dictionary from exactly matching external modules, then from modules with the same unit
        /// type but a different serial number. A check of whether every stored external module was
        /// configured writes its findings to externalModuleInfo.
        /// </summary>
        private bool RecreateExternalModules(
            List<(byte[] moduleId, List<byte[]> channels)> rsfModules, ref string errorMsg, ref string externalModuleInfo)
        {
            var channelsToSendToUnit = new Dictionary<RecordId, (byte[], List<byte[]>)>();

            CheckFileSettingsForMatchingExternalModule(rsfModules, channelsToSendToUnit);

            CheckFileSettingsForMatchingUnitTypeAndDifferentSerialNumber(rsfModules, channelsToSendToUnit);

            CheckAllModulesHaveBeenConfigured(
                rsfModules.Where(m => ((RecordId)m.moduleId[0]).IsExternalModule()).ToList(), channelsToSendToUnit, ref externalModuleInfo);

            var noIssues = true;
            // Unlike the internal loop, every external entry is sent even after a failure. Any
            // single failure makes the method return false.
            foreach (var item in channelsToSendToUnit.Where(c => c.Key.IsExternalModule()))
            {
                // Each stored channel is converted with CreateApiChannel and sent through the port
                // API with Reset and LogBitsLength20. Only the success flag of the result is used.
                if (!Port.Api.SetChannelInformation(
                    item.Key,
                    item.Value.Item2.Select(i => CreateApiChannel(item.Key, i)).ToList(),
                    ChannelRequests.Reset | ChannelRequests.LogBitsLength20).success)
                    noIssues = false;
            }

            return noIssues;
        }
    }
}
