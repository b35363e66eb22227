/*
 * Keeps a VBox unit's settings view model in step with its in-memory EEPROM image
 * (`_model.eeprom`), and handles the unit's lifetime from construction to disposal. The
 * constructor builds commands and hooks the vehicle database. It registers four messenger
 * handlers, initialises IMU and robot setup, recomputes CAN bus usage and rewrites some lines of
 * the `Information` list. `DisposeOfThis` unregisters those same four handlers and, when a reload
 * is flagged, asks the port to reload the EEPROM. CAN-related change handlers copy UI values into
 * the EEPROM structures, and successful writes or new original EEPROM data refresh a backup
 * settings file under `BackUpFolder`.
 */
namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using GalaSoft.MvvmLight.Messaging;
    using global::VBox.Setup.Ios;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi;
    using Melmevo.DataSource;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
    using Melmevo.VBox.Setup.Eeprom;
    using Melmevo.VBox.Setup.SupportedRobot.Types;
    using Melmevo.VBox.Setup.SupportedRobot.Types.AbdAebs;
    using Melmevo.VBox.Setup.Helpers;

    using EepromDefinition = Melmevo.VBox.Setup.Eeprom.VBox4.EepromDefinition;
    using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
    using StructureFunctions = Melmevo.Core.StructureFunctions;

    public partial class ViewModel : VBoxModule,
        IGetRevisions,
        IImu,
        ISupportsRestoreLastConfiguration,
        ISupportsReloadEepromV2,
        ISupportsReadOnlyModules,
        IChannelInfo_tWheelSpeedInput,
        IDualAntenna,
        IWheelSpeedInput,
        IRobotSetup,
        IRobotBlend,
        IAdasV2,
        IAdas,
        IVBoxApi,
        IRealTimeClock,
        ICanBusUsage,
        ICanPorts,
        IElevationMask,
        ISupportsInternalA2DCalibration,
        ICanPassThrough,
        ICurrentUniversalLeapSeconds,
        IOutputConfigure,
        ISupportsPitchRollCalibration,
        IDebugMode,
        IKalmanFilter,
        IMediaApi,
        IBluetooth,
        IEthernet,
        IGpsEngineAlwaysRunning,
        IVehicleDataBase,
        IDataErrorInfo
    {
        /// <summary>
        /// Mirrors `VBoxCan` property changes into `_model.eeprom.CanBusSettings`; a sender that is
        /// not a `VBoxCan` and any unlisted property name leave the EEPROM untouched.
        /// </summary>
        private void VBoxCan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var vboxCan = sender as VBoxCan;

            if (vboxCan == null)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "BitTimingSetting":
                    {
                        // Both bit-timing register bytes are stored before `UpdateCanBusUsage`
                        // runs, so the usage figure is recomputed from the new timing.
                        this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr0 = vboxCan.Btr0;
                        this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr1 = vboxCan.Btr1;
                        UpdateCanBusUsage();
                        break;
                    }

                case "ActiveTermination":
                    {
                        // `ActiveTermination` is read as bit flags: bit 0 drives CAN1 and bit 1
                        // drives VCI1, so 3 enables both, 2 enables only VCI1 and 0 disables both.
                        this._model.eeprom.CanBusSettings.Can1Settings.TerminationEnabled = 0 != ((int)vboxCan.ActiveTermination & 1);
                        this._model.eeprom.CanBusSettings.Vci1Settings.TerminationEnabled = 0 != ((int)vboxCan.ActiveTermination & 2);
                        AreRobotModeSettingsStillOk(RobotSettingToCheck.CanTermination);
                        break;
                    }

                case "IsCanDelayEnabled":
                    {
                        // The EEPROM stores this flag as -1 for enabled and 0 for disabled rather
                        // than 1/0.
                        this._model.eeprom.CanBusSettings.StablilisedOutput = vboxCan.IsCanDelayEnabled ? -1 : 0;
                        break;
                    }

                case "CanBusConfiguration":
                    {
                        // The configuration value is repeated into all four bytes of
                        // `Orientation`, e.g. 1 becomes 0x01010101 and 2 becomes 0x02020202.
                        this._model.eeprom.CanBusSettings.Orientation = (int)vboxCan.CanBusConfiguration << 24 | (int)vboxCan.CanBusConfiguration << 16 | (int)vboxCan.CanBusConfiguration << 8 | (int)vboxCan.CanBusConfiguration;
                        this.AreRobotModeSettingsStillOk(RobotSettingToCheck.CanOrientation);
                        // The original EEPROM bytes are re-parsed into an `EepromDefinition` on
                        // each change. `SetCanBusConfigurationNowQuery` is called only when the
                        // new orientation differs from the value the unit was read with, so
                        // switching back to the original value skips it.
                        if ((int)this._model.eeprom.CanBusSettings.Orientation != ((EepromDefinition)StructureFunctions.Create(this.GetOriginalEeprom(), typeof(EepromDefinition))).CanBusSettings.Orientation)
                        {
                            vboxCan.SetCanBusConfigurationNowQuery();
                        }
                        break;
                    }
                case "UpdateRateHz":
                    {
                        // Maps the enum to a float rate in Hz; any value not listed, including a
                        // 100 Hz setting, falls through to the 100.0 default.
                        switch (vboxCan.UpdateRateHz)
                        {
                            case LogRate.FiftyHz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 50.0f;
                                break;

                            case LogRate.TwentyHz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 20.0f;
                                break;

                            case LogRate.TenHz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 10.0f;
                                break;

                            case LogRate.FiveHz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 5.0f;
                                break;

                            case LogRate.OneHz:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 1.0f;
                                break;

                            default:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 100.0f;
                                break;
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Accepts only identifiers 0x313 and 0x323 and throws `ArgumentException` for any other.
        /// The first output matching byte order, default identifier and extended flag is switched
        /// off, and its `CanId_t` entry is written back. If no channel matches, or it is already
        /// unused, nothing is written.
        /// </summary>
        private void DisableCanId(int identifier, bool isExtended, ByteOrder byteOrder)
        {
            if (identifier != 0x313 && identifier != 0x323)
            {
                throw new ArgumentException("identifier not handled", nameof(identifier));
            }

            var canOutputChannel = this.VBoxCan.Output.FirstOrDefault(o => o.ByteOrder == byteOrder && o.DefaultIdentifier == identifier && o.DefaultIsExtended == isExtended);
            if (canOutputChannel?.IsInUse == true)
            {
                canOutputChannel.IsInUse = false;
                // The EEPROM address is 7616 plus the identifier's offset from 0x301 times the
                // `CanId_t` size, e.g. 0x313 is entry 18 and 0x323 is entry 34.
                UpdateEeprom(new List<(int Address, List<byte> Val)>
                {
                    (7616 + (identifier - 0x301) * Marshal.SizeOf(typeof(CanId_t)), new List<byte>(StructureFunctions.StructureToByteArray(GetCanid_t(identifier))))
                });
            }
        }

        /// <summary>
        /// Only this class can replace the database; each replacement raises a change notification.
        /// </summary>
        public VehicleEcuDataBase VehicleDataBase
        {
            get
            {
                return this.vehicleDataBase;
            }
            private set
            {
                this.vehicleDataBase = value;
                this.RaisePropertyChanged("VehicleDataBase");
            }
        }

        /// <summary>
        /// Setting this also raises `CanDataBase`, so bindings to either name are refreshed.
        /// </summary>
        public VehicleEcuDataBase VehicleEcuDataBaseInUse
        {
            get
            {
                return this.vehicleEcuDataBaseInUse;
            }
            set
            {
                this.vehicleEcuDataBaseInUse = value;
                this.RaisePropertyChanged("VehicleEcuDataBaseInUse");
                this.RaisePropertyChanged("CanDataBase");
            }
        }

        /// <summary>
        /// A fixed limit of 70 percent for CAN bus usage.
        /// </summary>
        public double CanBusUsageMaximumPercentage { get; } = 70;

        /// <summary>
        /// Has no setter. `CanId_t_PropertyChanged` raises a change notification for it whenever a
        /// CAN output channel it handles changes.
        /// </summary>
        public bool CanTxIdentifierChanged
        {
            get;
        }

        private bool? AutoEnableDualAntennaTxIdentifiers
        {
            get;
            set;
        } = false;

        private bool? AutoEnableKalmanFilterAttitudeTxIdentifiers
        {
            get;
            set;
        } = false;

        private LocalDatumSurveyType SurveyType
        {
            get;
            set;
        } = LocalDatumSurveyType.Hardware;

        private List<string> InvalidDirectoryNames = new List<string> { "CON", "PRN", "LPT1", "COM1" };

        public ObservableCollection<MediaEntry> DirectoryList { get; private set; } = new ObservableCollection<MediaEntry>();

        private bool ShowCalibrationLossWarningRequired = true;

        private string PropertyToIgnore = string.Empty;

        private AdasPoint abdPedestrianCollisionPoint = AdasPoint.PointNotSet;

        /// <summary>
        /// Starts from robot mode disabled with a standard robot attached to the VBox.
        /// `OnUpdateSuccess` updates it after each successful write.
        /// </summary>
        private RobotSetup.OldSettings OldRobotSettings
        {
            get;
            set;
        } = new RobotSetup.OldSettings(RobotMode.Disabled, RobotSubMode.StandardRobot, RobotVehicleType.RobotAttachedToVBox, AdasPoint.PointNotSet);

        public Summary RobotSummary
        {
            get;
            private set;
        } = new Summary(Melmevo.VBox.Setup.Properties.VBox4Resources.Robot, String.Empty);

        /// <summary>
        /// Resolves to Melmevo\VBOX Setup\Backup under the machine-wide application data folder;
        /// both `SetOriginalEeprom` overloads and `OnUpdateSuccess` write the backup file here.
        /// </summary>
        private readonly string BackUpFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "VBOX Setup", "Backup");
        /// <summary>
        /// Per-record cache of channel tuples (name, friendly name, rate, scale factor, status, raw
        /// data), keyed by `RecordId`.
        /// </summary>
        private Dictionary<RecordId, IList<(string Name, string FriendlyName, float Rate, float ScaleFactor, ChannelStatusBits ChannelStatus, byte[] Data)>> AvailableChannelsCache = new Dictionary<RecordId, IList<(string Name, string FriendlyName, float Rate, float ScaleFactor, ChannelStatusBits ChannelStatus, byte[] Data)>>();

        private object ModuleLock = new object();

        private object RefreshModuleLock = new object();

        private object PreviewLock = new object();

        /// <summary>
        /// Captured once when the object is built; it stays null if no WPF `Application` or
        /// dispatcher exists at that moment.
        /// </summary>
        private Dispatcher dispatcher = Application.Current != null && Application.Current.Dispatcher != null ? Application.Current.Dispatcher : null;

        /// <summary>
        /// This is hard coded, cannot find a cleaner way...
        /// </summary>
        public int MaximumNumberOfChannelsThatCanBeSentOverSerial { get; } = 32;

        /// <summary>
        /// MEF builds the view model from the exported `ModuleSetup`. The base class receives this
        /// assembly, so members such as `SubType`, `Port` and `Information` come from it.
        /// </summary>
        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // Recent files are filtered to "VBOX4", file type 107 and the subtypes from
            // `AllowedSettingsFileSubTypes`, which differ for ADAS and non-ADAS units.
            this.RecentConfigurationFiles = new RecentFilesViewModel(new List<string> { "VBOX4", }, (107, this.AllowedSettingsFileSubTypes), this.BackupFileName);
            this.SaveCanOutputToDbc = new MelmevoCommand(ExecuteSaveCanOutputToDbc, CanSaveCanOutputToDbc);
            this.ResetDefaultSettings = new MelmevoCommand(ExecuteResetDefaultSettings, CanResetDefaultSettings);
            this.vehicleDataBase = new VehicleEcuDataBase(false);
            // A change of `Source` is copied to the wheel speed database when wheel speed input is
            // supported and that database exists, then `CanDataBase` is raised. A change of `Data`
            // rechecks it for recognised wheel speed channel names.
            this.vehicleDataBase.PropertyChanged += (s, e) =>
            {
                if (String.Equals(e.PropertyName, nameof(VehicleEcuDataBase.Source)))
                {
                    if (IsWheelSpeedInputSupported && this.wheelSpeedVehicleDataBase != null)
                    {
                        this.wheelSpeedVehicleDataBase.Source = VehicleDataBase.Source;
                    }

                    this.RaisePropertyChanged("CanDataBase");
                }
                else if (String.Equals(e.PropertyName, nameof(VehicleEcuDataBase.Data)))
                {
                    VehicleEcuDataBase.CheckDataBaseForRecognisedWheelSpeedChannelNames(this.vehicleDataBase.Data);
                }
            };

            // The wheel speed database is created only on supporting units, which is why the
            // handler above null-checks it.
            if (IsWheelSpeedInputSupported)
            {
                this.CreateWheelSpeed();
            }

            // Each of the four registrations here must be matched by an `Unregister` with the same
            // message type in `DisposeOfThis`, or the messenger keeps delivering to this instance.
            Messenger.Default.Register<RecentFileActionMessage>(
                this,
                this.RecentConfigFile
                );

            Messenger.Default.Register<(string Label, VciChannelLongName[] LongNames, ChannelInfo_t[] ChannelInfos)>(
                this,
                this.WheelSpeedInputsSelected
                );

            Messenger.Default.Register<(Melmevo.Geodetics.Geodetic Coord, Melmevo.Geodetics.Geodetic? Fix, Type Satellite)>(
                this,
                this.OnDatumSet
                );

            Messenger.Default.Register<(CalibrationType PreviousType, CalibrationType NewType)>(
                this,
                this.OnCalibrationModeChanged
                );

            this.RestoreFromBackUp = new MelmevoCommand(ExecuteRestoreFromBackUp, CanRestoreFromBackUp);
            // GPS is stopped through the port before the IMU and robot setup are initialised and
            // before CAN bus usage and the local datum are checked.
            this.Port.StopGPS(false, true);
            ((IImu)this).Initialize();
            ((IRobotSetup)this).Initialize();
            this.UpdateCanBusUsage();
            this.CheckForLocalDatum();

            // Rewrites the serial number line with six zero-padded digits, e.g. 1234 becomes
            // "001234"; nothing happens if no such line exists.
            var serialNumberInformation = this.Information.FirstOrDefault(l => l.StartsWith(Properties.BaseModulesResources.SerialNumber + " : "));
            if (string.IsNullOrEmpty(serialNumberInformation) == false)
            {
                int index = this.Information.IndexOf(serialNumberInformation);
                this.Information[index] = Properties.BaseModulesResources.SerialNumber + " : " + this.SerialNumber.ToString("000000");
            }

            // Inserts a blank line before the first "Firmware :" header to separate it from the
            // lines above.
            var header = this.Information.FirstOrDefault(l => String.Equals(l, "Firmware :"));
            if (string.IsNullOrEmpty(header) == false)
            {
                var index = this.Information.IndexOf(header);
                this.Information.Insert(index, string.Empty);
            }

            // Takes the text two characters after the first ':' as the Bluetooth firmware, e.g.
            // "label : 1.2" gives "1.2", and removes that line. The firmware then replaces the
            // value on the WiFi line; if there is no WiFi line, the value is dropped.
            var btComms = this.Information.FirstOrDefault(l => l.StartsWith(Melmevo.Comms.Serial.Properties.Resources.BluetoothFirmware));
            if (!string.IsNullOrEmpty(btComms))
            {
                var btFirmware = btComms.Substring(btComms.IndexOf(':') + 2);
                this.Information.Remove(btComms);

                var wifiInformation = this.Information.FirstOrDefault(l => l.StartsWith(Melmevo.Comms.Serial.Properties.Resources.BluetoothWifi));
                if (!string.IsNullOrEmpty(wifiInformation))
                {
                    var index = this.Information.IndexOf(wifiInformation);
                    this.Information[index] = Melmevo.Comms.Serial.Properties.Resources.BluetoothWifi + " : " + btFirmware;
                }
            }

            this.CreateEthernet();
        }

        /// <summary>
        /// The finalizer routes through `Dispose`; the `disposed` check in `DisposeOfThis` stops a
        /// second pass from repeating the teardown.
        /// </summary>
        ~ViewModel()
        {
            this.Dispose();
        }

        /// <summary>
        /// Marks the model busy, removes the messenger handlers, and asks the unit to reload its
        /// EEPROM when either reload flag is set, before the base teardown runs.
        /// </summary>
        protected override void DisposeOfThis()
        {
            if (!this.disposed)
            {
                this.IsBusy = true;

                Messenger.Default.Unregister<RecentFileActionMessage>(
                    this,
                    this.RecentConfigFile
                    );

                Messenger.Default.Unregister<(string Label, VciChannelLongName[] LongNames, ChannelInfo_t[] ChannelInfos)>(
                    this,
                    this.WheelSpeedInputsSelected
                    );

                Messenger.Default.Unregister<(Melmevo.Geodetics.Geodetic Coord, Melmevo.Geodetics.Geodetic? Fix, Type Satellite)>(
                    this,
                    this.OnDatumSet
                    );

                Messenger.Default.Unregister<(CalibrationType PreviousType, CalibrationType NewType)>(
                    this,
                    this.OnCalibrationModeChanged
                    );

                // Either flag triggers the reload. Only the API flag first rechecks channels sent
                // over CAN, passing no dispatcher.
                if (this.ReloadEepromRequired || ((IVBoxApi)this).ReloadEepromRequired)
                {
                    if (((IVBoxApi)this).ReloadEepromRequired)
                    {
                        this.CheckSendOverCanChannels(dispatcher: null);
                    }

                    this.Port.ReloadEEPROM_StandardProtocol(string.Empty);
                }

                base.DisposeOfThis();
            }
        }

        /// <summary>
        /// True as soon as any module has `VbbId` `Attitude`; false when `modules` is null or has
        /// no such entry.
        /// </summary>
        public bool ImuAttitudeAvailable
        {
            get
            {
                var attitudeAvailable = false;

                if (this.modules != null)
                {
                    foreach (var module in this.modules.Where(m => m.VbbId == RecordId.Attitude))
                    {
                        attitudeAvailable = true;
                        break;
                    }
                }

                return attitudeAvailable;
            }
        }

        /// <summary>
        /// Units with `SubType` 100 or 101 are treated as ADAS units.
        /// </summary>
        public bool IsAdasUnit
        {
            get
            {
                return this.SubType == 100 || this.SubType == 101;
            }
        }


        /// <summary>
        /// Returns a new list on each call: subtypes 97, 98 and 99 for standard units, and 100 and
        /// 101 for ADAS units.
        /// </summary>
        private List<byte> AllowedSettingsFileSubTypes
        {
            get
            {
                if (!this.IsAdasUnit)
                {
                    return new List<byte>
                    {
                        97,
                        98,
                        99
                    };
                }

                return new List<byte>
                {
                    100,
                    101
                };
            }
        }

        public bool IsTranslationOfImuWhenRoofMountNotEnabledSupported => true;

        public RecentFilesViewModel RecentConfigurationFiles { get; private set; }

        public ICommand ResetDefaultSettings { get; private set; }

        /// <summary>
        /// Returns true while translation is supported. Otherwise it needs a CAN module using an
        /// IMU output identifier with an extended id, and a missing module list yields false.
        /// </summary>
        public bool RoofMountImu04Available
        {
            get
            {
                if (!this.IsTranslationOfImuWhenRoofMountNotEnabledSupported)
                {
                    return CanModules?.Modules?.Any(m => Model.ImuOutputIdentifiers.Contains(m.IdentifierConfiguration.Identifier) && m.Extended) == true;
                }

                return true;
            }
        }

        public ICommand SaveCanOutputToDbc { get; private set; }

        /// <summary>
        /// Gets TotalChannelsBeingSentOverSerial.
        /// </summary>
        public override int TotalChannelsBeingSentOverSerial
        {
            get
            {
                // Adds the ADAS V2 serial channel count to the CAN modules' serial count, which is
                // 0 when `CanModules` is null. The type test succeeds because this class
                // implements `IAdasV2`.
                var totalChannelsBeingSentOverSerial = CanModules?.TotalChannelsBeingSentSerially ?? 0;
                if (this is IAdasV2 adasV2)
                {
                    totalChannelsBeingSentOverSerial += adasV2.ChannelsBeingSentOverSerialCount;
                }

                return totalChannelsBeingSentOverSerial;
            }
        }

        /// <summary>
        /// Gets ADAS channels
        /// </summary>
        private List<StandardCanOutputChannel> AdasCan
        {
            // Builds a new list on every read: one output channel per default ADAS V2 CAN message,
            // with a handler attached to each new channel.
            get
            {
                var result = new List<StandardCanOutputChannel>();
                List<ChannelNameAndLength> channels = new List<ChannelNameAndLength>();
                int totalChannelLength = 0;
                foreach (var can in DefaultAdasV2CanOutput.AllCan)
                {
                    // Finds the EEPROM field named "CanId" plus the identifier in at least two
                    // uppercase hex digits, e.g. 0x5A gives "CanId5A"; `Single` throws if no such
                    // field exists.
                    var canId = (CanId_t)this._model.eeprom.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Single(c => string.Equals(c.Name, "CanId" + can.Identifier.ToString("X2"))).GetValue(this._model.eeprom);
                    channels = new List<ChannelNameAndLength>();
                    totalChannelLength = 0;
                    for (int i = 0; i < can.Signals.Length; i++)
                    {
                        channels.Add(new ChannelNameAndLength(can.Signals[i].DisplayName, (int)((CanSignal)can.Signals[i].Signal).Length, can.Signals[i].Description));
                        totalChannelLength += ((CanSignal)can.Signals[i].Signal).Length;
                    }

                    // Signal lengths are summed and padded to 64 with an Unused entry, e.g.
                    // signals of 16, 16 and 8 add a 24-long Unused entry; totals of 64 or more add
                    // nothing.
                    if (totalChannelLength < 64)
                    {
                        channels.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 64 - totalChannelLength, Melmevo.VBox.Setup.Properties.VBoxCan.Unused));
                    }

                    result.Add(new StandardCanOutputChannel(UnitType, Version, (uint)can.Identifier, canId.IdIncludingXtd, canId.Enabled, IsVciCanUseEnabled, CanBusType.Can1 | CanBusType.Vci1, channels.ToArray()));
                    (result[result.Count - 1] as System.ComponentModel.INotifyPropertyChanged).PropertyChanged += AdasCanPropertyChanged;
                }

                return result;
            }
        }

        /// <summary>
        /// After the base class stores the original EEPROM, the backup settings file is rewritten
        /// from it.
        /// </summary>
        public override void SetOriginalEeprom(byte[] data)
        {
            base.SetOriginalEeprom(data);
            this.CreateBackUpSettingsFile(this.BackUpFolder, this.SerialNumber);
        }

        bool ISupportsReloadEepromV2.IsReloadEepromV2Supported
        {
            get
            {
                // `CompareTo` returning anything but -1 means the firmware version is equal to or
                // newer than `ReloadEepromV2`.
                return this.Version.CompareTo(FirmwareSupport.ReloadEepromV2) != -1;
            }
        }

        void ISupportsReloadEepromV2.SetReloadEepromRequired()
        {
            this.ReloadEepromRequired = true;
        }

        /// <summary>
        /// Same backup refresh as the full-image overload, after a partial update at `address`.
        /// </summary>
        public override void SetOriginalEeprom(int address, List<byte> data)
        {
            base.SetOriginalEeprom(address, data);
            this.CreateBackUpSettingsFile(this.BackUpFolder, this.SerialNumber);
        }

        /// <summary>
        /// Sets up Kalman filter after eeprom is modified
        /// </summary>
        /// <param name="isImuInUse">True if IMU is in use</param>
        /// <param name="fromRcf">True if module is set up from an RCF.</param>
        public override void SetupImuKalmanFilter(bool isImuInUse, bool fromRcf)
        {
            // Only a manual setup with the IMU in use switches GPS optimisation to IMU dynamic.
            // The change runs on a background task that is not awaited, so this method returns
            // before it completes.
            if (!fromRcf && isImuInUse)
            {
                Task.Factory.StartNew(() =>
                {
                    this.Gps.Optimisation = GpsOptimisation.ImuDynamic;
                });
            }
        }

        public override void WriteCanInformationToEeprom(ISupportsMelmevoCanModules melmevoModules, bool unlockRequired)
        {
            // Sends bytes 8 to 15 of the logger settings structure to address 840, and the
            // telemetry settings from byte 8 onward to address 1312. The first 8 bytes of each
            // structure are not uploaded.
            var loggerSettings = StructureFunctions.StructureToByteArray(this._model.eeprom.LoggerSettings);
            this.Port.UploadToUnit_StandardProtocol(840, loggerSettings.Skip(8).Take(8).ToList(), unlockRequired);

            var telemetrySettings = StructureFunctions.StructureToByteArray(this._model.eeprom.TelemetrySettings);
            this.Port.UploadToUnit_StandardProtocol(1312, telemetrySettings.Skip(8).ToList(), unlockRequired);
        }

        protected override void ExecuteWriteEepromSettingsToUnit(object param)
        {
            string errorMessage;
            // Invalid settings only show the validation message. Valid settings go through
            // `CheckForModifiedChannelsMessage`, whose receiver calls back into
            // `WriteSettingsToUnit` with the parameter and a changed-channel flag.
            if (this.SettingsAreValid(out errorMessage))
            {
                Messenger.Default.Send(CheckForModifiedChannelsMessage.Create((CurrentParam, IsChannelModified) => WriteSettingsToUnit(CurrentParam, IsChannelModified), param));
            }
            else
            {
                this.ShowMessageBoxAlwaysOnTop(errorMessage, Properties.Resources.Information, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// When a channel has changed, waits `A2DCalibrationPreviewTimerUpdate` on a worker thread
        /// before the base write, so the calling thread is not blocked. Being `async void`,
        /// exceptions from the write are not returned to the caller.
        /// </summary>
        private async void WriteSettingsToUnit(object param, bool channelHasChanged)
        {
            if (channelHasChanged)
            {
                await Task.Run(() => Thread.Sleep(A2DCalibrationPreviewTimerUpdate));
            }

            base.ExecuteWriteEepromSettingsToUnit(param);
        }

        protected override void OnUpdateSuccess(string message = "", Tuple<string, System.Action<RcfFileEventArgs>> onRcfSaveComplete = null, bool checkKalmanFilterInitialised = false)
        {
            // The Kalman initialisation check is passed on only if it was requested and the IMU is
            // in use. The backup, the Kalman and robot snapshots and the ECU reconfigure message
            // then follow the base success handling.
            base.OnUpdateSuccess(message, onRcfSaveComplete, checkKalmanFilterInitialised && this.KalmanFilter.IsImuInUse);
            this.CreateBackUpSettingsFile(this.BackUpFolder, this.SerialNumber);
            this.RaisePropertyChanged(nameof(BackupFileName));
            this.CreateOldKalmanFilterSettings();
            this.OldRobotSettings.Update(this.Robot, ref this.RobotSettingsToCheck);
            Messenger.Default.Send(Messages.ReconfigureEcu);
        }

        /// <summary>
        /// The sender must be a `StandardCanOutputChannel`. Its identifier, in-use and extended
        /// values are copied into the referenced `CanId_t` before the property-specific checks.
        /// </summary>
        private void CanId_t_PropertyChanged(object sender, PropertyChangedEventArgs e, ref CanId_t canId_t)
        {
            this.RaisePropertyChanged(nameof(this.CanTxIdentifierChanged));
            StandardCanOutputChannel outputChannel = (StandardCanOutputChannel)sender;
            canId_t.Id = outputChannel.Identifier;
            canId_t.Enabled = outputChannel.IsInUse;
            canId_t.Extended = outputChannel.IsExtended;
            switch (e.PropertyName)
            {
                case "Identifier":
                    // Channels in `allImuCanOutput` skip the robot check, and the check runs only
                    // once that list exists. An identifier change does not recompute bus usage;
                    // the extended and in-use changes below do.
                    if (this.allImuCanOutput != null && !this.allImuCanOutput.Contains(outputChannel))
                    {
                        this.AreRobotModeSettingsStillOk(RobotSettingToCheck.EcuIdentifier);
                    }

                    break;
                case "IsExtended":
                case "IsInUse":
                    if (this.allImuCanOutput != null && !this.allImuCanOutput.Contains(outputChannel))
                    {
                        this.AreRobotModeSettingsStillOk(RobotSettingToCheck.EcuIdentifier);
                    }

                    this.UpdateCanBusUsage();
                    break;
            }
        }

        private void CanModules_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns false while busy or when the parameter is not a non-empty string.
        /// </summary>
        private bool CanSaveCanOutputToDbc(object param)
        {
            var canSave = false;
            if (!this.IsBusy)
            {
                var dbcType = param as string;
                if (!String.IsNullOrEmpty(dbcType))
                {
                    // Only "Melmevo" and "Vci" are recognised, and saving needs at least one
                    // output on that bus.
                    if (string.Equals("Melmevo", dbcType))
                    {
                        canSave = this.GetCanOutput(CanBusType.Can1).Count > 0;
                    }
                    else if (string.Equals("Vci", dbcType))
                    {
                        canSave = this.GetCanOutput(CanBusType.Vci1).Count > 0;
                    }
                }
            }

            return canSave;
        }

        /// <summary>
        /// The reset command is available whenever the model is not busy.
        /// </summary>
        private bool CanResetDefaultSettings(object param)
        {
            return !this.IsBusy;
        }
    }
}
