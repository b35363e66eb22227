/*
 * Links the VBox setup view model to its EEPROM image and to the ADAS library. It builds the
 * in-memory Model from downloaded bytes, checks the layout version, and writes chosen regions back
 * to the unit at fixed addresses. Whenever the original-EEPROM copy is updated through
 * SetOriginalEeprom, the RCF backup file is rewritten as well. Edits are wrapped by BeginEdit,
 * CancelEdit and EndEdit, which snapshot the whole EEPROM structure through a byte round-trip. The
 * Adas object made by CreateAdas reads its settings, CAN identifiers and datum from the same
 * Model, and its events feed back into Kalman filter and robot-mode checks.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Adas_v2_0;
using Melmevo.Core.Can;
using Melmevo.Core.Win;
using Melmevo.CustomControls;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Setup.ModulesContract;
using Melmevo.Utilities;
using Melmevo.Variables;
using Melmevo.VBox.Can;
using Melmevo.VBox.Setup.Eeprom;
using static Melmevo.VBox.Setup.Eeprom.VBox3iv3;
using Melmevo.VBox.Setup.Extensions;
using static Melmevo.VBox.Setup.Messages;
using Melmevo.VBox.Setup.Properties;
using Melmevo.VBox.Setup.Properties.BaseModules;
using Melmevo.Windows;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using AvailableChannel = Melmevo.VBox.Setup.AvailableChannel;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;
using DefaultAdasV2CanOutput = Melmevo.VBox.Setup.DefaultAdasV2CanOutput;
using System.Threading.Tasks;
using System.Threading;
using Melmevo.Core.LA;
using System.ComponentModel;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule,
        ISupportsPitchRollCalibration, IRobotSetup, IVBoxApi, IKalmanFilter, IAdasV2, IAdas, ICanPassThrough, IRealTimeClock, IOutputConfigure,
        IFrontPanel, IBluetooth, IGetRevisions, IExternalBattery, IDebugMode, IElevationMask, ICurrentUniversalLeapSeconds,
        ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules, IDualAntenna, ISupportsInternalA2DCalibration, ICanBusUsage, IRobotBlend, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        /// <summary>
        /// Gets the adas can.
        /// </summary>
        /// <value>
        /// The adas can.
        /// </value>
        private List<StandardCanOutputChannel> AdasCan
        {
            // Builds a new list on every read, so each caller gets fresh channel objects with
            // their own event subscriptions rather than a shared cached list.
            get
            {
                List<StandardCanOutputChannel> adasCan = new List<StandardCanOutputChannel>();
                List<ChannelNameAndLength> vboxAdasChannels;
                int totalBits = 0;
                foreach (var can in DefaultAdasV2CanOutput.AllCan)
                {
                    // Uses reflection to find the public EEPROM field named "CanId" plus the
                    // identifier as two upper-case hex digits, so an identifier of 10 looks up
                    // CanId0A. Single throws if there is no such field, or more than one, so every
                    // default ADAS CAN identifier needs a matching field in the EEPROM structure.
                    var canId = (CanId_t)_model.eeprom.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public).Single(c => c.Name == "CanId" + can.Identifier.ToString("X2")).GetValue(_model.eeprom);
                    // The list and the bit total are reset for each message, so padding is worked
                    // out per CAN frame and not across frames.
                    vboxAdasChannels = new List<ChannelNameAndLength>();
                    totalBits = 0;

                    for (int i = 0; i < can.Signals.Length; i++)
                    {
                        vboxAdasChannels.Add(new ChannelNameAndLength(can.Signals[i].DisplayName, can.Signals[i].Signal.Length, can.Signals[i].Description));
                        totalBits += can.Signals[i].Signal.Length;
                    }

                    // Pads each frame out to the 64-bit payload with an Unused entry. Signals of
                    // 16, 16 and 8 bits total 40, which adds a 24-bit Unused entry. Frames that
                    // already total 64 bits or more get no padding.
                    if (totalBits < 64)
                        vboxAdasChannels.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 64 - totalBits, VBox.Setup.Properties.VBoxCan.Unused));

                    adasCan.Add(new StandardCanOutputChannel(UnitType, Version, (uint)can.Identifier, canId.IdIncludingXtd, canId.Enabled, IsVciCanUseEnabled,
                            CanBusType.CAN1, vboxAdasChannels.ToArray(), ByteOrder.UsesWindowsNaturalByteOrder));
                    // Wires each new channel back to the EEPROM, so that enabling it or changing
                    // its identifier in the UI updates the matching CanId_t field.
                    adasCan.Last().PropertyChanged += AdasCanPropertyChanged;
                }

                return adasCan;
            }
        }

        /// <summary>
        /// Adases the can property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        void AdasCanPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Finds the EEPROM CanId_t from the channel's default identifier and passes it by
            // reference, so the handler changes the field inside the model and not a copy.
            CanId_t_PropertyChanged(sender, e, ref GetCanid_t((int)((StandardCanOutputChannel)sender).DefaultIdentifier));
        }

        /// <summary>
        /// Called when [update success].
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="onRcfSaveComplete">On RCF save complete.</param>
        /// <param name="checkKalmanFilterInitialised">if set to <c>true</c> [check kalman filter initialised].</param>
		protected override void OnUpdateSuccess(string message = "", Tuple<string, Action<RcfFileEventArgs>> onRcfSaveComplete = null, bool checkKalmanFilterInitialised = false)
        {
            // The Kalman filter initialisation check is requested only when the caller asks for it
            // and the IMU is in use. The backup, the filename notification and the snapshots of
            // the old Kalman and robot settings then follow, in that order.
            base.OnUpdateSuccess(message, onRcfSaveComplete, checkKalmanFilterInitialised && KalmanFilter.IsImuInUse);
            CreateRcfBackUp(BackUpFolder, SerialNumber);
            RaisePropertyChanged("BackupFileName");
            CreateOldKalmanFilterSettings();
            UpdateOldRobotMode();
        }

        /// <summary>
        /// Gets the name of the backup file.
        /// </summary>
        /// <value>
        /// The name of the backup file.
        /// </value>
        public string BackupFileName
        {
            get
            {
                // The file is named after the serial number in the backup folder, so serial 12345
                // gives 12345.RCF. Each unit keeps exactly one current backup.
                return System.IO.Path.Combine(BackUpFolder, string.Format("{0}.RCF", SerialNumber));
            }
        }

        /// <summary>
        /// Creates the rcf back up.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        /// <param name="serialNumber">The serial number.</param>
        private void CreateRcfBackUp(string folderName, int serialNumber)
        {
            try
            {
                // The folder is created on demand, so the first backup for a new install does not
                // fail on a missing directory.
                if (!Directory.Exists(folderName))
                    Directory.CreateDirectory(folderName);

                // An existing backup is kept as a .TMP file before the new one is saved. Any older
                // .TMP file is deleted first because File.Move will not overwrite an existing
                // destination.
                if (File.Exists(BackupFileName))
                {
                    if (File.Exists(System.IO.Path.ChangeExtension(BackupFileName, ".TMP")))
                        File.Delete(System.IO.Path.ChangeExtension(BackupFileName, ".TMP"));

                    File.Move(BackupFileName, System.IO.Path.ChangeExtension(BackupFileName, ".TMP"));
                }

                var rcf = new RcfFile();
                // Writes the whole current setup to the backup path. Any exception from this block
                // is discarded, so a failed backup never stops the update or load that called it.
                rcf.SaveRcfFile(this, BackupFileName);
            }
            catch (Exception)
            {

            }
            RaisePropertyChanged("BackupFileName");
        }

        /// <summary>
        /// Applies the output configure changes.
        /// </summary>
        public override bool ApplyOutputConfigureChanges()
        {
            // Starts as true, so the method reports success without uploading anything while
            // IsWritingToUnit is set.
            bool success = true;

            // These three steps run before DigitalOutput is serialised below, so the bytes sent to
            // the unit come after them.
            OutputConfigure_UpdateFrequencySetup();
            OutputConfigure_UpdateAnalogueSetup();
            OutputConfigure_UpdateLevelSettingsSetup();

            if (!IsWritingToUnit)
            {

                success = false;
                // Only the DigitalOutput structure is sent, not the whole EEPROM. Its serialised
                // bytes are both uploaded and recorded as the new original content.
                List<byte> digitalOutputBytes = Core.StructureFunctions.StructureToByteArray(_model.eeprom.DigitalOutput).ToList();

                // Writes to address 728 with unlock requested. The same address and bytes go into
                // the original-EEPROM copy on success, so later comparisons see no pending change
                // there.
                if (Port.UploadToUnit_StandardProtocol(728, digitalOutputBytes, true))
                {
                    SetOriginalEeprom(728, digitalOutputBytes);
                    ReloadEepromRequired = true;

                    success = true;

                    // Copies the written output fields into the edit snapshot, so a later
                    // CancelEdit does not roll back values that are already stored on the unit.
                    if (_backupModel != null)
                    {
                        _backupModel.eeprom.DigitalOutput.Frequency.Constant1 = _model.eeprom.DigitalOutput.Frequency.Constant1;
                        _backupModel.eeprom.DigitalOutput.Frequency.Constant2 = _model.eeprom.DigitalOutput.Frequency.Constant2;
                        _backupModel.eeprom.DigitalOutput.Frequency.MaxSpeed = _model.eeprom.DigitalOutput.Frequency.MaxSpeed;
                        _backupModel.eeprom.DigitalOutput.Frequency.MinSpeed = _model.eeprom.DigitalOutput.Frequency.MinSpeed;

                        for (int i = 0; i < _model.eeprom.DigitalOutput.Analogue.Length; i++)
                        {
                            _backupModel.eeprom.DigitalOutput.Analogue[i].Channel.ModuleId = _model.eeprom.DigitalOutput.Analogue[i].Channel.ModuleId;
                            _backupModel.eeprom.DigitalOutput.Analogue[i].Channel.Index = _model.eeprom.DigitalOutput.Analogue[i].Channel.Index;
                            _backupModel.eeprom.DigitalOutput.Analogue[i].Scale = _model.eeprom.DigitalOutput.Analogue[i].Scale;
                            _backupModel.eeprom.DigitalOutput.Analogue[i].Offset = _model.eeprom.DigitalOutput.Analogue[i].Offset;
                            _backupModel.eeprom.DigitalOutput.Analogue[i].TestValue = _model.eeprom.DigitalOutput.Analogue[i].TestValue;
                        }

                        _backupModel.eeprom.DigitalOutput.Pulse.Channel.ModuleId = _model.eeprom.DigitalOutput.Pulse.Channel.ModuleId;
                        _backupModel.eeprom.DigitalOutput.Pulse.Channel.Index = _model.eeprom.DigitalOutput.Pulse.Channel.Index;
                        _backupModel.eeprom.DigitalOutput.Pulse.StatusFlags = _model.eeprom.DigitalOutput.Pulse.StatusFlags;
                        _backupModel.eeprom.DigitalOutput.Pulse.TriggerValue = _model.eeprom.DigitalOutput.Pulse.TriggerValue;
                        _backupModel.eeprom.DigitalOutput.Pulse.Hysteresis = _model.eeprom.DigitalOutput.Pulse.Hysteresis;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Begins the edit.
        /// </summary>
        public override void BeginEdit()
        {
            // Only the first BeginEdit takes a snapshot. Nested calls keep the older one, so
            // CancelEdit restores the state from before the first edit.
            if (!IsEditing)
            {
                // Serialising the EEPROM structure to bytes and building a new Model from them
                // gives a snapshot that is separate from the live model.
                _backupModel = new Model(Core.StructureFunctions.StructureToByteArray(_model.eeprom));
                IsEditing = true;
            }
        }

        /// <summary>
        /// Cancels the edit.
        /// </summary>
        public override void CancelEdit()
        {
            // Restores the snapshot through the base class, which receives both models by
            // reference. Nothing happens when no edit is open.
            if (IsEditing)
                base.CancelEdit(ref _model, ref _backupModel);
        }

        /// <summary>
        /// Gets a value indicating whether this instance can tx identifier changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can tx identifier changed; otherwise, <c>false</c>.
        /// </value>
        public bool CanTxIdentifierChanged { get; }

        /// <summary>
        /// Gets the channel mapping.
        /// </summary>
        /// <value>
        /// The channel mapping.
        /// </value>
        public List<Tuple<int, int>> ChannelMapping
        {
            get { return null; }
        }

        /// <summary>
        /// Clears the debug mode.
        /// </summary>
        public void ClearDebugMode()
        {
            // Writes two zero bytes at address 82 with unlock requested. The result of the upload
            // is not checked.
            Port.UploadToUnit_StandardProtocol(82, new List<byte>() { 0, 0 }, true);
        }

        /// <summary>
        /// Creates the adas.
        /// </summary>
        public Adas CreateAdas()
        {
            // Passes address 4280 for the ADAS settings region, the same address used when the
            // written ADAS data is recorded as original EEPROM. Also passes a freshly built CAN
            // channel list and delegates that return the current and original local datum.
            var adasReturn = new Adas(this, 4280, null, _model.eeprom.AdasSettings, 4280, AdasCan, GetLocalDatum, GetOldLocalDatum);
            // These subscriptions let ADAS mode changes adjust the Kalman filter and let target
            // changes re-check robot mode.
            adasReturn.PropertyChanged += AdasPropertyChanged;
            adasReturn.VBoxTargets.PropertyChanged += AdasVBoxTargets_PropertyChanged;
            return adasReturn;
        }

        protected override void ExecuteWriteEepromSettingsToUnit(object param)
        {
            // Writing is blocked while the validation fails, and the user sees the ADAS settings
            // error instead.
            if (SettingsAreValid(out string errorMsg))
                base.ExecuteWriteEepromSettingsToUnit(param);
            else
                ShowMessageBoxAlwaysOnTop(errorMsg, Properties.Resources.Information, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
        }

        private bool SettingsAreValid(out string msg)
        {
            // The message is always set, but callers only show it when the method returns false.
            msg = BaseModulesResources.AdasSettingsError;
            // Settings are rejected only when the ADAS V2 mode is GradeTracking. Every other mode
            // passes.
            return (AdasMode)Adas.V2Mode != AdasMode.GradeTracking;
        }

        private Melmevo.VBox.Setup.GEODETICpoint_t GetLocalDatum()
        {
            // Returns the datum from the live model, including edits that have not been written
            // yet.
            return _model.eeprom.RobotConfig.TrackPt1;
        }

        private Melmevo.VBox.Setup.GEODETICpoint_t GetOldLocalDatum()
        {
            // Rebuilds RobotConfig_t from the original EEPROM bytes at offset 3992, taking exactly
            // the marshalled size of the structure. This returns the datum as last read from or
            // written to the unit, not the edited one.
            return ((Melmevo.VBox.Setup.Eeprom.RobotConfig_t)StructureFunctions.Create(GetOriginalEeprom().Skip(3992).Take(Marshal.SizeOf(typeof(Melmevo.VBox.Setup.Eeprom.RobotConfig_t))).ToArray(),
                                                                                         typeof(Melmevo.VBox.Setup.Eeprom.RobotConfig_t))).TrackPt1;
        }

        void AdasVBoxTargets_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the Targets collection triggers the robot-mode check. Other target
            // property changes are ignored.
            if (e.PropertyName.Equals("Targets"))
            {
                AreRobotModeSettingsStillOk(RobotSettingToCheck.AdasVBoxTarget);
            }

        }

        private void AdasPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var adasV3i = sender as Adas;
            if (adasV3i != null)
            {
                // The low-dynamics flag is driven only by ADAS mode changes, and only when
                // roof-mount options exist, support that mode and the IMU is in use.
                if (e.PropertyName.Equals("CurrentAdasModeNewFormat"))
                {
                    if (kalmanFilter != null && kalmanFilter.RoofMountOptions != null
                        && kalmanFilter.RoofMountOptions.SupportsAdasLowDynamicsMode
                        && kalmanFilter.IsImuInUse)
                    {
                        // Any ADAS mode other than Off turns low-dynamics mode on, and Off turns
                        // it off.
                        kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = adasV3i.CurrentAdasModeNewFormat == AdasMode.Off ? false : true;

                    }
                }
            }
        }

        /// <summary>
        /// Ends the edit.
        /// </summary>
        public override void EndEdit()
        {
            if (IsEditing)
            {
                // Ends the edit by replacing the snapshot with a Model built from an empty byte
                // array, so the pre-edit state is no longer kept.
                _backupModel = new Model(new byte[0]);
                IsEditing = false;
            }
        }

        /// <summary>
        /// Gets the battery voltages.
        /// </summary>
        /// <param name="externalVoltage">The external voltage.</param>
        public void GetBatteryVoltages(out string externalVoltage)
        {
            externalVoltage = Port.GetExternalVoltage();
        }

        /// <summary>
        /// Gets the bluetooth firmware.
        /// </summary>
        public string GetBluetoothFirmware()
        {
            return Port.GetBluetoothFirmware();
        }

        /// <summary>
        /// Gets the can pass through data for eeprom.
        /// </summary>
        void ICanPassThrough.GetCanPassThroughDataForEeprom()
        {
            // Loops over the EEPROM pass-through slots and reads the view-model channel with the
            // same index. Channels must therefore have at least as many entries as the EEPROM
            // array.
            for (int i = 0; i < _model.eeprom.CanPassThrough.Length; i++)
            {
                if (CanPassThrough.Channels[i].IsInUse)
                {
                    // An in-use slot is enabled with its identifier and extended flag, and only
                    // its first two channel entries are set from the chosen channels.
                    _model.eeprom.CanPassThrough[i].CanId.Enabled = true;
                    _model.eeprom.CanPassThrough[i].CanId.Id = CanPassThrough.Channels[i].Identifier;
                    _model.eeprom.CanPassThrough[i].CanId.Extended = CanPassThrough.Channels[i].IsExtended;
                    _model.eeprom.CanPassThrough[i].Channel[0] = AvailableChannel.GetChannel_tFromAvailableChannel(CanPassThrough.Channels[i].Channel0);
                    _model.eeprom.CanPassThrough[i].Channel[1] = AvailableChannel.GetChannel_tFromAvailableChannel(CanPassThrough.Channels[i].Channel1);
                }
                else
                {
                    // An unused slot is disabled with identifier 0 and no extended flag. Every
                    // channel entry is then cleared to module None with index 0xFF.
                    _model.eeprom.CanPassThrough[i].CanId.Enabled = false;
                    _model.eeprom.CanPassThrough[i].CanId.Id = 0;
                    _model.eeprom.CanPassThrough[i].CanId.Extended = false;

                    for (int j = 0; j < _model.eeprom.CanPassThrough[i].Channel.Length; j++)
                    {
                        _model.eeprom.CanPassThrough[i].Channel[j].ModuleId = RecordId.None;
                        _model.eeprom.CanPassThrough[i].Channel[j].Index = 0xFF;

                    }
                }
            }
        }

        /// <summary>
        /// Gets the eeprom data as byte list.
        /// </summary>
        /// <returns>List&lt;System.Byte&gt;</returns>
        public override List<byte> GetEepromDataAsByteList()
        {
            // Serialises the whole live EEPROM structure, including edits not yet written to the
            // unit.
            return StructureFunctions.StructureToByteArray(_model.eeprom).ToList();
        }

        /// <summary>
        /// Gets the front panel hardware revision.
        /// </summary>
        public string GetFrontPanelHardwareRevision()
        {
            return Port.GetFrontPanelHardware();
        }

        /// <summary>
        /// Gets the gps revision.
        /// </summary>
        /// <param name="gpsRevision">The gps revision.</param>
        /// <returns>
        /// GpsEngineType
        /// </returns>
        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            // The raw revision string is read first and then handed to a parser for the GPS
            // engine. The Septentrio path takes it by ref on the 3i ADAS variant, and the Javad
            // path fills it through an out parameter.
            gpsRevision = Port.GetGpsRevision();
            return IsVBox3iAdas ? Septentrio.GetRevision(this, ref gpsRevision) : Javad.GetRevision(this, out gpsRevision, false);
        }


        /// <summary>
        /// Gets the revision.
        /// </summary>
        /// <returns>List&lt;System.String&gt;</returns>
        public List<string> GetRevisions()
        {
            return Port.GetRevisions(UnitType);
        }

        /// <summary>
        /// Sets the test value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>bool</returns>
        public override bool SetTestValue(double value)
        {
            // The frequency output debug velocity is set on the port with the given value. The
            // trailing false is passed on unchanged.
            return OutputConfigure.SetFrequencyOutputDebugVelocity(Port, value, false);
        }

        /// <summary>
        /// Starts the stop test mode.
        /// </summary>
        /// <param name="startTest">if set to <c>true</c> [start test].</param>
        /// <param name="stopGpsRequired">if set to <c>true</c> [stop GPS required].</param>
        /// <returns>bool</returns>
        public override bool StartStopTestMode(bool startTest, bool stopGpsRequired)
        {
            // Entering or leaving test mode is delegated to OutputConfigure, which receives this
            // module and whether GPS must be stopped.
            return OutputConfigure.EnterTestMode(Port, startTest, this, stopGpsRequired, false);
        }

        /// <summary>
        /// Recreates the model.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void ReCreateModel(IEnumerable<byte> data)
        {
            // Replaces the live model outright. The edit snapshot and the original-EEPROM copy are
            // left alone.
            _model = new Model(data.ToArray());
        }

        /// <summary>
        /// Setups the IMU kalman filter.
        /// </summary>
        /// <param name="isImuInUse">if set to <c>true</c> [is IMU in use].</param>
        /// <param name="fromRcf">if set to <c>true</c> [from RCF].</param>
        public override void SetupImuKalmanFilter(bool isImuInUse, bool fromRcf)
        {
            // Runs only when both flags favour it: settings not loaded from an RCF file and the
            // IMU in use. Loading from a file keeps whatever GPS optimisation the file holds.
            if (!fromRcf & isImuInUse)
            {
                // The optimisation is set on a background task, so the caller does not wait for
                // it.
                Task.Factory.StartNew(() =>
                {
                    Gps.Optimisation = GpsOptimisation.StationaryCosite;
                });
            }
        }

        /// <summary>
        /// Sets the original eeprom.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void SetOriginalEeprom(byte[] data)
        {
            // Every full refresh of the original copy also rewrites the RCF backup, so the backup
            // tracks what the unit holds.
            base.SetOriginalEeprom(data);
            CreateRcfBackUp(BackUpFolder, SerialNumber);
        }

        public override void SetOriginalEeprom(int address, List<byte> data)
        {
            // The partial overload refreshes the backup in the same way after patching one address
            // range.
            base.SetOriginalEeprom(address, data);
            CreateRcfBackUp(BackUpFolder, SerialNumber);
        }

        /// <summary>
        /// Writes the can information to eeprom.
        /// </summary>
        /// <param name="melmevoModules">The melmevo modules.</param>
        /// <param name="unlockRequired">if set to <c>true</c> [unlock required].</param>
        /// <returns>void</returns>
        public override void WriteCanInformationToEeprom(ISupportsMelmevoCanModules melmevoModules, bool unlockRequired)
        {
            // Sends bytes 8 to 15 of the serialised logger settings to address 840, leaving out
            // the first 8 bytes of the structure.
            var mem = Core.StructureFunctions.StructureToByteArray(_model.eeprom.LoggerSettings);

            Port.UploadToUnit_StandardProtocol(840, mem.Skip(8).Take(8).ToList(), unlockRequired);

            mem = Core.StructureFunctions.StructureToByteArray(_model.eeprom.TelemetrySettings);

            // Sends the telemetry settings from byte 8 to the end, to address 1312. Neither upload
            // result is checked.
            Port.UploadToUnit_StandardProtocol(1312, mem.Skip(8).ToList(), unlockRequired);
        }

        #region Read/Write Protected Methods

        /// <summary>
        /// Creates the model.
        /// </summary>
        /// <param name="data">datafile eeprom.</param>
        protected override void CreateModel(byte[] data)
        {
            // If the data received is shorter than the full structure, the rest is downloaded from
            // the unit.
            var structureSize = GetEepromSize();
            if (structureSize != data.Length)
            {
                // The remaining length is downloaded starting right after the bytes already held.
                // With a structure size of 8000 and 6000 bytes given, 2000 bytes are read from
                // address 6000.
                structureSize = structureSize - data.Length;
                List<byte> restofeprom = Port.DownloadEEPROM(ProtocolTypes.StandardProtocol, data.Length, structureSize);
                // The two parts are joined only if the download returned exactly the missing
                // count. Otherwise the model is built from the original, shorter data.
                if (restofeprom.Count == structureSize)
                {
                    restofeprom.InsertRange(0, data); //Insert data a the beginning of the list.
                    data = restofeprom.ToArray(); //Set output as array
                }
            }


            _model = new Model(data);

            // The original copy is taken only once, so reloading the model does not overwrite the
            // baseline used to detect changes.
            if (IsOriginalEepromNull)
                CreateCopyOfOriginalEeprom(data);

            // Only a single EEPROM layout value is supported. A larger value means the unit's
            // firmware is newer than this software, and a smaller value means the firmware is
            // older.
            EepromVersionError = (ushort)_model.eeprom.EepromLayout != 32769;
            if (EepromVersionError)
            {
                ShowMessageBoxAlwaysOnTop((ushort)_model.eeprom.EepromLayout > 32769 ? "Software does not support the firmware in your VBOX." + Environment.NewLine + "Please upgrade your software." : "Software does not support the firmware in your VBOX." + Environment.NewLine + "Please upgrade your VBOX firmware.",
                    "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Checks for local datum.
        /// </summary>
        private void CheckForLocalDatum()
        {
            if (LocalDatum != null)
            {
                // The default answer is No, so the local datum is cleared only when the user
                // confirms.
                if (ShowMessageBoxAlwaysOnTop(BaseModulesResources.FileContainsLocalDatumWhichWillBeLost, BaseModulesResources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    IRobotSetup robot = this as IRobotSetup;
                    if (robot != null)
                    {
                        // With && binding tighter than ||, the robot is disabled for Robot1IVO
                        // mode or for RobotNormal with the Standstill sub-mode, before the datum
                        // is cleared.
                        if (robot.Mode == RobotMode.Robot1IVO || robot.Mode == RobotMode.RobotNormal && robot.SubMode == RobotSubMode.Robot1Standstill)
                        {
                            robot.Disable.Execute(null);
                        }
                    }
                    ClearLocalDatum.Execute(null);
                }
            }
        }

        protected override void ExecuteLoadSettings(object param)
        {
            RcfFile rcf = new RcfFile();
            // A path is passed only when the parameter is a string naming an existing file.
            // Anything else passes null to Load.
            rcf.Load(this, param is string ? (File.Exists((string)param) ? (string)param : null) : null);
        }

        /// <summary>
        /// Gets the size of the eeprom.
        /// </summary>
        protected override int GetEepromSize()
        {
            // The marshalled size of the EEPROM definition sets the expected length for
            // CreateModel and for the check in SetEepromSpecialCode.
            return Marshal.SizeOf(typeof(Eeprom.VBox3iv3.EepromDefinition));
        }

        /// <summary>
        /// Called when [settings saved].
        /// </summary>
        /// <param name="args">The arguments.</param>
        protected override void OnSettingsSaved(RcfFileEventArgs args)
        {
            base.OnSettingsSaved(args);
            // Only full saves that succeeded are added to the recent-file list. ADAS-only saves
            // and failed saves are not.
            if (args.Status == RcfFileStatus.FileSaved && !args.SaveAdasSettingsOnly)
            {
                Messenger.Default.Send(new UpdateRecentFileListMessage(args.TheFile.FullName, true,
                    RecentFileAction.Saving));
            }
        }

        /// <summary>
        /// Sets the eeprom special code.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="address">The address.</param>
        /// <param name="numberOfBytes">The number of bytes.</param>
        /// <param name="unlockRequired">if set to <c>true</c> [unlock required].</param>
        private void SetEepromSpecialCode(List<byte> data, int address, int numberOfBytes, bool unlockRequired)
        {
            // Reads the range back from the unit and copies it into data at the same offsets. data
            // must hold at least address plus numberOfBytes entries.
            List<byte> stream = Port.DownloadFromUnit_StandardProtocol(address, numberOfBytes, true, unlockRequired);
            // A short or failed read leaves data unchanged, so a partial download never mixes old
            // and new bytes.
            if (stream.Count == numberOfBytes)
            {
                for (int i = 0; i < numberOfBytes; i++)
                {
                    data[address + i] = stream[i];
                }
            }
        }

        /// <summary>
        /// Sets the eeprom special code.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="unlockRequired">if set to <c>true</c> [unlock required].</param>
        protected override void SetEepromSpecialCode(List<byte> data, bool unlockRequired)
        {
            // Checks only that the buffer matches the EEPROM structure size, and throws
            // ArgumentException otherwise. No bytes are changed here.
            if (data.Count != GetEepromSize())
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
        }

        #endregion

        /// <summary>
        /// Updates the can bus usage.
        /// </summary>
        private void UpdateCanBusUsage()
        {
            // These are the frame sizes in bits used for one standard and one extended CAN
            // message.
            const int bitSizeOfStandardCanMessageInVbbFile = 118;
            const int bitSizeOfExtendedCanMessageInVbbFile = 131;

            // One standard frame is always counted, plus one frame for each in-use output,
            // pass-through and ADAS message, sized by whether it is extended. Two standard outputs
            // and one extended pass-through give 118 + 236 + 131 = 485 bits.
            int bitsSentPerSecond = bitSizeOfStandardCanMessageInVbbFile
                                  + VBoxCan.Output.Sum(c => c.IsInUse ? (c.IsExtended ? bitSizeOfExtendedCanMessageInVbbFile : bitSizeOfStandardCanMessageInVbbFile) : 0)
                                  + CanPassThrough.Channels.Sum(c => c.IsInUse ? (c.IsExtended ? bitSizeOfExtendedCanMessageInVbbFile : bitSizeOfStandardCanMessageInVbbFile) : 0)
                                  + Adas.CanOutputV2.Sum(adasCan => adasCan.Messages.Sum(msg => msg.IsInUse ? (msg.IsExtended ? bitSizeOfExtendedCanMessageInVbbFile : bitSizeOfStandardCanMessageInVbbFile) : 0));

            double minimumAllowedFrequency = FastestUsableCanRate();

            // The bit total is scaled by PreviewTimerUpdate and divided by the fastest usable CAN
            // rate. Listeners are then told that the value changed.
            CanBusUsage = bitsSentPerSecond * PreviewTimerUpdate / minimumAllowedFrequency;
            RaisePropertyChanged("CanBusUsage");
        }

        private void CanModules_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        #region IAdasV2 Implementations

        void IAdasV2.UpdateEeprom(bool unlock)
        {
            // Passes the model's ADAS settings by reference so the Adas object writes straight
            // into the EEPROM structure. Nothing happens when no Adas object exists.
            adas?.UpdateEeprom(ref _model.eeprom.AdasSettings, unlock);
        }

        void IAdasV2.UpdateAdasModel(ADAS_EEprom_t newData)
        {
            // A byte round-trip stores an independent copy of newData in the model.
            _model.eeprom.AdasSettings = (ADAS_EEprom_t)Core.StructureFunctions.Create(Core.StructureFunctions.StructureToByteArray(newData), typeof(ADAS_EEprom_t));
            // Signposts and static targets take the new reference as their original, so later
            // change checks compare against the loaded data.
            Adas.SignPosts.SetOriginalReference(_model.eeprom.AdasSettings.Reference);
            Adas.StaticTargets.SetOriginalReference(_model.eeprom.AdasSettings.Reference);
        }

        byte[] IAdasV2.GetAdasEeprom() => Core.StructureFunctions.StructureToByteArray(_model.eeprom.AdasSettings);

        bool IAdasV2.WriteSettingsToUnit(bool unlock, List<byte> originalEEprom)
        {
            // Only calls that unlock the unit set IsBusy, and the same flag clears it at the end.
            bool lockStateUpdateRequired = unlock;

            if (lockStateUpdateRequired)
                IsBusy = true;

            IVBoxApi module = this as IVBoxApi;
            IAdasV2 adasV3i = this as IAdasV2;
            List<byte> adasOutput = new List<byte>();
            List<byte> newData = new List<byte>();
            List<byte> commonOriginalData = new List<byte>(), commonNewData = new List<byte>();

            module.IsUpdatingModuleInformation = true;

            int lockAttempts = 3;
            // When no unlock is requested, success starts true, so the unlock loop is skipped and
            // the writes go ahead directly.
            bool success = !unlock;
            // Records whether the IMU Kalman filter was initialised before writing, so a reset
            // caused by the write can be reported afterwards.
            bool filterWasInitialised = unlock && IsImuKalmanFilterInitialised();

            Port.ProgressText = VBox3iResources.WritingAdasSettingsToUnit;

            // Tries to unlock up to three times with 200 ms between attempts. If all three fail,
            // nothing is written and the failure message is shown.
            while (lockAttempts-- != 0 && !success)
            {
                success = Port.Unlock_StandardProtocol(false);
                if (!success)
                    Thread.Sleep(200);
            }

            bool writingSettingsToUnitSuccessful = false;

            if (success)
            {
                // The prompt is offered only when ADAS settings changed and at least one ADAS CAN
                // message is not in use.
                if (adasV3i.Adas.HasChanged
                    && adasV3i.Adas.CanOutputV2.Sum(can => can.Messages.Sum(msg => msg.IsInUse ? 0 : 1)) != 0)
                {
                    if (!PreventAutoUpdateOfSettingsToUnit && !IsLoadingSettings)
                    {
                        // The user is asked once, and the answer is kept in
                        // AutoEnableAdasCanTxIdentifiers for later writes.
                        if (!AutoEnableAdasCanTxIdentifiers.HasValue)
                        {
                            AutoEnableAdasCanTxIdentifiers = (ShowMessageBoxAlwaysOnTop(string.Format(BaseModulesResources.EnableModuleChannelsForCanOutput, BaseModulesResources.Adas) + Environment.NewLine + Environment.NewLine
                                    + BaseModulesResources.EnableCanDataWarning, BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes);
                        }

                        if (AutoEnableAdasCanTxIdentifiers.Value)
                        {
                            // A Yes answer enables every ADAS CAN message, not only the ones that
                            // changed.
                            foreach (var canGroup in adasV3i.Adas.CanOutputV2)
                            {
                                foreach (var msg in canGroup.Messages)
                                {
                                    msg.IsInUse = true;
                                }
                            }
                        }
                    }
                }

                // Takes 94 CanId_t-sized entries from the serialised EEPROM starting at offset
                // 7652. These are uploaded with no comparison against the original data.
                commonNewData = new List<byte>(
                    Core.StructureFunctions.StructureToByteArray(_model.eeprom).Skip(7652).Take(94 * Marshal.SizeOf(typeof(CanId_t))));
                writingSettingsToUnitSuccessful = Port.UploadToUnit_StandardProtocol(7652, commonNewData, false);

                // Each later stage runs only if the one before succeeded: CAN identifiers, then
                // ADAS data, then IMU integration settings. A missing Adas object counts as a
                // failure.
                if (writingSettingsToUnitSuccessful)
                    writingSettingsToUnitSuccessful = adas?.WriteDataToUnit(!success, unlock, originalEEprom, out adasOutput) ?? false;

                if (writingSettingsToUnitSuccessful)
                {
                    newData = Core.StructureFunctions.StructureToByteArray(_model.eeprom.ImuIntegrationSettings).ToList();
                    // The matching original bytes at 4144 are passed to the upload overload that
                    // takes original data along with the new bytes.
                    commonOriginalData = GetOriginalEeprom().Skip(4144).Take(newData.Count).ToList();
                    writingSettingsToUnitSuccessful = Port.UploadToUnit_StandardProtocol(4144, newData, commonOriginalData, false);
                }

                // The unit is locked again only when this call unlocked it, even if a write stage
                // failed.
                if (unlock)
                {
                    Port.Lock_StandardProtocol();
                }
            }

            if (writingSettingsToUnitSuccessful)
            {
                if (unlock)
                {
                    // After an unlocking write, the EEPROM is reloaded on the unit. The original
                    // copy is updated for the three written regions only if the reload reports
                    // success.
                    if (Port.ReloadEEPROM_StandardProtocol(VBox3iResources.WritingAdasSettingsToUnit + Environment.NewLine + VBox3iResources.ChannelConfigurationWillBeUpdatedUponCompletion))
                    {
                        module.ReloadEepromRequired = false;
                        SetOriginalEeprom(7652, commonNewData);
                        SetOriginalEeprom(4144, newData);
                        SetOriginalEeprom(4280, adasOutput);
                    }

                    // The module list is refreshed and the UI notified whether or not the reload
                    // succeeded.
                    module.RefreshAvailableApiModules();
                    RaisePropertyChangedOnUI("Modules");

                    // Warns only when the filter was initialised before, the IMU is in use, and
                    // the filter is no longer initialised after the write.
                    if (filterWasInitialised && KalmanFilter.IsImuInUse && !IsImuKalmanFilterInitialised()) // if uninitialised after overwriting settings
                    {
                        InformUserKalmanFilterHasBeenReset();
                    }
                }
                else if (originalEEprom != null)
                {
                    // Without unlocking, the caller's original EEPROM list is patched in place for
                    // the CAN identifier and IMU regions.
                    SetOriginalEepromAfterAdasUpdate(originalEEprom, 7652, commonNewData);
                    SetOriginalEepromAfterAdasUpdate(originalEEprom, 4144, newData);
                }
            }
            else
            {
                MessageBoxMessage mb = new MessageBoxMessage(null)
                {
                    Buttons = MessageBoxButton.OK,
                    Title = BaseModulesResources.Warning,
                    Text = "Failed to write ADAS settings",
                    CloseButtonVisibility = Visibility.Collapsed
                };
                // The failure is shown through the sliding message box channel.
                Messenger.Default.Send(mb, "SlidingMessageBoxMessage");
            }

            // These flags are cleared on every path, success or failure.
            module.IsUpdatingModuleInformation = false;
            Port.ProgressText = string.Empty;

            if (lockStateUpdateRequired)
                IsBusy = false;

            return writingSettingsToUnitSuccessful;
        }

        private void SetOriginalEepromAfterAdasUpdate(List<byte> oldData, int address, List<byte> data)
        {
            // The write may not run past the end of the list. With 8000 entries, address 7652 and
            // 400 bytes, 8052 > 8000 throws ArgumentOutOfRangeException before anything is
            // changed.
            if (address + data.Count > oldData.Count)
            {
                throw new ArgumentOutOfRangeException();
            }
            foreach (byte val in data)
            {
                oldData[address++] = val;
            }
        }

        void IAdasV2.UpdateOldSettings()
        {
            // Forwards to the Adas object when one exists. Nothing happens otherwise.
            adas?.UpdateOldSettings();
        }

        /// <summary>
        /// Counts every channel of the ADAS modules that is flagged to be sent over serial.
        /// </summary>
        int IAdasV2.ChannelsBeingSentOverSerialCount => Modules.Where(m => m.VbbId.IsAdasModule()).
            Sum(m => m.Channels.Sum(c => c.IsBeingSentOverSerial ? 1 : 0));

        /// <summary>
        /// Reads and writes the reference point directly in the model's ADAS settings, so a change
        /// here is part of the next EEPROM write.
        /// </summary>
        Melmevo.VBox.Setup.GEODETICpoint_t IAdasV2.Reference { get => _model.eeprom.AdasSettings.Reference; set => _model.eeprom.AdasSettings.Reference = value; }

        #endregion
    }
}
