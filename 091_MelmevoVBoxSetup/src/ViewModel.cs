/*
 * Holds the ADAS settings, the CAN bus usage estimate, the CAN pass-through channels and the CAN
 * port list of a multi-interface device view model, all read from and written back to the
 * in-memory EEPROM image in _model.eeprom. The Adas, CanPassThrough and CanPorts objects are built
 * lazily on first read from that image, and this class subscribes to their change events so that
 * edits flow back into the image. Writing ADAS settings starts at IAdasV2.WriteSettingsToUnit:
 * line reference points are checked with the user first, then the port is unlocked and the ADAS
 * CAN identifier block, the ADAS data and the IMU integration block are uploaded in that order
 * before the port is locked again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.FileRoutines.Win.Dialogs;
using Melmevo.FileRoutines.Win.Models.VehiclesDataBase;
using Melmevo.FileRoutines.Win.ProcessInformation;
using Melmevo.FileRoutines.Win.MelmevoDataFile.VbbFile;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Setup.Eeprom;
using Melmevo.Setup.ViewModel;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This is the ViewModel of VBox 4 Setup Software.
    /// </summary>
    [MelmevoModule(UnitType = new short[]
    {
        27489, 27490, 27491, 27492, 27493
    })]
    public partial class ViewModel : VBoxModule,
                             IAdasV2,
                             IAdas,
                             IBluetooth,
                             ICanBusUsage,
                             ICanPassThrough,
                             ICanPorts,
                             ICurrentUniversalLeapSeconds,
                             IDebugMode,
                             IDualAntenna,
                             IElevationMask,
                             IEthernet,
                             IGetRevisions,
                             IGpsEngineAlwaysRunning,
                             IImu,
                             IKalmanFilter,
                             IMediaApi,
                             IDataErrorInfo,
                             IOutputConfigure,
                             ISupportsPitchRollCalibration,
                             IRealTimeClock,
                             IRobotBlend,
                             IRobotSetup,
                             ISupportsRestoreLastConfiguration,
                             ISupportsInternalA2DCalibration,
                             IVBoxApi,
                             INotifyPropertyChanged,
                             IVehicleDataBase,
                             ISupportsReadOnlyModules,
                             ISupportsReloadEepromV2,
                             IChannelInfo_tWheelSpeedInput,
                             IWheelSpeedInput
    {
        #region Private

        /// <summary>
        /// Backing field for Adas. It stays null until Adas is first read; members that use the
        /// field directly rather than the property see null before that.
        /// </summary>
        Adas adas;

        /// <summary>
        /// Built by the CanPassThrough getter from the EEPROM pass-through entries on first read,
        /// or replaced by the setter.
        /// </summary>
        CanPassThrough canPassThrough;

        /// <summary>
        /// Built once on the first read of CanPorts and cached afterwards, so later EEPROM changes
        /// are not reflected in these port objects.
        /// </summary>
        ReadOnlyCollection<ICanPortSettings> canPorts;

        CalibrationType calibrationMode;

        DualAntennaSettingsBase dualAntenna;

        Model _backupModel;

        EthernetSettings ethernetSettingsBackingField;

        private KalmanFilter kalmanFilter;

        bool IsDebuggingLocalCoordinates;
        #endregion

        #region Local Datum Commands
        private ICommand clearLocalDatum;
        private bool isClearingLocalDatum;
        private ICommand loadLocalDatum;
        private ICommand localDatumSurvey;
        private ICommand saveLocalDatum;
        #endregion

        private const string RootDirectory = "VBOX";
        private string newDirectory;

        private RobotMode robotMode;
        private RobotSubMode robotSubMode;
        private RobotVehicleType vehicleType;

        RobotSettingToCheck RobotSettingsToCheck;

		InternalAnalogueToDigitalCalibrationBase internalAnalogueToDigitalCalibration;

        public const ushort Can02UnitType = 0x2300;
        /// <summary>
        /// Besides its timer role, UpdateCanBusUsage multiplies the frame bit total by this value.
        /// </summary>
        private const int PreviewTimerUpdate = 100;
        private const int A2DCalibrationPreviewTimerUpdate = 500;

        IDictionary<RecordId, (ResponseCode ApiCode, ushort UnitType, int SerialNumber, Version Version, byte SubType)> apiModules;

        ObservableCollection<IVBoxApiModule> modules;
        private MediaEntry? selectedMedia;
        private bool mediaDetected;

        ViewModel.WarningMessages WarningMessageShown;

        Summary externalModuleSummary;
        private bool isUpdatingModuleInformation;
        private bool livePreviewIsSuspended;

        volatile RecordId previewModule;
        volatile RecordId previewModule2;

        long? AdasTargetPreiviewLinkTimeTimeout;

        RealTimeClock realTimeClock;

        System.Timers.Timer PreviewTimer;
        private int numberOfChannelPairsBeingSentToDsp03;
        private int numberOfChannelsBeingSentToDsp03;
        private int numberOfChannelsBeingSentInNewCanSerialMessage;

        private VehicleEcuDataBase vehicleDataBase;
        private VehicleEcuDataBase vehicleEcuDataBaseInUse;
        private Model _model;
        private ImuLeverArmOffsets gpsAntennaToWheelSpeedOffset;
        private CanModuleChannel[] wheelSpeedInputs;
        private Melmevo.VBox.Setup.Eeprom.ChannelInfo_t[] wheelSpeedModuleChannels;
        private VehicleEcuDataBase wheelSpeedVehicleDataBase;

        #region Adas

        /// <summary>
        /// Gets or sets the ADAS settings.
        /// </summary>
        public Adas Adas
        {
            // The first read creates the ADAS object from the EEPROM image and calls UpdateAdasCan
            // once; a null stored through the setter is replaced on the next read.
            get
            {
                if (adas == null)
                {
                    adas = this.CreateAdas();
                    adas.UpdateAdasCan();
                }

                return adas;
            }

            set
            {
                adas = value;
                RaisePropertyChanged("Adas");
            }
        }

        public AdasMode_t.Modes AdasV2Mode => this.Adas?.V2Mode ?? AdasMode_t.Modes.None;

        /// <summary>
        /// Three states: null means the user has not yet been asked whether to enable unused ADAS
        /// CAN messages. The getter reads the field, not the property, so it gives null before the
        /// ADAS object exists, and the setter does nothing in that case.
        /// </summary>
        bool? AutoEnableAdasCanTxIdentifiers
        {
            get => this.adas?.AutoEnableCanTxIdentifiers;
            set
            {
                if (adas != null)
                {
                    adas.AutoEnableCanTxIdentifiers = value;
                }
            }
        }

        GEODETICpoint_t IAdasV2.Reference
        {
            get => this._model.eeprom.AdasSettings.Reference;
            set => this._model.eeprom.AdasSettings.Reference = value;
        }

        /// <summary>
        /// Counts every channel of every ADAS module that has IsBeingSentOverSerial set, one per
        /// channel.
        /// </summary>
        int IAdasV2.ChannelsBeingSentOverSerialCount => this.Modules
            .Where(m => m.VbbId.IsAdasModule())
            .Sum(m => m.Channels.Sum(c => c.IsBeingSentOverSerial ? 1 : 0));

        /// <summary>
        /// The EEPROM ADAS struct is passed by ref so the ADAS object writes straight into the
        /// model's copy; nothing happens before the ADAS object exists.
        /// </summary>
        void IAdasV2.UpdateEeprom(bool unlock)
        {
            this.adas?.UpdateEeprom(ref this._model.eeprom.AdasSettings, unlock);
        }

        void IAdasV2.UpdateOldSettings()
        {
            this.adas?.UpdateOldSettings();
        }

        /// <summary>
        /// Once true, LineReferencePointsOk reports success at once, so the warning is shown at
        /// most once per instance. It is set when the subject vehicle lacks points or when any VBOX
        /// target is examined.
        /// </summary>
        private bool LineReferencePointsChecked { get; set; }

        /// <summary>
        /// Builds the warning text and returns ok only when no text was produced. Example: subject
        /// missing and targets A and B missing gives "Subject vehicle, A and B do not have line
        /// reference points." Subject alone, or target A alone, gives the singular "does not have a
        /// line reference point."
        /// </summary>
        private (bool isOk, string warningMessage) LineReferencePointsOk()
        {
            // If it doesn't support ADAS lines then it's not relevant.
            if (this.AdasV2Mode == AdasMode_t.Modes.None || this.LineReferencePointsChecked || this.Adas.LineSettings?.Lines?.Count == 0)
            {
                // A null Lines list does not return here, because null == 0 is false for a
                // nullable comparison.
                return (true, "");
            }

            List<string> vboxTargetErrors = new List<string>();
            bool subjectError = false;
            StringBuilder builder = new StringBuilder();
            // A vehicle counts as missing points when its list is empty or every point sits at X =
            // 0, Y = 0.
            if (this.Adas.SubjectVehicle.LineReferencePoints.Count == 0 || this.Adas.SubjectVehicle.LineReferencePoints.All(p => p.X == 0 && p.Y == 0))
            {
                builder.Append("Subject vehicle");
                subjectError = true;
                this.LineReferencePointsChecked = true;
            }

            if (this.Adas.VBoxTargets.Targets?.Count > 0)
            {
                this.Adas.VBoxTargets.Targets.ForEach(target =>
                {
                    // The flag is set for each target visited, including targets whose points are
                    // valid.
                    this.LineReferencePointsChecked = true;
                    if (target.LineReferencePoints.Count == 0 ||
                        target.LineReferencePoints.All(p => p.X == 0 && p.Y == 0))
                    {
                        vboxTargetErrors.Add(target.Name);
                    }
                });
            }

            // Joins every name but the last with commas; the last name is added after " and "
            // below so the sentence reads naturally.
            for (int i = 0; i < vboxTargetErrors.Count - 1; i++)
            {
                if (builder.Length > 0)
                {
                    builder.Append(", ");
                }

                builder.Append(vboxTargetErrors[i]);
            }

            if (subjectError || vboxTargetErrors.Count > 0)
            {
                // Plural wording is chosen when the subject plus the targets name more than one
                // item: the target count, minus one when the subject is not in error, must be
                // above zero.
                builder.Append((builder.Length > 0 && vboxTargetErrors.Count > 0 ? " and " : ""))
                       .Append(vboxTargetErrors.Count > 0 ? vboxTargetErrors.Last() : "")
                       .AppendLine(" " + (vboxTargetErrors.Count - (subjectError ? 0 : 1) > 0 ? "do not have line reference points." : "does not have a line reference point."))
                       .AppendLine("Road line data will remain relative to antenna position until changed.")
                       .AppendLine()
                       .Append("Do you want to continue?");
            }

            // An empty builder means nothing was missing.
            return (builder.Length == 0, builder.ToString());
        }

        /// <summary>
        /// Returns true without prompting when all points exist; otherwise asks a Yes/No question,
        /// defaulting to Yes, and continues only on Yes.
        /// </summary>
        bool LineReferencePointsOK()
        {
            (bool isOk, string warningMessage) = this.LineReferencePointsOk();

            // Check if line reference points are setup.
            return isOk || this.ShowMessageBoxAlwaysOnTop(
                       warningMessage,
                       BaseModulesResources.Warning,
                       MessageBoxButton.YesNo,
                       MessageBoxImage.Exclamation,
                       MessageBoxResult.Yes
                       ) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// When the user declines, true is returned and nothing is written, so the caller does not
        /// treat the cancelled write as a failure.
        /// </summary>
        bool IAdasV2.WriteSettingsToUnit(bool unlock, List<byte> originalEEprom)
        {
            if (!this.LineReferencePointsOK())
            {
                return true;
            }
            return this.WriteAdasSettingsToUnit(unlock, originalEEprom);
        }

        /// <summary>
        /// Uploads the ADAS CAN identifiers, the ADAS data and the IMU integration settings in that
        /// order, stopping at the first failed upload. With unlock set, it also owns the unlock and
        /// lock session, the busy flag and error logging; without it, it patches the caller's
        /// originalEEprom copy afterwards.
        /// </summary>
        private bool WriteAdasSettingsToUnit(bool unlock, List<byte> originalEEprom)
        {
            var hasChanged = false;
            // Remembers whether a write was already under way, so that only the outermost call
            // clears IsWritingToUnit at the end.
            var wasWriting = this.IsWritingToUnit;
            if (!this.IsWritingToUnit)
            {
                this.IsWritingToUnit = true;
            }

            if (unlock)
            {
                this.IsBusy = true;
            }

            IVBoxApi thisAsApi = this;
            IAdasV2 adasRef = this;
            // Snapshot of the reference point as it was when the ADAS object was created; later
            // compared byte by byte with the uploaded ADAS data to find out whether it changed.
            byte[] oldData = StructureFunctions.StructureToByteArray(adasRef.Adas.GetAdasDataAtCreation().Reference);
            var adasData = new List<byte>();
            var adasCanData = new List<byte>();
            var imuData = new List<byte>();

            thisAsApi.IsUpdatingModuleInformation = true;
            int attempts = 3;
            // With unlock false the port is treated as already unlocked and no unlock attempt is
            // made.
            bool unlocked = !unlock;
            if (unlock)
            {
                this.Port.LogOnError.StartLogging(UpdateSettingsFilename(this.UnitType, this.SerialNumber, "UpdateSettings"), 0xFFFF);
            }

            // Records whether the Kalman filter was initialised before writing, so that a reset
            // caused by this write can be reported afterwards.
            bool needToInitialiseKalmanFilter = unlock && this.IsImuKalmanFilterInitialised();

            this.Port.ProgressText = VBox4Resources.WritingAdasSettingsToUnit;
            // With attempts at 3 the loop tries at most three times, pausing 200 ms after each
            // failure, the last one included.
            while (attempts-- != 0 && !unlocked)
            {
                unlocked = this.Port.Unlock_StandardProtocol(false);
                if (!unlocked)
                {
                    Thread.Sleep(200);
                }
            }

            bool responseOk = false;
            if (unlocked)
            {
                // Offers to enable ADAS CAN messages only when ADAS changed, at least one of its
                // CAN messages is not in use, and settings are neither being loaded nor blocked
                // from auto update.
                if (adasRef.Adas.HasChanged && adasRef.Adas.CanOutputV2.Sum(can => can.Messages.Sum(msg => !msg.IsInUse ? 1 : 0)) != 0 && !this.PreventAutoUpdateOfSettingsToUnit && !this.IsLoadingSettings)
                {
                    // The user is asked once; the answer is stored on the ADAS object and reused
                    // by later writes.
                    if (this.AutoEnableAdasCanTxIdentifiers == null)
                    {
                        this.AutoEnableAdasCanTxIdentifiers = this.ShowMessageBoxAlwaysOnTop($"{string.Format(BaseModulesResources.EnableModuleChannelsForCanOutput, BaseModulesResources.Adas)}{Environment.NewLine}{Environment.NewLine}{BaseModulesResources.EnableCanDataWarning}", BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
                    }

                    if (this.AutoEnableAdasCanTxIdentifiers == true)
                    {
                        foreach (var canMessages in adasRef.Adas.CanOutputV2)
                        {
                            foreach (var canMsg in canMessages.Messages)
                            {
                                canMsg.IsInUse = true;
                            }
                        }
                    }
                }
                // Serialises the whole EEPROM image, takes 94 CanId_t entries starting at byte
                // 7652, and uploads them to the same address, so this offset and the struct layout
                // have to agree.
                adasCanData = StructureFunctions.StructureToByteArray(this._model.eeprom).Skip(7652).Take(94 * Marshal.SizeOf(typeof(CanId_t))).ToList();
                responseOk = this.Port.UploadToUnit_StandardProtocol(7652, adasCanData, false);

                if (responseOk)
                {
                    // A missing ADAS object gives false, so the write counts as failed; adasData
                    // receives the bytes that were written.
                    responseOk = adas?.WriteDataToUnit(!unlocked, unlock, originalEEprom, out adasData) ?? false;
                }

                if (responseOk)
                {
                    // Indexes adasData by the length of oldData, so the ADAS data has to be at
                    // least as long as the reference snapshot.
                    for (int i = 0; i < oldData.Length; i++)
                    {
                        if (oldData[i] != adasData[i])
                        {
                            hasChanged = true;
                            break;
                        }
                    }
                }

                if (responseOk)
                {
                    // The IMU block goes to address 4144, together with the slice of
                    // GetOriginalEeprom that covers the same byte range.
                    imuData = StructureFunctions.StructureToByteArray(this._model.eeprom.ImuIntegrationSettings).ToList();
                    responseOk = this.Port.UploadToUnit_StandardProtocol(
                            4144,
                            imuData,
                            this.GetOriginalEeprom().Skip(4144).Take(imuData.Count).ToList(),
                            false
                        );
                }

                // Locks whenever this call did the unlocking, even when one of the uploads failed.
                if (unlock)
                {
                    this.Port.Lock_StandardProtocol();
                }
            }

            if (responseOk)
            {
                if (unlock)
                {
                    // The refreshed old settings and module list are needed only after a full
                    // session; a nested write leaves them to its caller.
                    CopyAdasOldSettings(hasChanged, ref adasRef, adasCanData, adasData);

                    this.Port.LogOnError.StopLogging(true);
                    thisAsApi.RefreshAvailableApiModules();
                    this.RaisePropertyChangedOnUI("Modules");

                    // Warns only if the filter was initialised before the write, the IMU is in
                    // use, and the filter now reports it is not initialised.
                    if (needToInitialiseKalmanFilter && this.KalmanFilter.IsImuInUse && !this.IsImuKalmanFilterInitialised())
                    {
                        InformUserKalmanFilterHasBeenReset("");
                    }
                }
                else if (originalEEprom != null)
                {
                    // Copies the uploaded CAN and IMU bytes into the caller's original image, so
                    // it matches the unit when the caller compares against it later.
                    this.SetOriginalEepromAfterAdasUpdate(originalEEprom, 7652, adasCanData);
                    this.SetOriginalEepromAfterAdasUpdate(originalEEprom, 4144, imuData);
                }
            }
            else
            {
                // A failure is shown as a sliding message box sent through the messenger, not as a
                // modal dialog.
                var box = new MessageBoxMessage(null) { Buttons = MessageBoxButton.OK, Title = BaseModulesResources.Warning, Text = VBox4Resources.FailedToWriteAdasSettings, CloseButtonVisibility = Visibility.Collapsed };
                Messenger.Default.Send(box, "SlidingMessageBoxMessage");
            }

            // This cleanup runs on both the success and failure paths, so progress text and flags
            // are always reset.
            thisAsApi.IsUpdatingModuleInformation = false;
            this.Port.ProgressText = string.Empty;
            if (unlock)
            {
                this.IsBusy = false;
            }
            
            Messenger.Default.Send(Messages.FlashStatus);

            if (!wasWriting)
            {
                this.IsWritingToUnit = false;
            }

            return responseOk;
        }

        /// <summary>
        /// Creates the ADAS.
        /// </summary>
        /// <returns>ADAS attach to this module.</returns>
        public Adas CreateAdas()
        {
            // Builds the ADAS object over the model's ADAS settings and CAN list, and hands it the
            // local datum getters. It then subscribes to ADAS and target list changes so that
            // mode, CAN and robot checks follow edits.
            var adas = new Adas(this, 0x10B8, null, this._model.eeprom.AdasSettings, 0x10b8, this.AdasCan, this.GetLocalDatum, this.GetOldLocalDatum);
            adas.PropertyChanged += this.AdasPropertyChanged;
            adas.VBoxTargets.PropertyChanged += this.AdasVBoxTargets_PropertyChanged;
            return adas;
        }

        private void AdasCanPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The CanId_t entry is found from the sender's DefaultIdentifier and passed by ref, so
            // the shared handler updates the EEPROM entry in place; the cast requires the sender
            // to be a StandardCanOutputChannel.
            CanId_t_PropertyChanged(sender, e, ref this.GetCanid_t((int)((StandardCanOutputChannel)sender).DefaultIdentifier));
        }

        private void AdasPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Adas adas)
            {
                switch (e.PropertyName)
                {
                    case nameof(Adas.CurrentAdasModeNewFormat):
                        // Roof mount low dynamics mode follows ADAS: on for any non-zero mode and
                        // off for zero, but only when the option is supported and the IMU is in
                        // use.
                        if (kalmanFilter?.RoofMountOptions != null && kalmanFilter.RoofMountOptions.SupportsAdasLowDynamicsMode && kalmanFilter.IsImuInUse)
                        {
                            kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = (uint)adas.CurrentAdasModeNewFormat != 0;
                        }

                        break;

                    case nameof(Adas.CanOutputV2):
                        // Changing the ADAS CAN output list refreshes the identifiers that depend
                        // on it.
                        this.UpdateCanId317And318();
                        break;
                }
            }
        }

        private void AdasVBoxTargets_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, nameof(Adas.VBoxTargets.Targets)))
            {
                // A changed target list can invalidate the robot mode, so the ADAS part of those
                // settings is checked again.
                this.AreRobotModeSettingsStillOk(RobotSettingToCheck.AdasValid);
            }
        }

        /// <summary>
        /// Gets the Adas EEProm section
        /// </summary>
        /// <returns>byte array containing the Adas section of the EEPRom.</returns>
        byte[] IAdasV2.GetAdasEeprom()
        {
            return StructureFunctions.StructureToByteArray(this._model.eeprom.AdasSettings);
        }

        /// <summary>
        /// Overwrites oldData from address onward with data. Example: address 4144 with 10 bytes
        /// writes indices 4144 to 4153, so oldData must hold at least 4154 bytes or the method
        /// throws before changing anything.
        /// </summary>
        private void SetOriginalEepromAfterAdasUpdate(List<byte> oldData, int address, List<byte> data)
        {
            if (address + data.Count > oldData.Count)
            {
                throw new ArgumentOutOfRangeException();
            }

            foreach (byte t in data)
            {
                oldData[address++] = t;
            }
        }

        void IAdasV2.UpdateAdasModel(ADAS_EEprom_t newData)
        {
            // The stored settings are rebuilt from newData's serialised bytes rather than assigned
            // directly. Signposts and static targets then take the new reference as their
            // original, so their positions are measured against it.
            this._model.eeprom.AdasSettings = (ADAS_EEprom_t)StructureFunctions.Create(StructureFunctions.StructureToByteArray(newData), typeof(ADAS_EEprom_t));
            this.Adas.SignPosts.SetOriginalReference(this._model.eeprom.AdasSettings.Reference);
            this.Adas.StaticTargets.SetOriginalReference(this._model.eeprom.AdasSettings.Reference);
        }

        #endregion
        #region Bluetooth

        /// <summary>
        /// Gets the version of the bluetooth firmware installed on the unit.
        /// </summary>
        /// <returns>A string containing the version of the bluetooth firmware installed on the unit.</returns>
        public string GetBluetoothFirmware()
        {
            // Delegates to the port; no caching happens here.
            return this.Port.GetBluetoothFirmware();
        }
        #endregion

        #region Can Bus Usage

        /// <summary>
        /// Gets the CAN usage for the output CAN channels in percent.
        /// </summary>
        public double CanBusUsage { get; private set; }

        private void UpdateCanBusUsage()
        {
            // Each enabled frame counts 118 bits when standard or 131 when extended, plus one
            // fixed 118-bit frame. Example: two standard channels give 118 + 236 = 354 bits.
            var spaces = 118
                // Normal channels and CAN Pass channels
                        + this.VBoxCan.Output.Sum(c => c.IsInUse ? c.IsExtended ? 131 : 118 : 0)
                        + this.CanPassThrough.Channels.Sum(c => c.IsInUse ? c.IsExtended ? 131 : 118 : 0)
                // ADAS channels
                        + this.Adas.CanOutputV2.Sum(can => can.Messages.Sum(msg => msg.IsInUse ? msg.IsExtended ? 131 : 118 : 0))
                ;

            var bitRate = this.GetCANBitRateForCanUsage();
            // Multiplying by PreviewTimerUpdate (100) before dividing by the bit rate turns bits
            // per bit rate into a percentage, e.g. 354 × 100 / bit rate.
            this.CanBusUsage = (spaces * PreviewTimerUpdate) / bitRate;

            this.RaisePropertyChanged("CanBusUsage");
        }
        #endregion

        #region CanPassThrough

        /// <summary>
        /// Gets the CAN pass through settings.
        /// </summary>
        public CanPassThrough CanPassThrough
        {
            get
            {
                if (canPassThrough == null)
                {
                    // Enabled EEPROM entries become (identifier including the extended flag, true,
                    // the two source channels); disabled ones become (0, false, null, null), so
                    // every EEPROM slot keeps its index in Channels.
                    canPassThrough = new CanPassThrough(this, this.CheckLogEnabledStatus, this.IsVBoxCanEnabled, this._model.eeprom.CanPassThrough.Select(cp => cp.CanId.Enabled ? (cp.CanId.IdIncludingXtd, true, this.GetOneChannelForCanUsage(cp.Channel[0]), this.GetOneChannelForCanUsage(cp.Channel[1])) : (0u, false, null, null)).ToArray());
                    canPassThrough.Channels.ForEach(channel =>
                    {
                        channel.PropertyChanged += this.CanPassThroughChannel_PropertyChanged;
                    });
                    // The robot reference is copied once at creation; replacing the object through
                    // the setter skips this step and the channel subscriptions.
                    canPassThrough.Robot = this.Robot;
                }

                return canPassThrough;
            }

            set
            {
                canPassThrough = value;
                this.RaisePropertyChanged("CanPassThrough");
            }
        }

        /// <summary>
        /// Gets the Channel Mapping from the display data.
        /// </summary>
        public List<Tuple<int, int>> ChannelMapping
        {
            // Always returns null for CAN Pass Through.
            get { return null; }
        }

        private void CanPassThroughChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is CanPassThroughChannel channel)
            {
                // The channel's position in Channels is also its EEPROM slot and its bit in
                // CanPassThroughUsage.
                var i = this.CanPassThrough.Channels.IndexOf(channel);
                switch (e.PropertyName)
                {
                    case nameof(channel.Identifier):
                        // Identifier, extended and in-use changes signal a changed transmit
                        // identifier; only extended and in-use changes alter the bus usage
                        // estimate.
                        this.RaisePropertyChanged(nameof(this.CanTxIdentifierChanged));
                        this._model.eeprom.CanPassThrough[i].CanId.Id = channel.Identifier;
                        break;
                    case nameof(channel.IsExtended):
                        this.RaisePropertyChanged(nameof(this.CanTxIdentifierChanged));
                        this.UpdateCanBusUsage();
                        this._model.eeprom.CanPassThrough[i].CanId.Extended = channel.IsExtended;
                        break;
                    case nameof(channel.IsInUse):
                        this.RaisePropertyChanged(nameof(this.CanTxIdentifierChanged));
                        this.UpdateCanBusUsage();
                        this._model.eeprom.CanPassThrough[i].CanId.Enabled = channel.IsInUse;
                        // Switching a slot on or off updates the usage flags of both source
                        // channels.
                        CheckUsage(0, channel.IsInUse, channel.Channel0, channel.OldChannel0);
                        CheckUsage(1, channel.IsInUse, channel.Channel1, channel.OldChannel1);
                        break;
                    case nameof(channel.Channel0):
                        this._model.eeprom.CanPassThrough[i].Channel[0] = AvailableChannel.GetChannel_tFromAvailableChannel(channel.Channel0);
                        CheckUsage(0, channel.IsInUse, channel.Channel0, channel.OldChannel0);
                        break;
                    case nameof(channel.Channel1):
                        this._model.eeprom.CanPassThrough[i].Channel[1] = AvailableChannel.GetChannel_tFromAvailableChannel(channel.Channel1);
                        CheckUsage(1, channel.IsInUse, channel.Channel1, channel.OldChannel1);
                        break;
                }

                // Runs after every channel property change, including ones not handled above.
                this.AreRobotModeSettingsStillOk(RobotSettingToCheck.Computed);
                // Slot i owns bit 1 << i, so slot 2 owns bit 4. When in use, it sets the bit on
                // the new channel, or clears it on the old channel if the new one is not an API
                // channel. When not in use, it clears the bit on the new channel.
                void CheckUsage(int channelIndex, bool isInUse, AvailableChannel newChannel, AvailableChannel oldChannel)
                {
                    if (isInUse)
                    {
                        /* Set the channel using flags */
                        if (newChannel?.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> currentChannel)
                        {
                            currentChannel.Item2.CanPassThroughUsage |= (CanPassThroughUsage)(1 << i);
                        }
                        else if (oldChannel?.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> previousChannel)
                        {
                            previousChannel.Item2.CanPassThroughUsage &= ~(CanPassThroughUsage)(1 << i);
                        }
                    }
                    else
                    {
                        if (newChannel?.Channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> currentChannel)
                        {
                            currentChannel.Item2.CanPassThroughUsage &= ~(CanPassThroughUsage)(1 << i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every pass-through slot into the EEPROM image. It indexes Channels by the EEPROM
        /// array length, so Channels must hold at least that many entries.
        /// </summary>
        void ICanPassThrough.GetCanPassThroughDataForEeprom()
        {
            for (int i = 0; i < this._model.eeprom.CanPassThrough.Length; i++)
            {
                if (this.CanPassThrough.Channels[i].IsInUse)
                {
                    this._model.eeprom.CanPassThrough[i].CanId.Enabled = true;
                    this._model.eeprom.CanPassThrough[i].CanId.Id = this.CanPassThrough.Channels[i].Identifier;
                    this._model.eeprom.CanPassThrough[i].CanId.Extended = this.CanPassThrough.Channels[i].IsExtended;
                    this._model.eeprom.CanPassThrough[i].Channel[0] = AvailableChannel.GetChannel_tFromAvailableChannel(this.CanPassThrough.Channels[i].Channel0);
                    this._model.eeprom.CanPassThrough[i].Channel[1] = AvailableChannel.GetChannel_tFromAvailableChannel(this.CanPassThrough.Channels[i].Channel1);
                }
                else
                {
                    // Disabled slots are written with identifier 0, not extended, and each source
                    // channel with ModuleId 0 and Index 0xFF, so no stale data stays in the image.
                    this._model.eeprom.CanPassThrough[i].CanId.Enabled = false;
                    this._model.eeprom.CanPassThrough[i].CanId.Id = 0;
                    this._model.eeprom.CanPassThrough[i].CanId.Extended = false;
                    for (int j = 0; j < this._model.eeprom.CanPassThrough[i].Channel.Length; j++)
                    {
                        this._model.eeprom.CanPassThrough[i].Channel[j].ModuleId = 0;
                        this._model.eeprom.CanPassThrough[i].Channel[j].Index = 0xFF;
                    }
                }
            }
        }
        #endregion

        public ReadOnlyCollection<ICanPortSettings> CanPorts
        {
            get
            {
                if (this.canPorts == null)
                {
                    // One internal CAN port built from CanBusSettings and two CAN FD ports built
                    // from CanFdSettings, in that fixed order.
                    var allPorts = new List<ICanPortSettings>(3)
                    {
                        (ICanPortSettings) new CanPort(
                            CanPortType.VCI1,
                            CanChipType.Internal,
                            66,
                            NumberOfSamples.One,
                            this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr0,
                            this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr1,
                            this._model.eeprom.CanBusSettings.Vci1Settings.TerminationEnabled,
                            this.LogOptions.AvailableLogRates,
                            GetCanPortUpdateRate((float)this._model.eeprom.CanBusSettings.UpdateRateHz)),
                        new CanFdPort(
                            CanPortType.CanFd1,
                            this._model.eeprom.CanFdSettings.CanFd1BusName,
                            this._model.eeprom.CanFdSettings.CanFd1Settings.IsEnabled,
                            this._model.eeprom.CanFdSettings.CanFd1Settings.IsLoggingEnabled,
                            this._model.eeprom.CanFdSettings.CanFd1Settings.IsTerminationEnabled,
                            (DefaultBaudRate)this._model.eeprom.CanFdSettings.CanFd1BaudRate,
                            (DefaultBaudRate)this._model.eeprom.CanFdSettings.CanFd1DataRate),
                        new CanFdPort(
                            CanPortType.CanFd2,
                            this._model.eeprom.CanFdSettings.CanFd2BusName,
                            this._model.eeprom.CanFdSettings.CanFd2Settings.IsEnabled,
                            this._model.eeprom.CanFdSettings.CanFd2Settings.IsLoggingEnabled,
                            this._model.eeprom.CanFdSettings.CanFd2Settings.IsTerminationEnabled,
                            (DefaultBaudRate)this._model.eeprom.CanFdSettings.CanFd2BaudRate,
                            (DefaultBaudRate)this._model.eeprom.CanFdSettings.CanFd2DataRate)
                    };
                    this.canPorts = new ReadOnlyCollection<ICanPortSettings>(allPorts);
                    // FD ports report to CanFdPort_PropertyChanged and every other port to
                    // CanPort_PropertyChanged, so each edit reaches the settings block it came
                    // from.
                    foreach (ICanPortSettings canPortSetting in this.canPorts)
                    {
                        if (canPortSetting is CanFdPort)
                        {
                            canPortSetting.SubscribeToPropertyChangedEvent(this.CanFdPort_PropertyChanged);
                        }
                        else
                        {
                            canPortSetting.SubscribeToPropertyChangedEvent(this.CanPort_PropertyChanged);
                        }
                    }
                }

                return this.canPorts;
            }
        }
    }
}
