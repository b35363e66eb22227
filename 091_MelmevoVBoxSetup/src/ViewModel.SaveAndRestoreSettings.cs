/*
 * Saves the unit's EEPROM settings plus extra data (lane lines and module configuration) to a
 * settings file, keeps a rotated backup copy, checks whether a loaded file's external-module setup
 * fits the current hardware, and rebuilds the view-model properties from loaded EEPROM data. A
 * save first pushes modified settings to the unit and finishes through an event handler;
 * unmodified settings are written straight to the file. Loading goes through RecreateProperties,
 * which raises the loading flags, rebuilds the model from the file bytes, runs each Recreate step
 * against the shared _model.eeprom, then restores the original EEPROM snapshot and issues the
 * write to the unit. Recent-file history is updated through messenger messages once a save reports
 * success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.Win;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using static Melmevo.VBox.Setup.Eeprom.VBox4;
using Melmevo.VBox.Setup.Properties;
using static Melmevo.FileRoutines.MelmevoSettingsFiles;
using EepromDefinition = Melmevo.VBox.Setup.Eeprom.VBox4.EepromDefinition;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;
using Melmevo.Comms.SerialCommands.V2;
using Melmevo.Comms.SerialCommands.V2.Cass;
using Melmevo.Comms.SerialCommands.V2.Cass.Augmentation;
using Melmevo.Comms.SerialCommands.V2.Cass.BaseModuleSettings;
using Melmevo.Comms.SerialCommands.V2.Cass.Common;
using Melmevo.Comms.SerialCommands.V2.Cass.LoggerSettings;
using Melmevo.Comms.SerialCommands.V2.Cass.TelemetrySettings;
using Melmevo.VBox.Setup.Formatters;
using Melmevo.Comms.SerialCommands.V2.Cass.NonVolatileMemory;
using Melmevo.Utilities.Win;
using Melmevo.Comms.SerialCommands.V2.Modbus;
using Melmevo.Comms.SerialCommands.V2.Cass.RealtimeClock;
using Melmevo.VBox.Setup.Eeprom.TelemetrySettings.Can;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, IAdasV2, ICurrentUniversalLeapSeconds, IDebugMode, IElevationMask, IGetRevisions,
        IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IMediaApi, IOutputConfigure, ISupportsPitchRollCalibration, IRealTimeClock,
        IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IVBoxApi,
        IVehicleDataBase, ISupportsReadOnlyModules, ISupportsReloadEepromV2, IWheelSpeedInput
    {
        #region Public methods

        /// <inheritdoc />
        protected override void ExecuteSaveSettings(object param)
        {
            // Get file name from user.
            string saveFilename = Melmevo.FileRoutines.Win.MelmevoSettingsFiles.GetSaveFileName();

            // Save the unit settings if not empty.
            if (!string.IsNullOrEmpty(saveFilename))
            {
                // Any pending edit in the unit settings, ADAS settings or robot settings means the
                // file must not be written from the current EEPROM bytes alone.
                bool modified = IsChanged || Adas.IsModified || Robot.HasChanged;
                if (modified)
                {
                    // The settings have been modified but IDataErrorInfo is not being used for data entry.
                    // Send the settings to the unit before saving the modified settings.
                    OnEepromSettingsUpdated += Module_OnEepromUpdatedForRsfSave;
                    WriteEepromSettingsToUnit.Execute(new Tuple<string, Action<RcfFileEventArgs>>(saveFilename, null));
                }
                else
                {
                    // Save the settings to the Melmevo settings file.
                    OnSettingsSaved(Save(saveFilename, UnitType, SubType, Version, SerialNumber,
                        GetEepromDataAsByteList().ToArray(), GetExtraData()));
                }
            }
        }

        /// <summary>
        /// Collects the non-EEPROM data stored alongside the settings: lane configuration when at
        /// least one line exists, then the module configuration entry.
        /// </summary>
        private List<(RsfExtraData id, object data)> GetExtraData()
        {
            List<(RsfExtraData, object)> ns = new List<(RsfExtraData, object)>();

            if (Adas.LineSettings.Lines.Count > 0)
            {
                // Each line is stored as its byte form together with its lane type and expected
                // start point; the capacity is preset to the number of lines.
                var lineData = new List<(List<byte> Bytes, LaneDefinition.LaneTypeIndicator LaneType, int ExpectedStartPoint)>(Adas.LineSettings.Lines.Count);
                Adas.LineSettings.Lines.ForEach(l => lineData.Add((Adas.LineSettings.GetLineAsBytes(l), l.LaneDetails.LaneType, l.LaneDetails.ExpectedStartPoint)));
                ns.Add((RsfExtraData.LaneConfiguration, lineData));
            }

            // The module entry is added whether or not any lane data was added.
            ns.Add(GetModulesAsBytes());

            return ns.Count > 0 ? ns : null;
        }

        /// <summary>
        /// Forwards to the base handler, then adds the file to the recent-file history only on a
        /// successful save that was not an ADAS-only save.
        /// </summary>
        protected override void OnSettingsSaved(RcfFileEventArgs args)
        {
            base.OnSettingsSaved(args);
            // If args satisfies the condition below and lane settings are not saved only, -
            // - update recently saved settings file list in History.
            if (args.Status == RcfFileStatus.SuccessFileSaved && !args.SaveAdasSettingsOnly)
            {
                Messenger.Default.Send(new UpdateRecentFileListMessage(args.TheFile.FullName));
            }
        }
        /// <summary>
        /// Overload for results given as a success flag (Item1) and the saved file path (Item2);
        /// history is updated only when the flag is true.
        /// </summary>
        protected override void OnSettingsSaved(Tuple<bool, string> args)
        {
            base.OnSettingsSaved(args);
            if (args.Item1)
            {
                Messenger.Default.Send(new UpdateRecentFileListMessage(args.Item2));
            }
        }
        #region IVBoxFileModule Members

        /// <summary>
        /// Restoring needs an idle module and an existing backup file.
        /// </summary>
        private bool CanRestoreFromBackUp(object parameter) => !IsBusy && File.Exists(BackupFileName);

        /// <summary>
        /// Rotates the existing backup to a .TMP copy and writes a fresh backup from the current
        /// EEPROM bytes and extra data; any exception is swallowed, so a failed backup never
        /// interrupts the caller.
        /// </summary>
        private void CreateBackUpSettingsFile(string folderName, int serialNumber)
        {
            try
            {
                // Creates the backup folder on first use.
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }

                // For example a backup ending in .rsf is moved to the same name ending in .TMP, so
                // the previous backup survives if the new save fails.
                if (File.Exists(BackupFileName))
                {
                    // File.Move throws when the destination exists, so any older .TMP copy is
                    // deleted first.
                    if (File.Exists(Path.ChangeExtension(BackupFileName, "TMP")))
                    {
                        File.Delete(Path.ChangeExtension(BackupFileName, "TMP"));
                    }
                    File.Move(BackupFileName, Path.ChangeExtension(BackupFileName, "TMP"));
                }
                Save(BackupFileName, UnitType, SubType, Version, SerialNumber, GetEepromDataAsByteList().ToArray(),
                    GetExtraData());
            }
            catch (Exception)
            {
            }
            // Raised even when the backup failed, so bindings re-check the backup file and the
            // restore command state.
            RaisePropertyChanged("BackupFileName");
        }
        private void ExecuteRestoreFromBackUp(object parameter)
        {
            // Guard is checked again because the command may be invoked directly without its
            // CanExecute having been evaluated.
            if (CanRestoreFromBackUp(null))
            {
                ExecuteLoadSettings(BackupFileName);
            }
        }

        /// <summary>
        /// Decides whether a settings file's module data can be loaded on the current setup; error
        /// stays null unless a specific reason is found, and the caller gets false with that
        /// message.
        /// </summary>
        private bool IsRsfCompatibleWithCurrentSetup(byte[] fileData, (RsfExtraData dataId, object data)? modulesData, out string error)
        {
            error = null;
            // Keeps only external modules, judged by the record id in the first byte of each
            // module's info; missing or differently typed module data gives an empty list.
            List<(byte[] ModuleInfo, List<byte[]> moduleChannels)> list = modulesData.HasValue && modulesData.Value.data is List < (byte[] ModuleInfo, List<byte[]> moduleChannels)>
                ? (modulesData.Value.data as List < (byte[] ModuleInfo, List<byte[]> moduleChannels)>).Where(m => ((RecordId)m.ModuleInfo[0]).IsExternalModule()).ToList()
                : new List<(byte[] ModuleInfo, List<byte[]> moduleChannels)>();
            // A file with no external modules is valid straight away; otherwise validity is
            // decided by the checks below.
            bool valid = list.Count == 0;

            // Looks for the module whose unit type is 100; when none matches, FirstOrDefault
            // yields the (null, null) tuple, which the later Equals checks treat as no such
            // module.
            var canHubSettings = list.DefaultIfEmpty((null, null)).FirstOrDefault(m => GetUnitTypeFromModuleInfo(m.ModuleInfo) == 100);
            // Rejects the file when a hub with a serial number is present, the file carries
            // settings for the type-100 module, and the CAN bus config derived from the file's
            // EEPROM orientation byte is 255.
            if (this is ICanHubV2 canHubModule && canHubModule.CanHub?.SerialNumber != null && !canHubSettings.Equals((null, null)) &&
                (int)GetCanBusConfig((byte)((EepromDefinition)StructureFunctions.Create(fileData, typeof(EepromDefinition))).CanBusSettings.Orientation) == 255)
            {
                error = BaseModulesResources.ConfigurationInvalidForCanHub + Environment.NewLine +
                        BaseModulesResources.UnableToLoadConfigurationFile;
                valid = false;
            }

            // Reached only when external modules exist and no error was set; since the list is
            // non-empty, modulesData is known to have a value here.
            if (!valid && string.IsNullOrEmpty(error))
            {
                // A connected hub with a serial number can host the file's external modules.
                if (this is ICanHubV2 hubModule && hubModule.CanHub?.SerialNumber != null)
                {
                    valid = true;
                }
                else if (!canHubSettings.Equals((null, null)))
                {
                    // Settings for the type-100 module in the file are also accepted.
                    valid = true;
                }
                else
                {
                    // Uses the full module list, not only the external ones, for the channel
                    // count.
                    List<(byte[] ModuleInfo, List<byte[]> moduleChannels)> modules = (List<(byte[] ModuleInfo, List<byte[]> moduleChannels)>)modulesData.Value.data;
                    // Counts every channel whose IsBeingSentOverCan is true or null; the limit is
                    // expressed in channel pairs, so it is doubled before comparing with the
                    // single-channel count.
                    valid = modules.Sum(module => module.moduleChannels.Select(c => VBoxApiChannelBase.FromRsfSettingsObject((RecordId)module.ModuleInfo[0], c)).Sum(x => x.IsBeingSentOverCan != false ? 1 : 0)) <= MaximumNumberOfChannelPairsThatCanBeSentToDsp03 * 2;
                    if (valid)
                    {
                        // Checks whether the module with record id 10 logs any channel.
                        var (ModuleInfo, moduleChannels) = modules.DefaultIfEmpty((null, null)).FirstOrDefault(m => m.ModuleInfo[0] == 10);
                        if (ModuleInfo != null && moduleChannels.Select(c => VBoxApiChannelBase.FromRsfSettingsObject((RecordId)ModuleInfo[0], c)).Any(x => x.IsBeingLogged))
                        {
                            // If so, a logging VBoxCanHub module in the file cannot be served
                            // without a detected hub, so the file is rejected with that message.
                            var canHubModule1 = list.DefaultIfEmpty((null, null)).FirstOrDefault(m => m.ModuleInfo[0] == (int)RecordId.VBoxCanHub);
                            if (canHubModule1.ModuleInfo != null && canHubModule1.moduleChannels.Select(c => VBoxApiChannelBase.FromRsfSettingsObject((RecordId)canHubModule1.ModuleInfo[0], c)).Any(x => x.IsBeingLogged))
                            {
                                valid = false;
                                error = BaseModulesResources.CanHubNotDetected + Environment.NewLine +
                                        BaseModulesResources.UnableToLoadConfigurationFile;
                            }
                        }
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Rebuilds all view-model settings from loaded file data and sends them to the unit; each
        /// Recreate step reads _model.eeprom, so CreateModel must run first.
        /// </summary>
        private void RecreateProperties(string fileName, byte[] fileData, List<(RsfExtraData dataId, object data)> extraData)
        {
            string strFilnameAsBreadCrumTrail = string.Empty;
            string strModuleName = string.Empty;
            // The message starts with the file name; module names collected during module
            // recreation are appended below it.
            StringBuilder errorMessage = new StringBuilder().AppendLine(fileName);

            // These flags are set before any Recreate step and cleared only after the write
            // command has been issued.
            IsLoadingSettings = true;
            PreventAutoUpdateOfSettingsToUnit = true;
            KalmanFilter.LoadingRcfData = true;

            // Need this to prevent preview calculations happening on settings being loaded.
            var storeOriginalEepromBeforeLoad = GetOriginalEeprom();
            // Need to call this to create model dynamically.
            CreateModel(fileData);

            // Steps run in a fixed order, ending with modules, which also report the module names
            // used in the message.
            RecreateGps();
            RecreateDualAntenna();
            RecreateEthernet();
            RecreateLogging();
            RecreateWheelsSpeeds();
            RecreateCan();
            RecreateCanPassThrough();
            RecreateOutputConfigure();
            // Lane data and module data are taken from the extra data by their ids; either may be
            // absent from the file.
            RecreateAdas(Melmevo.FileRoutines.MelmevoSettingsFiles.GetExtraData(extraData, RsfExtraData.LaneConfiguration));
            RecreateKalmanFilter();
            RecreateRobotConfig();
            RecreateModules(Melmevo.FileRoutines.MelmevoSettingsFiles.GetExtraData(extraData, RsfExtraData.ModuleConfiguration), ref strFilnameAsBreadCrumTrail, ref strModuleName);

            // A non-empty module name is separated from the file name by a blank line.
            if (strModuleName.Length > 0)
            {
                errorMessage.AppendLine().AppendLine(strModuleName);
            }
            // Puts back the EEPROM snapshot taken before CreateModel so the original is the
            // pre-load state while the loaded settings are written.
            SetOriginalEeprom(storeOriginalEepromBeforeLoad);
            // The write is given the file name and the message text built above.
            WriteEepromSettingsToUnit.Execute(new Tuple<string, string>(fileName, errorMessage.ToString()));
            KalmanFilter.LoadingRcfData = false;
            PreventAutoUpdateOfSettingsToUnit = false;
            IsLoadingSettings = false;

            // CAN bus usage is recalculated once all settings are back in place and the flags are
            // cleared.
            UpdateCanBusUsage();
        }

        /// <summary>
        /// Values not defined in their enums are ignored, leaving the current optimisation and baud
        /// rate unchanged.
        /// </summary>
        private void RecreateGps()
        {
            // Only update optimisation mode if a valid value.
            if (Enum.IsDefined(typeof(GpsOptimisation), Convert.ToInt32(_model.eeprom.GnssSettings.DynamicMode)))
            {
                Gps.Optimisation = (GpsOptimisation)Convert.ToInt32(_model.eeprom.GnssSettings.DynamicMode);
            }
            Gps.Dgps.Mode = GetDgpsMode();
            if (Enum.IsDefined(typeof(DgpsBaudRate), Convert.ToInt32(_model.eeprom.GnssSettings.DgnssBaudRate)))
            {
                Gps.Dgps.BaudRate = (DgpsBaudRate)Convert.ToInt32(_model.eeprom.GnssSettings.DgnssBaudRate);
            }
        }
        private void RecreateDualAntenna()
        {
            // Only units reporting dual antenna support get these values; for any other result the
            // dual antenna settings are left untouched.
            if (IsDualAntenna == true)
            {
                DualAntenna.IsEnabled = Convert.ToSingle(_model.eeprom.DantConfig.Enabled) != 0;
                // An orientation value of 0 means left to right; any other value means right to
                // left.
                DualAntenna.Orientation = Convert.ToSingle(_model.eeprom.DantConfig.Orientation) == 0
                    ? OrientationMode.LeftToRight
                    : OrientationMode.RightToLeft;
                DualAntenna.TrueHeadingAlignment = Convert.ToSingle(_model.eeprom.DantConfig.Alignment);
                DualAntenna.PitchRollLevel = Convert.ToSingle(_model.eeprom.DantConfig.Level);
                DualAntenna.SetCalibrationData = DualAntennaSetCalibrationData;

                object settings = DualAntenna as DualAntennaSettings;
                // Preview commands are set on the UI thread and the call waits for them to finish.
                UiDispatcher.Invoke(() =>
                {
                    DualAntenna.SetPreviewCommands((DualAntennaSettings)settings);
                });
            }
        }
        private void RecreateEthernet()
        {
            // Units without Ethernet settings skip this step.
            if (Ethernet != null)
            {
                Ethernet.MelmevoUnitIpAddress = (uint)_model.eeprom.EthernetSettings.MelmevoUnitIP;
                Ethernet.Subnet = (uint)_model.eeprom.EthernetSettings.Subnet;
                Ethernet.DestinationIpAddress = (uint)_model.eeprom.EthernetSettings.DestinationIP;
                Ethernet.DestinationPort = (uint)_model.eeprom.EthernetSettings.DestinationPort;
                Ethernet.Mode = _model.eeprom.EthernetSettings.Mode;
            }
        }
        private void RecreateLogging()
        {
            LogOptions.LogRate = GetLogRate();
            LogOptions.SerialOutputRate = (SerialOutputRate)_model.eeprom.TelemetrySettings.Rs232.OutputRate;
            // The stored delay is divided by 5 to get the enum value, so for example 17 gives 3; a
            // value that is not defined falls back to three seconds.
            LogOptions.StopLogDelay = Enum.IsDefined(typeof(StopLogDelay), (int)(_model.eeprom.LoggerSettings.PostTriggerDelay / 5))
              ? (StopLogDelay)(_model.eeprom.LoggerSettings.PostTriggerDelay / 5)
              : StopLogDelay.Seconds3;
            LogOptions.ConfigureLogOptions(GetAdvancedLogConditions());
            // Any non-zero Adc500Hz value turns high-speed logging on.
            LogOptions.HighSpeedLogging.IsActive = _model.eeprom.Adc500Hz != 0;
        }
        /// <summary>
        /// Loads IMU integration state and the three lever arms (antenna to IMU, IMU to reference
        /// point, UWB to IMU) from the EEPROM.
        /// </summary>
        private void RecreateKalmanFilter()
        {
            var antennaToImu = (x: _model.eeprom.ImuIntegrationSettings.Ant2Imu.X, y: _model.eeprom.ImuIntegrationSettings.Ant2Imu.Y, z: _model.eeprom.ImuIntegrationSettings.Ant2Imu.Z);
            var roofMountLeverArm = (x: _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.X, y: _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Y, z: _model.eeprom.ImuIntegrationSettings.Imu2Selpnt.Z);
            var vipsLeverArm = (x: _model.eeprom.ImuIntegrationSettings.Uwb2Imu.X, y: _model.eeprom.ImuIntegrationSettings.Uwb2Imu.Y, z: _model.eeprom.ImuIntegrationSettings.Uwb2Imu.Z);
            KalmanFilter.IsImuInUse = Convert.ToSingle(_model.eeprom.ImuIntegrationSettings.Enabled) != 0;
            KalmanFilter.RoofMountOptions.IsInUse = Convert.ToSingle(_model.eeprom.ImuIntegrationSettings.RoofMount) != 0;

            // Bit 0 of the status bits selects low-dynamics mode, read only on non-ADAS units.
            if (!IsAdasUnit)
            {
                KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode =
                  ((int)_model.eeprom.ImuIntegrationSettings.StatusBits & 1) == 1;
            }

            // Offsets are applied on the UI thread; each is passed with its y value before x, then
            // z.
            UiDispatcher.Invoke(() =>
            {
                KalmanFilter.ImuLeverArmCorrection.SetOffsetValue(antennaToImu.y, antennaToImu.x, antennaToImu.z);
                KalmanFilter.RoofMountOptions.LeverArmOffset.SetOffsetValue(roofMountLeverArm.y, roofMountLeverArm.x, roofMountLeverArm.z);
                KalmanFilter.UwbToImuOffset.SetOffsetValue(vipsLeverArm.y, vipsLeverArm.x, vipsLeverArm.z);
                RaisePropertyChanged(nameof(DisableStaticInitialisation));
            });
        }
        /// <summary>
        /// Builds both wheel-speed inputs from their EEPROM channels and writes them back into the
        /// same EEPROM fields by reference.
        /// </summary>
        private void RecreateWheelsSpeeds()
        {
            CreateWheelSpeedInputs(_model.eeprom.ImuWheelSpeed1, "WheelSpd 1", ref wheelSpeedInputs[0]);
            UpdateImuWheelSpeed((VciChannel)wheelSpeedInputs[0], ref _model.eeprom.ImuWheelSpeed1);
            CreateWheelSpeedInputs(_model.eeprom.ImuWheelSpeed2, "WheelSpd 2", ref wheelSpeedInputs[1]);
            UpdateImuWheelSpeed((VciChannel)wheelSpeedInputs[1], ref _model.eeprom.ImuWheelSpeed2);
            // Same y, x, z argument order as the other lever-arm offsets.
            AntennaToWheelSpeedOffset.SetOffsetValue((float)_model.eeprom.ImuIntegrationSettings.Ant2Wss.Y,
                                                     (float)_model.eeprom.ImuIntegrationSettings.Ant2Wss.X, (float)_model.eeprom.ImuIntegrationSettings.Ant2Wss.Z);
            // Module channel selections are copied as they are, and the related property is raised
            // so bindings refresh.
            WheelSpeedModuleChannels[0] = _model.eeprom.Imu_WheelSpeedModuleChannel1;
            WheelSpeedModuleChannels[1] = _model.eeprom.Imu_WheelSpeedModuleChannel2;
            RaisePropertyChanged(nameof(UseWheelSpeedModuleChannels));
        }
        #endregion

        #endregion
    }
}
