/*
 * Keeps a byte-for-byte image of the unit's EEPROM in _model and exposes its fields as bindable
 * properties, swapping byte order on most multi-byte reads and writes. CreateProperties turns the
 * image into settings objects for IMU, ADAS, lap timing, brake test, slip offsets and digital I/O,
 * and their change handlers write each edit straight back into the image. The CAN output table is
 * built lazily by VBoxCan from one combined identifier array; CanTxIndicies maps each frame's
 * default identifier to its slot so edits land in the right place, and each CAN change reruns the
 * bus bandwidth estimate. GetGpsRevision detects the GPS engine and then reshapes CAN layouts and
 * NMEA selections, while BeginEdit, CancelEdit and EndEdit snapshot and restore the image. Some
 * paths upload directly: the elevation mask and constellation getters repair invalid stored values
 * on the unit, and UpdateEthernetSettings sends the Ethernet block, each recording the sent bytes
 * in the original copy.
 */
namespace Melmevo.VBox.Setup
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Core.Win;
    using DataSource;
    using DataSource.Nmea;
    using FileRoutines;
    using FileRoutines.Win;
    using GalaSoft.MvvmLight.Messaging;
    using Properties;
    using Melmevo.Comms.Serial;
    using Melmevo.Core;
    using Melmevo.Utilities;
    using Melmevo.Utilities.Win;
    using Melmevo.WPF.Utilities;
    using DataFormat = Melmevo.DataSource.DataFormat;
    using MelmevoSettingsFiles = Melmevo.FileRoutines.Win.MelmevoSettingsFiles;
    #endregion

    /// <summary>
    /// Ties the module to the two UnitType values listed, each cast to short to fit the attribute's
    /// short array.
    /// </summary>
    [MelmevoModule(UnitType = new short[] { (short)Melmevo.Core.UnitType.VB3iSSVboxII, (short)Melmevo.Core.UnitType.VB3iSSVboxIITripG })]
    public class SpeedSensorWithKalmanFilter : SpeedSensorModule, ISupportsMultipleBaudRates, IElevationMask, IVBoxSerialOutput, IVehicleDataBase, IGetRevisions, IEthernet
    {
        #region Fields

        // Firmware threshold read by RobotBlendSupported; at or above it the VBoxCan getter adds
        // the 0x324, 0x329, 0x32A and 0x32B frames.
        private readonly Version RobotBlendFirmwareVersion;
        // Firmware threshold combined with the hasEthernet flag in HasEthernet; below it
        // HasEthernet is false, EthernetMode reads Off and EthernetSettingsHaveChanged reports no
        // change.
        private readonly Version EthernetFirmwareVersion;
        // Snapshot of the image taken by BeginEdit; CancelEdit restores it and EndEdit replaces it
        // with an empty model.
        private Model _backupModel;
        // Working EEPROM image; nearly every property and change handler reads or writes
        // _model.eeprom directly, and the whole model is replaced by CreateModel, ReCreateModel,
        // CancelEdit and DownloadCanSettings.
        private Model _model;
        private AdasSettings adas;
        private bool attNmea;
        private BrakeTestSettings brakeTest;
        private ImuLeverArmOffsets centreOfGravitySlipOffset;
        // Live readings merged from the port's binary frames or NMEA sentences by the handler set
        // up in the constructor, and exposed through CurrentData.
        private VBoxData currentData;
        private DigitalInput digitalInput;
        private DigitalOutput digitalOutput;
        // Set by CheckForEthernetSupport from the Information lines; on its own it does not enable
        // Ethernet, see HasEthernet.
        private bool hasEthernet;
        private ImuLeverArmOffsets frontLeftSlipOffset;
        private ImuLeverArmOffsets frontRightSlipOffset;
        private ImuSettings imu;
        private LapTimingSettings lapTiming;
        // Bit mask of enabled NMEA sentences; SetSelectedNmeaOutput rebuilds it from the image and
        // SetNmeaOutputs encodes it back as per-sentence intervals.
        private NmeaMessages nmeaOutput;
        // Selected NMEA rate; changing it through the property re-encodes every sentence interval
        // in the image.
        private LogRate nmeaUpdateRateHz;
        private bool rl1Nmea;
        private ImuLeverArmOffsets rearLeftSlipOffset;
        private ImuLeverArmOffsets rearRightSlipOffset;
        // May be null: CreateProperties clears it when the GPS is RTK and the SubType 115 DGPS
        // test does not match.
        private RobotSetup robotSetup;
        // Cached CAN table built by the VBoxCan getter; ReCreateCanProperties sets it back to null
        // so the next read rebuilds it from the current identifier slots.
        private Vb3iSSVboxCan vboxCanSS;
        private VehicleEcuDataBase vehicleDataBase;
        // Minimum unit firmware for Constellation to return a value; it is checked together with
        // ConstellationTypeF9SupportedVersion.
        private readonly Version ConstellationTypeSupportedVersion;
        // Minimum receiver firmware, compared with F9FirmwareVersion, for Constellation to return
        // a value.
        private readonly Version ConstellationTypeF9SupportedVersion;
        // Filled only by the Omega branch of GetGpsRevision and returned by GetGpsHardwareVersion.
        private string GpsHardwareVersion;
        // Slot in CAN_Id1_40 holding the wheel-speed output identifier; CreateProperties reads it
        // and ImuPropertyHasChanged writes it.
        internal static readonly int WheelSpeedCanOutputIndex = 32;
        // Shown when the Jbus NMEA load exceeds the serial rate; CheckNmeaOutputOk appends
        // suggested baud and update rates after it when it finds any.
        private static readonly string SerialBandWidthErrorMessage = $"{VB3iSpeedSensorResources.NmeaOutputExceedsSelectedBaudRate}{Environment.NewLine}{VB3iSpeedSensorResources.FixNmeaOutputMessage}";
        // Below this firmware the 0x307 frame follows the slip-angle setting; at or above it the
        // frame is shown, and from here on (or for SubType 115) it is part of the CAN table.
        private static readonly Version TxId307SingleAntennaSupported = new Version(1, 2);

        #endregion

        #region Constructors

        // MEF creates the module through this constructor. CreateProperties reads _model.eeprom
        // straight away, so the image has to be populated by the time the base constructor
        // returns; the commands and the vehicle database are set up after the settings objects.
        [ImportingConstructor]
        public SpeedSensorWithKalmanFilter([Import("ModuleSetup")] ModuleSetup moduleSetup)
            : base(moduleSetup, System.Reflection.Assembly.GetExecutingAssembly())
        {
            // Offered serial rates, fastest first, wrapped read-only so views cannot alter the
            // list.
            List<KnownBaudRate> baudRates = new List<KnownBaudRate> { KnownBaudRate.Rate115200, KnownBaudRate.Rate57600, KnownBaudRate.Rate38400, KnownBaudRate.Rate19200, KnownBaudRate.Rate9600, KnownBaudRate.Rate4800 };
            this.AvailableSerialBaudRates = new System.Collections.ObjectModel.ReadOnlyCollection<KnownBaudRate>(baudRates);

            this.CreateProperties();

            // Both commands route to private methods; SaveCanOutputToDbc is enabled only while the
            // module is idle and some CAN signal is in use.
            this.LoadCanDataBase = new Melmevo.Core.Win.MelmevoCommand(ExecuteLoadCanDataBase, CanExecuteLoadCanDataBase);
            this.SaveCanOutputToDbc = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteSaveCanOutputToDbc, this.CanSaveCanOutputToDbc);

            // Vehicle database for wheel-speed input, filtered by WheelSpeedChannelFilter and
            // working in kilometres; a change of its Source is re-raised as CanDataBase so
            // bindings on that name refresh.
            this.vehicleDataBase = new VehicleEcuDataBase(false, WheelSpeedChannelFilter, ObdUnitTypes.Kilometres);
            this.vehicleDataBase.PropertyChanged += (s, e) =>
            {
                if (string.Equals(e.PropertyName, "Source"))
                {
                    this.RaisePropertyChanged("CanDataBase");
                }
            };

            // Live data from the port is merged into currentData. Binary frames and NMEA sentences
            // arrive under different property names and are handled in separate branches.
            this.ModuleSetup.Port.PropertyChanged += (s, e) =>
            {
                // A binary frame carries all six fields, so it replaces them together and returns
                // before the NMEA branch is reached.
                if (string.Equals(e.PropertyName, "VBoxData"))
                {
                    this.currentData.Satellites = this.Port.VBoxData.Satellites;
                    this.currentData.UtcTime = this.Port.VBoxData.UtcTime;
                    this.currentData.LatitudeYMinutes = this.Port.VBoxData.LatitudeYMinutes;
                    this.currentData.LongitudeXMinutes = this.Port.VBoxData.LongitudeXMinutes;
                    this.currentData.SpeedKilometresPerHour = this.Port.VBoxData.SpeedKilometresPerHour;
                    this.currentData.DualAntenna = this.Port.VBoxData.DualAntenna;
                    this.RaisePropertyChanged("CurrentData");
                    return;
                }

                // Each sentence contributes only when it is enabled in NmeaOutput, and later
                // blocks overwrite earlier ones: with GGA and RMC both enabled position comes from
                // RMC, with GGA and ZDA time comes from ZDA, and with VTG and RMC speed comes from
                // RMC.
                if (string.Equals(e.PropertyName, "NmeaData"))
                {
                    if ((this.NmeaOutput & NmeaMessages.VTG) == NmeaMessages.VTG)
                    {
                        this.currentData.SpeedKilometresPerHour = this.Port.NmeaData.VTG.GroundSpeedKilometresPerHour;
                    }

                    if ((this.NmeaOutput & NmeaMessages.GGA) == NmeaMessages.GGA)
                    {
                        this.currentData.Satellites = this.Port.NmeaData.GGA.Satellites;
                        this.currentData.UtcTime = this.Port.NmeaData.GGA.UtcFixTime;
                        this.currentData.LatitudeYMinutes = this.Port.NmeaData.GGA.LatitudeMinutes;
                        this.currentData.LongitudeXMinutes = this.Port.NmeaData.GGA.LongitudeMinutes;
                    }

                    if ((this.NmeaOutput & NmeaMessages.ZDA) == NmeaMessages.ZDA)
                    {
                        this.currentData.UtcTime = this.Port.NmeaData.ZDA.Utctime;
                    }

                    if ((this.NmeaOutput & NmeaMessages.RMC) == NmeaMessages.RMC)
                    {
                        this.currentData.LatitudeYMinutes = this.Port.NmeaData.RMC.LatitudeMinutes;
                        this.currentData.LongitudeXMinutes = this.Port.NmeaData.RMC.LongitudeMinutes;
                        // RMC reports knots; dividing by SpeedConstants.KilometresPerHourToKnots
                        // converts it into the SpeedKilometresPerHour unit the other branches use.
                        this.currentData.SpeedKilometresPerHour = (SpeedKilometresPerHour)(this.Port.NmeaData.RMC.SpeedOverGroundKnots / SpeedConstants.KilometresPerHourToKnots);
                    }

                    var time = (double)this.currentData.UtcTime;
                    this.RaisePropertyChanged("CurrentData");
                }
            };

            // Reads and edits the Information list, setting HasEthernet when the front application
            // line contains the main application marker.
            this.CheckForEthernetSupport();

            // Drops the first Information line starting with the first resource prefix, and below
            // the one starting with LastUpdatedBy; when no line matches, FirstOrDefault gives null
            // and nothing is removed.
            var version = this.Information.FirstOrDefault(i => i.StartsWith(Melmevo.Comms.Serial.Properties.Resources.XilinxCode));
            if (!string.IsNullOrWhiteSpace(version))
            {
                this.Information.Remove(version);
            }

            version = this.Information.FirstOrDefault(i => i.StartsWith(Melmevo.Comms.Serial.Properties.Resources.LastUpdatedBy));
            if (!string.IsNullOrWhiteSpace(version))
            {
                this.Information.Remove(version);
            }
        }

        #endregion

        #region Destructors

        ~SpeedSensorWithKalmanFilter() => this.Dispose();

        // The extra cleanup runs once, guarded by disposed. When the Constellation getter has
        // written a corrected value to the unit it sets ReloadEepromRequired, and the unit is then
        // asked to reload its EEPROM before base disposal.
        protected override void DisposeOfThis()
        {
            if (!this.disposed)
            {
                if (this.ReloadEepromRequired)
                {
                    this.Port.ReloadEEPROM_StandardProtocol(string.Empty);
                }

                base.DisposeOfThis();
            }
        }

        #endregion

        #region Properties

        public AdasSettings Adas
        {
            get
            {
                // ADAS settings are hidden as null unless the GPS is RTK-capable or the robot
                // setup is in AbdPedestrianTarget mode; callers use null checks or ?. on this
                // property. The field keeps its object either way.
                if (this.IsRtk == false && this.RobotSetup?.Mode != RobotSetupMode.AbdPedestrianTarget)
                {
                    return null;
                }

                return this.adas;
            }

            set
            { this.adas = value; this.RaisePropertyChanged(); }
        }

        // Setting the flag re-encodes the NMEA intervals so P_ATT in the image matches it, which
        // also reruns the Jbus bandwidth check.
        public bool AttNmea
        {
            get => this.attNmea;
            set
            {
                this.attNmea = value;
                this.RaisePropertyChanged();
                this.SetNmeaOutputs(this.nmeaOutput, this.nmeaUpdateRateHz, this.SerialBaudRate);
            }
        }

        // Stored as a byte-swapped float; the getter and setter each swap so callers see the value
        // in normal order.
        public float AntennaSeparation
        {
            get => this._model.eeprom.DANT_separation.ByteSwap();
            set
            {
                this._model.eeprom.DANT_separation = value.ByteSwap();
                this.RaisePropertyChanged();
            }
        }

        // Filled when the GPS engine reports its type; the ElevationMask getter validates against
        // it.
        public ReadOnlyCollection<ushort> AvailableElevationMasks { get; private set; }

        // Set by GetGpsRevision; CheckNmeaOutputOk walks this list in order to suggest a slower
        // NMEA rate.
        public ReadOnlyCollection<LogRate> AvailableNmeaSpeeds { get; private set; }

        public ReadOnlyCollection<KnownBaudRate> AvailableSerialBaudRates { get; private set; }

        public BrakeTestSettings BrakeTest
        {
            get => this.brakeTest;
            set { this.brakeTest = value; this.RaisePropertyChanged(); }
        }

        public ImuLeverArmOffsets CentreOfGravitySlipOffset
        {
            get => this.centreOfGravitySlipOffset;
            set
            { this.centreOfGravitySlipOffset = value; this.RaisePropertyChanged(); }
        }

        // Returns the object the port handler updates in place, so bindings rely on the
        // CurrentData change notification rather than a new instance.
        public VBoxData CurrentData => this.currentData;

        // Fixed at Rate100Hz; nothing here derives it from the unit.
        public LogRate CurrentGpsSpeed => LogRate.Rate100Hz;

        // Stored swapped in dtls and converted to int on read.
        public int CurrentUniversalLeapSecond
        {
            get => Convert.ToInt32(this._model.eeprom.dtls.ByteSwap());
            set
            {
                this._model.eeprom.dtls = value.ByteSwap();
                this.RaisePropertyChanged();
            }
        }

        public DigitalInput DigitalInput
        {
            get => this.digitalInput;
            set
            { this.digitalInput = value; this.RaisePropertyChanged(); }
        }

        public DigitalOutput DigitalOutput
        {
            get => this.digitalOutput;
            set
            { this.digitalOutput = value; this.RaisePropertyChanged(); }
        }

        public ushort? ElevationMask
        {
            get
            {
                // The stored float is converted to ushort; if that value is not in the list the
                // current engine supports, it is replaced with 15 and the swapped bytes are
                // written straight to offset 160 on the unit. For example a stored 12 with the
                // list 5, 10, 15, 20, 25 becomes 15.
                var elevationMask = Convert.ToUInt16(_model.eeprom.GPS_ElevationMask.ByteSwap());
                if (!this.AvailableElevationMasks.Contains(elevationMask))
                {
                    this._model.eeprom.GPS_ElevationMask = 15f.ByteSwap();

                    var bytes = this._model.eeprom.GPS_ElevationMask.StructureToByteArray().ToList();
                    // Quiet no-wait mode is switched on just around the upload and switched off
                    // after it, whether or not the upload succeeded.
                    this.Port.SetQuietNoWaitForResponse_StandardProtocol(true);

                    if (this.Port.UploadToUnit_StandardProtocol(160, bytes, true))
                    {
                        // Recording the sent bytes as original keeps the corrected mask from
                        // showing up as a pending change.
                        this.SetOriginalEeprom(160, bytes);
                    }

                    this.Port.SetQuietNoWaitForResponse_StandardProtocol(false);
                }

                return Convert.ToUInt16(this._model.eeprom.GPS_ElevationMask.ByteSwap());
            }

            set
            {
                // A null from the view is ignored and the stored mask stays as it was.
                if (value != null)
                {
                    this._model.eeprom.GPS_ElevationMask = Convert.ToSingle(value.Value).ByteSwap();
                    this.RaisePropertyChanged();
                }
            }
        }

        bool IEthernet.EthernetSettingsHaveChanged
        {
            get
            {
                // Without Ethernet support this reports false, so UpdateEthernetSettings sends
                // nothing.
                if (this.HasEthernet)
                {
                    var mode = (byte)this.EthernetMode;
                    // Offset 1272 is the slave-mode byte of the Ethernet block, which is uploaded
                    // from 1264. Only a change into Melmevo mode counts as a change.
                    byte originalMode = this.GetOriginalEeprom().ToArray()[1272];

                    return this.EthernetMode == SlaveMode.Melmevo && mode != originalMode;
                }

                return false;
            }
        }

        public ImuLeverArmOffsets FrontLeftSlipOffset
        {
            get => this.frontLeftSlipOffset;
            set
            { this.frontLeftSlipOffset = value; this.RaisePropertyChanged(); }
        }

        public ImuLeverArmOffsets FrontRightSlipOffset
        {
            get => this.frontRightSlipOffset;
            set
            { this.frontRightSlipOffset = value; this.RaisePropertyChanged(); }
        }

        public override GpsEngine Gps
        {
            get
            {
                // Built on first read from the stored dynamic mode, slip-angle flag, DGPS mode and
                // DGPS rate; later reads return the cached engine.
                if (this.gps == null)
                {
                    var rates = new List<DgpsBaudRate> { DgpsBaudRate.Rate9600, DgpsBaudRate.Rate19200, DgpsBaudRate.Rate38400, DgpsBaudRate.Rate115200 };

                    // Assigning through the setter fills the gps field before VBoxCan is touched
                    // below, which matters because the CAN table builder reads gps directly.
                    this.Gps = new GpsEngine(this, this.GetGpsRevisionCallBack, Convert.ToByte(_model.eeprom.GPS_DynamicMode.ByteSwap()), 0, 1, 2, _model.eeprom.DANT_enabled != 0.0f, 68, Convert.ToSByte(GetDgpsMode()), Convert.ToUInt32(_model.eeprom.GPS_DGPSrate.ByteSwap()), rates);
                    // From here on every GPS edit reaches the image through GpsPropertyHasChanged.
                    this.gps.PropertyChanged += (s, e) => this.GpsPropertyHasChanged(s, e);

                    // Below firmware 1.2 the 0x307 and 0x313 frames follow the slip-angle setting;
                    // from 1.2 on both are shown here. For example firmware 1.1 with slip angle
                    // off hides them, while 1.2 shows them regardless.
                    this.VBoxCan.ShowHideOutput(new List<uint>() { 0x307, 0x313 }, this.Version.CompareTo(TxId307SingleAntennaSupported) == -1 ? gps.IsInternalSlipAngleEnabled : true);
                    this.RaisePropertyChanged();
                }

                return this.gps;
            }

            set
            { this.gps = value; this.RaisePropertyChanged(); }
        }

        public bool IsRtk { get; private set; }

        public ConstellationType? Constellation
        {
            get
            {
                // Returns null when the unit firmware is older than
                // ConstellationTypeSupportedVersion, there is no GPS engine, the engine is not
                // Omega, or the receiver firmware is older than
                // ConstellationTypeF9SupportedVersion.
                if (this.Version.CompareTo(ConstellationTypeSupportedVersion) == -1 || this.Gps == null || this.gps.EngineType != GpsEngineType.Omega || this.F9FirmwareVersion.CompareTo(ConstellationTypeF9SupportedVersion) == -1)
                {
                    return null;
                }

                // The 0xD mask is tested first, so a value holding both masks, such as 0xF, reads
                // as Beidou. This field is stored and uploaded without byte swapping, unlike most
                // fields in the image.
                if ((this.Model.eeprom.Constellations & 0xD) == 0xD)
                {
                    return ConstellationType.Beidou;
                }

                if ((this.Model.eeprom.Constellations & 0xB) == 0xB)
                {
                    return ConstellationType.Glonass;
                }

                // A value matching neither mask, for example 0x9, is replaced by 0xB, uploaded to
                // offset 8168 and recorded as original; ReloadEepromRequired then makes disposal
                // ask the unit to reload its EEPROM.
                this.Model.eeprom.Constellations = 0xB;
                var bytes = BitConverter.GetBytes(this.Model.eeprom.Constellations).ToList();

                if (this.Port.UploadToUnit_StandardProtocol(8168, bytes, true))
                {
                    this.SetOriginalEeprom(8168, bytes);
                    this.ReloadEepromRequired = true;
                }

                return ConstellationType.Glonass;
            }

            set
            {
                // Beidou maps to 0xD; any other value, including null, maps to 0xB.
                this.Model.eeprom.Constellations = value == ConstellationType.Beidou ? (uint)0xD : 0xB;
                this.RaisePropertyChanged();
            }
        }

        public bool HasEthernet
        {
            // Needs both the detected flag and unit firmware at or above EthernetFirmwareVersion.
            get => this.hasEthernet && this.Version.CompareTo(EthernetFirmwareVersion) != -1;

            private set
            { this.hasEthernet = value; this.RaisePropertyChanged(); }
        }

        public ImuSettings Imu
        {
            get => this.imu;
            set
            { this.imu = value; this.RaisePropertyChanged(); }
        }

        public LapTimingSettings LapTiming
        {
            get => this.lapTiming;
            private set => this.lapTiming = value;
        }

        public float MinimumSpeedKmh
        {
            get => this._model.eeprom.GPS_MinimumSpeed.ByteSwap();
            set
            {
                this._model.eeprom.GPS_MinimumSpeed = value.ByteSwap();
                this.RaisePropertyChanged();
            }
        }

        // LegacyPassThrough, RaceCoach and RTK modes use 115200; other modes use SerialBaudRate
        // when its numeric value is also a defined SerialBaudRate value, and 115200 otherwise.
        public Melmevo.Comms.Serial.SerialBaudRate NewBaudRate => this.SerialMode == SerialMode.LegacyPassThrough || this.SerialMode == SerialMode.RaceCoach || this.SerialMode == SerialMode.RTK ? Melmevo.Comms.Serial.SerialBaudRate.br115200 : !Enum.IsDefined(typeof(Melmevo.Comms.Serial.SerialBaudRate), (int)this.SerialBaudRate) ? Melmevo.Comms.Serial.SerialBaudRate.br115200 : (Melmevo.Comms.Serial.SerialBaudRate)this.SerialBaudRate;

        // The new mask is encoded into the image before the change is raised, so listeners read
        // the updated intervals.
        public NmeaMessages NmeaOutput
        {
            get => this.nmeaOutput;
            set
            {
                this.nmeaOutput = value;
                this.SetNmeaOutputs(this.nmeaOutput, this.nmeaUpdateRateHz, this.SerialBaudRate);
                this.RaisePropertyChanged();
            }
        }

        public LogRate NmeaUpdateRateHz
        {
            get => this.nmeaUpdateRateHz;
            set
            {
                // Assigning the current value does nothing, so SetSelectedNmeaOutput does not
                // re-encode intervals when the rate it reads back is unchanged.
                if (value != this.nmeaUpdateRateHz)
                {
                    this.nmeaUpdateRateHz = value;
                    this.SetNmeaOutputs(this.nmeaOutput, value, this.SerialBaudRate);
                    this.RaisePropertyChanged();
                }
            }
        }

        public OrientationMode Orientation
        {
            // Only a stored zero reads as Normal; any non-zero value reads as Alternate.
            get => this._model.eeprom.DANT_orientation.ByteSwap() == 0.0f ? OrientationMode.Normal : OrientationMode.Alternate;

            set => this._model.eeprom.DANT_orientation = value == OrientationMode.Normal ? 0.0f : 1.0f.ByteSwap();
        }

        // Like AttNmea, setting this re-encodes the intervals so RL_1 in the image follows the
        // flag.
        public bool Rl1Nmea
        {
            get => this.rl1Nmea;
            set
            {
                this.rl1Nmea = value;
                this.RaisePropertyChanged();
                this.SetNmeaOutputs(this.nmeaOutput, this.nmeaUpdateRateHz, this.SerialBaudRate);
            }
        }

        public SlaveMode EthernetMode
        {
            get
            {
                // Falls back to Off when Ethernet is not supported or the stored byte is not a
                // defined SlaveMode, so views do not see an unknown value.
                if (this.HasEthernet == false || !Enum.IsDefined(typeof(SlaveMode), this._model.eeprom.Ethernet.SlaveMode))
                {
                    return SlaveMode.Off;
                }

                return (SlaveMode)this._model.eeprom.Ethernet.SlaveMode;
            }

            // The setter writes the byte without checking support; EthernetSettingsHaveChanged
            // compares it later against the original image.
            set { this._model.eeprom.Ethernet.SlaveMode = (byte)value; RaisePropertyChanged(); }
        }

        public uint MelmevoUnitIpAddress
        {
            // Both IP addresses are stored swapped and swapped back on read.
            get => this._model.eeprom.Ethernet.MelmevoUnitIp.ByteSwap();
            set { this._model.eeprom.Ethernet.MelmevoUnitIp = value.ByteSwap(); RaisePropertyChanged(); }
        }

        public uint RobotControllerIpAddress
        {
            get => this._model.eeprom.Ethernet.RobotControllerIp.ByteSwap();
            set { this._model.eeprom.Ethernet.RobotControllerIp = value.ByteSwap(); RaisePropertyChanged(); }
        }

        public ImuLeverArmOffsets RearLeftSlipOffset
        {
            get => this.rearLeftSlipOffset;
            set
            { this.rearLeftSlipOffset = value; this.RaisePropertyChanged(); }
        }

        public ImuLeverArmOffsets RearRightSlipOffset
        {
            get => this.rearRightSlipOffset;
            set
            { this.rearRightSlipOffset = value; this.RaisePropertyChanged(); }
        }

        public RobotSetup RobotSetup
        {
            get => this.robotSetup;
            set
            { this.robotSetup = value; this.RaisePropertyChanged(); }
        }

        public bool RobotBlendSupported => this.Version.CompareTo(RobotBlendFirmwareVersion) != -1;

        public bool RobotBlend
        {
            // A zero float has all bytes zero in either byte order, so the stored value can be
            // compared with 0 without a swap; the setter writes plain 0 for false for the same
            // reason, and other flag setters here do the same.
            get => this._model.eeprom.RobotBlend != 0.0f;

            set
            {
                this._model.eeprom.RobotBlend = value ? 1.0f.ByteSwap() : 0;
                this.RaisePropertyChanged();
            }
        }

        public ICommand SaveCanOutputToDbc { get; private set; }

        public KnownBaudRate SerialBaudRate
        {
            get
            {
                // Reading repairs the image: a stored rate that is not a KnownBaudRate is replaced
                // with 115200 before being returned, so a read can change the EEPROM contents.
                if (Enum.IsDefined(typeof(KnownBaudRate), this._model.eeprom.NMEAserialoutputrate.ByteSwap()) == false)
                {
                    this._model.eeprom.NMEAserialoutputrate = 115200.ByteSwap();
                }

                return (KnownBaudRate)this._model.eeprom.NMEAserialoutputrate.ByteSwap();
            }

            set
            {
                // After the write, the Jbus bandwidth check runs with the new rate and the current
                // mode and sentence flags.
                this._model.eeprom.NMEAserialoutputrate = ((int)value).ByteSwap();
                this.CheckNmeaOutputOk(this.nmeaOutput, this.nmeaUpdateRateHz, value, this.SerialMode, this.Rl1Nmea, this.AttNmea);
                this.RaisePropertyChanged();
            }
        }

        private SerialMode CheckSerialMode
        {
            get
            {
                // Defaults to LegacyPassThrough when no test below matches.
                SerialMode serialMode = SerialMode.LegacyPassThrough;

                // RTK applies when IsRtk is set and ADAS is active, and takes precedence over the
                // stored code. Otherwise the stored float is compared within 0.00001: 1.0 reads as
                // Basic and 2.0 as Jbus, while the 3.0 and 4.0 the setter writes read back as
                // LegacyPassThrough.
                if (this.IsRtk && this.Adas.CurrentMode != AdasMode.Off)
                {
                    serialMode = SerialMode.RTK;
                }
                else if (this._model.eeprom.serialoutputmode.ByteSwap().Compare(1.0f, 0.00001) == 0)
                {
                    serialMode = SerialMode.Basic;
                }
                else if (this._model.eeprom.serialoutputmode.ByteSwap().Compare(2.0f, 0.00001) == 0)
                {
                    serialMode = SerialMode.Jbus;
                }

                return serialMode;
            }
        }

        public SerialMode SerialMode
        {
            get => this.CheckSerialMode;

            set
            {
                // Basic, Jbus and RTK get codes 1.0, 2.0 and 3.0; LegacyPassThrough, RaceCoach and
                // any other value share 4.0, so RaceCoach cannot be told apart when read back.
                switch (value)
                {
                    case SerialMode.Basic: this._model.eeprom.serialoutputmode = 1.0f.ByteSwap(); break;
                    case SerialMode.Jbus: this._model.eeprom.serialoutputmode = 2.0f.ByteSwap(); break;
                    case SerialMode.RTK: this._model.eeprom.serialoutputmode = 3.0f.ByteSwap(); break;
                    default: this._model.eeprom.serialoutputmode = 4.0f.ByteSwap(); break;
                }

                this.RaisePropertyChanged();

                // Basic and pass-through modes force the serial rate to 115200; that assignment
                // goes through SerialBaudRate, which runs CheckNmeaOutputOk itself. Other modes
                // keep their rate and are checked directly.
                if (value == SerialMode.Basic || value == SerialMode.LegacyPassThrough || value == SerialMode.RaceCoach)
                {
                    if ((int)this.SerialBaudRate != (int)KnownBaudRate.Rate115200)
                    {
                        this.SerialBaudRate = KnownBaudRate.Rate115200;
                    }
                }
                else
                {
                    this.CheckNmeaOutputOk(this.nmeaOutput, this.nmeaUpdateRateHz, this.SerialBaudRate, value, this.Rl1Nmea, this.AttNmea);
                }
            }
        }

        public override VBoxCan VBoxCan
        {
            get
            {
                // Built on first read from the identifier slots and firmware version, then cached
                // in vboxCanSS.
                if (this.vboxCanSS == null)
                {
                    // Both identifier arrays are merged into one so every frame can be addressed
                    // by a single slot index.
                    uint[] canIdentifiers = new uint[this._model.eeprom.CAN_Id1_40.Length + this._model.eeprom.CAN_Id41_49.Length];
                    for (int i = 0; i < canIdentifiers.Length; i++)
                    {
                        // Slots below the CAN_Id1_40 length come from it and the rest from
                        // CAN_Id41_49 in order; if CAN_Id1_40 has 40 entries, slot 41 is
                        // CAN_Id41_49[1]. Each stored value is swapped to native order here.
                        canIdentifiers[i] = i < this._model.eeprom.CAN_Id1_40.Length ? this._model.eeprom.CAN_Id1_40[i].ByteSwap() : this._model.eeprom.CAN_Id41_49[i - this._model.eeprom.CAN_Id1_40.Length].ByteSwap();
                    }

                    // CanTxIndicies maps a frame's default identifier to its slot in this array;
                    // VBoxCanOutputIdHasChanged uses it to write edits back. Slots 9 to 17, 20, 21
                    // and CAN_Id41_49[0] belong to ADAS outputs and 26, 27 and 32 to the IMU, so
                    // they are not listed here.
                    this.CanTxIndicies = new List<Tuple<uint, int>>(canIdentifiers.Length);
                    // The first six default identifiers 769 to 774, that is 0x301 to 0x306, map to
                    // slots 0 to 5; for example i = 5 gives 0x306 in slot 5.
                    for (int i = 0; i < 6; i++)
                    {
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)(769 + i), i));
                    }

                    // defaultOutputs starts with the six 0x301 to 0x306 defaults. The first five
                    // frames are passed to the constructor separately, so from 0x306 on each
                    // channel added to list is matched by the default appended with it; keep both
                    // lists in step when adding a frame.
                    List<VBoxCanChannel> defaultOutputs = new List<VBoxCanChannel> { DefaultVboxCanOutput.Default0x301, DefaultVboxCanOutput.Default0x302, DefaultVboxCanOutput.Default0x303, DefaultVboxCanOutput.Default0x304, DefaultVboxCanOutput.Default0x305, DefaultVboxCanOutput.Default0x306 };
                    List<StandardCanOutputChannel> channels = new List<StandardCanOutputChannel>();
                    // Masking a slot with 0x9FFFFFFF clears bits 29 and 30 and keeps bit 31, which
                    // VBoxCanOutputIdHasChanged sets for extended frames, while bit 29
                    // (0x20000000) is the in-use flag. The 0x306 layout depends on SubType 115
                    // with slip angle on, and totals 64 bits either way (4 x 16, or 16 + 48); that
                    // test reads the gps field, so for SubType 115 the engine must already exist.
                    channels.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x306, canIdentifiers[5] & 0x9FFFFFFF, (canIdentifiers[5] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, this.SubType == 115 && this.gps.IsInternalSlipAngleEnabled ? new ChannelNameAndLength[] { new ChannelNameAndLength("Speed Quality", 16, Properties.VBoxCan.Speed_Quality), new ChannelNameAndLength("True Heading (°)", 16, Properties.VBoxCan.True_Heading), new ChannelNameAndLength("Slip Angle (°)", 16, Properties.VBoxCan.Slip_Angle), new ChannelNameAndLength("Pitch Angle (°)", 16, Properties.VBoxCan.Pitch_Angle) } : new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, Properties.VBoxCan.Speed_Quality), new ChannelNameAndLength("Unused", 48, Properties.VBoxCan.Unused) }));

                    var list = channels;
                    // 0x307 is added for SubType 115 or firmware 1.2 and later, in slot 6;
                    // otherwise slot 6 has no frame.
                    if (this.SubType == 115 || this.Version.CompareTo(TxId307SingleAntennaSupported) != -1)
                    {
                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x307, canIdentifiers[6] & 0x9FFFFFFF, (canIdentifiers[6] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.LateralVelocityKmh, 16, Properties.VBoxCan.LatVelVB05_100SPS), new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.RollAngle, 16, Properties.VBoxCan.RollAngleVB05_100SPS), new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalVelocityKmh, 16, Properties.VBoxCan.Longitudinal_Velocity_Knots) }));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x307);
                        this.CanTxIndicies.Add(new Tuple<uint, int>(0x307, 6));
                    }

                    // 0x308 to 0x31A follow with fixed slots 7, 8, 18, 19, 22, 23, 24 and 25;
                    // every layout totals 64 bits, for example 0x308 is 48 + 8 + 8.
                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, (uint)0x308, canIdentifiers[7] & 0x9FFFFFFF, (canIdentifiers[7] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.Latitude_48Bit, 48, Properties.VBoxCan.Position_latitude_48bit), new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, Properties.VBoxCan.StatusRtk), new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, Properties.VBoxCan.Unused) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x308);
                    this.CanTxIndicies.Add(new Tuple<uint, int>(0x308, 7));
                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, (uint)0x309, canIdentifiers[8] & 0x9FFFFFFF, (canIdentifiers[8] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.Longitude_48Bit, 48, Properties.VBoxCan.Position_longitude_48bit), new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeed, 16, Properties.VBoxCan.Robot_Nav_Speed_Knots) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x309);
                    this.CanTxIndicies.Add(new Tuple<uint, int>(0x309, 8));

                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, (uint)0x313, canIdentifiers[18] & 0x9FFFFFFF, (canIdentifiers[18] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength("Slip Angle Front Left", 16, Properties.VBoxCan.Slip_Angle_Front_Left), new ChannelNameAndLength("Slip Angle Front Right", 16, Properties.VBoxCan.Slip_Angle_Front_Right), new ChannelNameAndLength("Slip Angle Rear Left", 16, Properties.VBoxCan.Slip_Angle_Rear_Left), new ChannelNameAndLength("Slip Angle Rear Right", 16, Properties.VBoxCan.Slip_Angle_Rear_Right) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x313);
                    this.CanTxIndicies.Add(new Tuple<uint, int>(0x313, 18));

                    // 0x314 picks its first and last channels by the slip-angle test and its time
                    // channel by firmware: 1.2.9215 or later gets the GPS-time channel, earlier
                    // firmware the UTC one. GpsPropertyHasChanged rebuilds the same layout when
                    // slip angle is toggled, so the two must stay in step.
                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, (uint)0x314, canIdentifiers[19] & 0x9FFFFFFF, (canIdentifiers[19] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { this.SubType == 115 && this.gps.IsInternalSlipAngleEnabled ? new ChannelNameAndLength("Slip Angle COG", 16, Properties.VBoxCan.Slip_Angle_COG) : new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSatellites, 8, Properties.VBoxCan.RawSats), this.Version.CompareTo(new Version(1, 2, 9215)) != -1 ? new ChannelNameAndLength("Time since midnight GPS", 24, Properties.VBoxCan.Time_since_midnight_GPS_NotDelayed) : new ChannelNameAndLength("Time since midnight UTC", 24, Properties.VBoxCan.Time_since_midnight_UTC_NotDelayed), this.SubType == 115 && this.gps.IsInternalSlipAngleEnabled ? new ChannelNameAndLength("True Heading 2 (°)", 16, Properties.VBoxCan.TrueHeading2_Deg) : new ChannelNameAndLength(CanChannelDisplayNames.RobotNavHeading, 16, Properties.VBoxCan.RobotHeading) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x314);
                    this.CanTxIndicies.Add(new Tuple<uint, int>(0x314, 19));

                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x317, canIdentifiers[22] & 0x9FFFFFFF, (canIdentifiers[22] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.LatitudeDegrees, 32, Properties.VBoxCan.LatitudeVB05_100SPS), new ChannelNameAndLength(CanChannelDisplayNames.LongitudeDegrees, 32, Properties.VBoxCan.LongitudeVB05_100SPS) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x317);
                    this.CanTxIndicies.Add(new Tuple<uint, int>(0x317, 22));

                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, (uint)0x318, canIdentifiers[23] & 0x9FFFFFFF, (canIdentifiers[23] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.TriggerDistanceCorrected, 32, Properties.VBoxCan.Trigger_DistanceVB05_100SPS), new ChannelNameAndLength(CanChannelDisplayNames.DistanceFromStartToEndSpeed, 32, Properties.VBoxCan.StartEndSpeedDistance) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x318);
                    this.CanTxIndicies.Add(new Tuple<uint, int>(0x318, 23));

                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x319, canIdentifiers[24] & 0x9FFFFFFF, (canIdentifiers[24] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.StartSpeed, 16, Properties.VBoxCan.StartSpeedVB05_100SPS), new ChannelNameAndLength(CanChannelDisplayNames.EndSpeed, 16, Properties.VBoxCan.EndSpeedVB05_100SPS), new ChannelNameAndLength(CanChannelDisplayNames.DecelTestTime, 16, Properties.VBoxCan.DecelTestTimeVB05_100SPS), new ChannelNameAndLength(CanChannelDisplayNames.Status, 16, Properties.VBoxCan.StatusVB05_100SPS) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x319);
                    this.CanTxIndicies.Add(new Tuple<uint, int>(0x319, 24));

                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x31A, canIdentifiers[25] & 0x9FFFFFFF, (canIdentifiers[25] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.LapTime, 16, Properties.VBoxCan.LapTimeVB05_100SPS), new ChannelNameAndLength(CanChannelDisplayNames.SplitTime, 16, Properties.VBoxCan.SplitTimeVB05_100SPS), new ChannelNameAndLength(CanChannelDisplayNames.RadiusOfTurn, 32, Properties.VBoxCan.RadiusOfTurn) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x31A);
                    this.CanTxIndicies.Add(new Tuple<uint, int>(0x31A, 25));

                    // 0x31E channels come from GetCanTx31EChannels, which may register a handler
                    // to complete them once the engine type is known.
                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, (uint)0x31E, canIdentifiers[33] & 0x9FFFFFFF, (canIdentifiers[33] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, this.GetCanTx31EChannels()));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x31E);
                    this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x31E, 33));

                    // The four robot-blend frames use slots 36, 34, 35 and 37, which are not in
                    // identifier order.
                    if (this.RobotBlendSupported)
                    {
                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x324, canIdentifiers[36] & 0x9FFFFFFF, (canIdentifiers[36] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.Dant_Mode, 8, Properties.VBoxCan.Dant_Mode), new ChannelNameAndLength(CanChannelDisplayNames.MP_Type_Number, 8, Properties.VBoxCan.MP_Type_Number), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersion, 32, Properties.VBoxCan.FirmwareVersion) }));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x324);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x324, 36));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x329, canIdentifiers[34] & 0x9FFFFFFF, (canIdentifiers[34] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.XPosition, 32, Properties.VBoxCan.XPositionNotDelayedWhenAdasIsEnabled), new ChannelNameAndLength(CanChannelDisplayNames.YPosition, 32, Properties.VBoxCan.YPositionNotDelayedWhenAdasIsEnabled) }));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x329);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x329, 34));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x32A, canIdentifiers[35] & 0x9FFFFFFF, (canIdentifiers[35] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.RobotNavHeadingElririx, 16, Properties.VBoxCan.RobotNavHeadingElririx), new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeed, 16, Properties.VBoxCan.RobotNavSpeed), new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, Properties.VBoxCan.PositionQuality8Bit), new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, Properties.VBoxCan.SolutionType8Bit), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Properties.VBoxCan.Unused) }));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x32A);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x32A, 35));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x32B, canIdentifiers[37] & 0x9FFFFFFF, (canIdentifiers[37] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.GPSDayH, 8, Properties.VBoxCan.GPSDayH), new ChannelNameAndLength(CanChannelDisplayNames.GPSDayL, 8, Properties.VBoxCan.GPSDayL), new ChannelNameAndLength(CanChannelDisplayNames.DiffAge, 8, Properties.VBoxCan.DiffAge), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 4, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.SerialNumber, 20, Properties.VBoxCan.SerialNumber), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 6, Properties.VBoxCan.Unused), new ChannelNameAndLength("VT", 2, Properties.VBoxCan.VBoxType), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 8, Properties.VBoxCan.Unused) }));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x32B);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x32B, 37));
                    }

                    // The 0x600 to 0x603 frames use slots 28 to 31.
                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, (uint)0x600, canIdentifiers[28] & 0x9FFFFFFF, (canIdentifiers[28] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.YawRate_DegPerSec, 32, Properties.VBoxCan.YawRateDegPerSec), new ChannelNameAndLength(CanChannelDisplayNames.XAcceleration, 32, Properties.VBoxCan.XAccel) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x600);
                    this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x600, 28));

                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x601, canIdentifiers[29] & 0x9FFFFFFF, (canIdentifiers[29] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.YAcceleration, 32, Properties.VBoxCan.YAccel), new ChannelNameAndLength(CanChannelDisplayNames.TemperatureDegC, 32, Properties.VBoxCan.TempDegC) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x601);
                    this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x601, 29));

                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, (uint)0x602, canIdentifiers[30] & 0x9FFFFFFF, (canIdentifiers[30] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.PitchRate, 32, Properties.VBoxCan.PitchRate), new ChannelNameAndLength(CanChannelDisplayNames.RollRate, 32, Properties.VBoxCan.RollRate) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x602);
                    this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x602, 30));

                    list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x603, canIdentifiers[31] & 0x9FFFFFFF, (canIdentifiers[31] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.ZAcceleration, 32, Properties.VBoxCan.ZAccel), new ChannelNameAndLength("Unused", 32, Properties.VBoxCan.Unused) }));
                    defaultOutputs.Add(DefaultVboxCanOutput.Default0x603);
                    this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x603, 31));

                    // From firmware 1.2 eight frames with identifiers below 0x301 are added in
                    // big-endian byte order, in slots 41 to 48, which lie in CAN_Id41_49 if
                    // CAN_Id1_40 has 40 entries.
                    if (this.Version.CompareTo(new Version(1, 2)) != -1)
                    {
                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x66, canIdentifiers[41] & 0x9FFFFFFF, (canIdentifiers[41] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.Errors, 32, Properties.VBoxCan.StahleErrors), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, Properties.VBoxCan.Unused) }, ByteOrder.BigEndian));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x66);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x66, 41));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x6B, canIdentifiers[42] & 0x9FFFFFFF, (canIdentifiers[42] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.ImuRollRate, 16, Properties.VBoxCan.ImuRollRate), new ChannelNameAndLength(CanChannelDisplayNames.ImuPitchRate, 16, Properties.VBoxCan.ImuPitchRate), new ChannelNameAndLength(CanChannelDisplayNames.ImuYawRate, 16, Properties.VBoxCan.ImuYawRate), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Properties.VBoxCan.Unused) }, ByteOrder.BigEndian));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x6B);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x6B, 42));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x75, canIdentifiers[43] & 0x9FFFFFFF, (canIdentifiers[43] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalAccelG, 16, Properties.VBoxCan.LongAccStahle), new ChannelNameAndLength(CanChannelDisplayNames.LateralAccelG, 16, Properties.VBoxCan.LatAccStahle), new ChannelNameAndLength(CanChannelDisplayNames.ImuZAccel, 16, Properties.VBoxCan.ImuZAccel), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Properties.VBoxCan.Unused) }, ByteOrder.BigEndian));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x75);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x75, 43));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x83, canIdentifiers[44] & 0x9FFFFFFF, (canIdentifiers[44] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.InverseRadiusPath, 16, Properties.VBoxCan.InverseRadiusPath), new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle, 16, Properties.VBoxCan.SlipAngleStahle), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, Properties.VBoxCan.Unused) }, ByteOrder.BigEndian));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x83);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x83, 44));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x95, canIdentifiers[45] & 0x9FFFFFFF, (canIdentifiers[45] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.RollImu, 16, Properties.VBoxCan.RollImuStahle), new ChannelNameAndLength(CanChannelDisplayNames.PitchImu, 16, Properties.VBoxCan.PitchImuStahle), new ChannelNameAndLength(CanChannelDisplayNames.RobotHeadingStahle, 16, Properties.VBoxCan.RobotHeadingStahle), new ChannelNameAndLength(CanChannelDisplayNames.Heading, 16, Properties.VBoxCan.HeadingStahle) }, ByteOrder.BigEndian));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x95);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x95, 45));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x9C, canIdentifiers[46] & 0x9FFFFFFF, (canIdentifiers[46] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.UtcTime, 32, Properties.VBoxCan.Time_since_midnight_UTC), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, Properties.VBoxCan.Unused) }, ByteOrder.BigEndian));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x9C);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x9C, 46));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x9F, canIdentifiers[47] & 0x9FFFFFFF, (canIdentifiers[47] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.LatitudeStahle, 32, Properties.VBoxCan.LatitudeStahle), new ChannelNameAndLength(CanChannelDisplayNames.LongitudeStahle, 32, Properties.VBoxCan.LongitudeStahle) }, ByteOrder.BigEndian));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0x9F);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0x9F, 47));

                        list.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0xAF, canIdentifiers[48] & 0x9FFFFFFF, (canIdentifiers[48] & 0x20000000) == 0x20000000, null, CanBusType.BothBuses, new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.XVelocityCarFrame, 16, Properties.VBoxCan.XVelocityCarFrame), new ChannelNameAndLength(CanChannelDisplayNames.YVelocityCarFrame, 16, Properties.VBoxCan.YVelocityCarFrame), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, Properties.VBoxCan.Unused) }, ByteOrder.BigEndian));
                        defaultOutputs.Add(DefaultVboxCanOutput.Default0xAF);
                        this.CanTxIndicies.Add(new Tuple<uint, int>((uint)0xAF, 48));
                    }

                    // CAN baud rates are stored in bit/s and passed in kbit/s, so 500000 becomes
                    // 500; non-zero termination floats mean enabled, and slots 0 to 4 supply the
                    // five frames 0x301 to 0x305.
                    this.vboxCanSS = new Vb3iSSVboxCan(this, this.VBoxCanPropertyHasChanged, (int)(this._model.eeprom.CANBus.BaudRate_Input.ByteSwap() / 1000), (int)(this._model.eeprom.CANBus.BaudRate_Output.ByteSwap() / 1000),
                        GetCanOutputRate(), this._model.eeprom.CANBus.Termination_Input != 0.0F, this._model.eeprom.CANBus.Termination_Output != 0.0F,
                        canIdentifiers[0] & 0x9FFFFFFF, (canIdentifiers[0] & 0x20000000) == 0x20000000, canIdentifiers[1] & 0x9FFFFFFF, (canIdentifiers[1] & 0x20000000) == 0x20000000, canIdentifiers[2] & 0x9FFFFFFF,
                        (canIdentifiers[2] & 0x20000000) == 0x20000000, canIdentifiers[3] & 0x9FFFFFFF, (canIdentifiers[3] & 0x20000000) == 0x20000000, canIdentifiers[4] & 0x9FFFFFFF, (canIdentifiers[4] & 0x20000000) == 0x20000000,
                        list.ToArray(), defaultOutputs.ToArray());

                    // Each output reports identifier and in-use changes through
                    // VBoxCanOutputIdHasChanged.
                    for (int i = 0; i < this.vboxCanSS.Output.Count; i++)
                    {
                        this.vboxCanSS.Output[i].PropertyChanged += (s, e) => this.VBoxCanOutputIdHasChanged((StandardCanOutputChannel)s);
                    }


                    // When a WPF application is running, the show/hide is deferred to
                    // application-idle priority on its dispatcher; without one it is applied at
                    // once.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // 0x307 uses the same firmware rule as the Gps getter, while 0x313
                            // follows the slip-angle flag at any firmware.
                            this.vboxCanSS.ShowHideOutput(new List<uint>() { 0x307 }, this.Version.CompareTo(TxId307SingleAntennaSupported) == -1 ? gps.IsInternalSlipAngleEnabled : true);
                            this.vboxCanSS.ShowHideOutput(new List<uint>() { 0x313 }, gps.IsInternalSlipAngleEnabled);
                        }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    }
                    else
                    {
                        this.vboxCanSS.ShowHideOutput(new List<uint>() { 0x307 }, this.Version.CompareTo(TxId307SingleAntennaSupported) == -1 ? gps.IsInternalSlipAngleEnabled : true);
                        this.vboxCanSS.ShowHideOutput(new List<uint>() { 0x313 }, gps.IsInternalSlipAngleEnabled);
                    }
                }

                return this.vboxCanSS;
            }
        }

        // One-shot handler registered by GetCanTx31EChannels while the engine type is unknown.
        // Once EngineType is reported as set or not None it unsubscribes itself and rebuilds the
        // 0x31E layout for the known engine.
        private void GpsWaitingForEngineTypeToBeSet_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Equals(e.PropertyName, "EngineType"))
            {
                if (this.Gps.EngineTypeSet == true || this.Gps.EngineType != GpsEngineType.None)
                {
                    this.Gps.PropertyChanged -= GpsWaitingForEngineTypeToBeSet_PropertyChanged;
                    var txId31E = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x31E);
                    if (txId31E != null)
                    {
                        txId31E.SetChannels(GetCanTx31EChannels());
                    }
                }
            }
        }

        /// <summary>
        /// The Vehicle CAN database to load when using the GPS Wheel Speed.
        /// </summary>
        public VehicleEcuDataBase VehicleDataBase
        {
            get => this.vehicleDataBase; private set
            { this.vehicleDataBase = value; this.RaisePropertyChanged(); }
        }

        public VehicleEcuDataBase VehicleEcuDataBaseInUse
        {
            get => this.vehicleDataBase;
            set { }
        }

        // Pairs of default CAN identifier and slot index in the combined identifier array, rebuilt
        // each time the CAN table is built.
        private List<Tuple<uint, int>> CanTxIndicies { get; set; }

        // Parsed from the version string inside the image, so it changes whenever _model is
        // replaced.
        public override Version Version => this.GetVersion(this.Model.eeprom.EepromVersionString);

        private Model Model => this._model;

        // Receiver firmware version parsed from the FWVER reply in GetGpsRevision; it is not set
        // for other engines.
        private System.Version F9FirmwareVersion { get; set; }

        // Set by CheckNmeaOutputOk when the Jbus NMEA load exceeds the serial rate, and cleared at
        // the start of each check.
        private bool IsSerialBandWidthError { get; set; }

        public bool CanSignalsInUse
        {
            get
            {
                // Checks the main CAN outputs first, then ADAS when visible, then the IMU custom
                // and wheel-speed outputs, stopping at the first in-use signal.
                bool inUse = this.VBoxCan.Output.FirstOrDefault(o => o.IsInUse) != null;
                if (!inUse)
                {
                    inUse = this.Adas?.CanOutput?.FirstOrDefault(o => o.IsInUse) != null;
                }

                if (!inUse)
                {
                    inUse = this.Imu?.CanOutput?.FirstOrDefault(o => o.IsInUse) != null || this.imu.WheelSpeedCanOutput?.FirstOrDefault(o => o.IsInUse) != null;
                }

                return inUse;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs post upload operations.
        /// </summary>
        /// <param name="message">Override success message to display to user.</param>
        /// <param name="onRcfSaveComplete">When settings are loaded from and unit, requests to save a RCF are actioned after reset has completed.
        /// The first property of the tuple defines the filename, the second property defines the action to call when the RCF has been saved to disk.
        /// If null, the RCF will not be saved.</param>
        /// <param name="checkKalmanFilterInitialised">Not used by this module.</param>
        protected override void OnUpdateSuccess(string message = "", Tuple<string, Action<RcfFileEventArgs>> onRcfSaveComplete = null, bool checkKalmanFilterInitialised = false)
        {
            // Settings are only written when quiet mode and the unlock both succeed. The CAN
            // settings are downloaded again in Melmevo Ethernet mode, and a failure there also
            // counts as an error.
            bool resetRequired = this.Port.SetQuiet_StandardProtocol(true, false, true) && this.Port.Unlock_StandardProtocol(false) && (this.EthernetMode != SlaveMode.Melmevo || this.DownloadCanSettings());
            // Lock and quiet-off run whatever the result, so the unit is not left unlocked after a
            // failed step.
            this.Port.Lock_StandardProtocol();
            this.Port.SetQuiet_StandardProtocol(false, false, true);

            // Only a full success goes on to the base handling; any failed step sends a retry
            // message on the sliding message channel instead.
            if (resetRequired)
            {
                base.OnUpdateSuccess(message, onRcfSaveComplete, false);
            }
            else
            {
                var initialisingMessage = new InformationMessage(BaseModulesResources.ErrorWritingToUnitTryAgain, BaseModulesResources.Information);
                Messenger.Default.Send(initialisingMessage, "SlidingInformationMessage");
            }
        }

        /// <summary>
        /// Called when properties are about to change.
        /// Save a local version of the existing model.
        /// </summary>
        public override void BeginEdit()
        {
            // Only the first BeginEdit takes a snapshot, so nested calls keep the state from
            // before the whole edit.
            if (this.IsEditing == false)
            {
                // The snapshot is a new Model built from the serialized bytes, so later edits to
                // _model do not reach it.
                this._backupModel = new Model(this._model.eeprom.StructureToByteArray());
                this.IsEditing = true;
            }
        }

        /// <summary>
        /// Property editing was cancelled.
        /// </summary>
        public override void CancelEdit()
        {
            if (this.IsEditing)
            {
                // Both fields go by ref, so the base method can put the backup back into _model.
                this.CancelEdit(ref this._model, ref this._backupModel);
            }
        }

        private bool CanSaveCanOutputToDbc(object param)
        {
            return this.IsBusy == false && this.CanSignalsInUse;
        }

        /// <summary>
        /// Properties have been committed successfully.
        /// </summary>
        public override void EndEdit()
        {
            if (this.IsEditing)
            {
                // The backup is replaced with an empty model rather than kept.
                this._backupModel = new Model(new byte[0]);
                this.IsEditing = false;
            }
        }

        private void ExecuteSaveCanOutputToDbc(object param)
        {
            var dataBase = this.GetCanOutput();
            // An empty signal list produces no file; saving runs asynchronously and reports
            // through SaveCanOutputToDbcComplete.
            if (dataBase != null && dataBase.Count > 0)
            {
                Melmevo.FileRoutines.Win.CanDataBase.SaveToDbcAsync(dataBase, this.SaveCanOutputToDbcComplete);
            }
        }

        /// <summary>
        /// Reads the GPS hardware revision.
        /// </summary>
        /// <returns>String containing hardware revision.</returns>
        public override string GetGpsHardwareVersion()
        {
            // Set only in the Omega branch of GetGpsRevision, so other engines return null here.
            return this.GpsHardwareVersion;
        }

        /// <summary>
        /// Reads the GPS firmware revision.
        /// </summary>
        /// <param name="gpsRevision">Property will contain the message read from the GPS receiver.</param>
        /// <returns>GPS engine type.</returns>
        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            var revision = GpsEngineType.None;
            // The generic revision query decides the branch: a reply containing "ubx" is handled
            // as an Omega engine, anything else goes to the other revision helper.
            GpsEngine.GetRevision(this, out gpsRevision);

            if (gpsRevision.Contains("ubx"))
            {
                revision = GpsEngineType.Omega;
                gpsRevision = BaseModulesResources.Unavailable;

                // The 0x308 frame is hidden for this engine if the CAN table already exists.
                this.vboxCanSS?.ShowHideOutput(new List<uint>() { 0x308 }, false);

                // A fixed six-byte request goes to GPS engine 1, passed as a string because
                // SendGPSMessage takes text.
                this.Gps.SendGPSMessage(this.Port, new System.Text.UTF7Encoding().GetString(new byte[] { 0xB5, 0x62, 0x0A, 0x04, 0, 0 }), this.UnitType, this.FirmwareRevision, revision, out byte[] response, false, GpsEngineNumber.Gps1);

                // The reply is split into NUL- or newline-separated pieces and only those starting
                // with "FWVER=" are used.
                var responseArray = System.Text.Encoding.UTF7.GetString(response).Split(new[] { '\0', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var firmware in responseArray.Where(s => s.StartsWith("FWVER=")))
                {
                    // Strips the 6-character "FWVER=" prefix, then any leading non-digit
                    // characters. For example "FWVER=ABC 1.32" becomes "1.32", which parses as a
                    // double and becomes Version 1.32, whereas "1.32.1" fails the double test and
                    // is skipped.
                    var value = firmware.Remove(0, 6);
                    while (int.TryParse(value[0].ToString(), out int a) == false) { value = value.Remove(0, 1); }
                    if (double.TryParse(value, out double versionCheck))
                    {
                        gpsRevision = $"{BaseModulesResources.Revision} : {value}";
                        this.F9FirmwareVersion = System.Version.TryParse(value, out Version version) ? version : new Version();
                    }
                }

                var hardwareVersion = new System.Text.StringBuilder();
                // Hardware version digits start at index 36 of the reply; each byte up to the
                // first zero is appended as its value minus 0x30, so 0x31, 0x32, 0x00 gives "12".
                int index = 36;

                while (response[index] != 0 && int.TryParse(response[index].ToString(), out int a))
                {
                    hardwareVersion.Append(response[index++] - 0x30);
                }

                if (hardwareVersion.Length > 0)
                {
                    this.GpsHardwareVersion = $"{BaseModulesResources.HardwareVersion} : {hardwareVersion}";
                }
            }
            else
            {
                revision = Javad.GetRevision(this, out gpsRevision);
            }

            // Both engine branches offer the same six NMEA rates.
            this.AvailableNmeaSpeeds = new ReadOnlyCollection<LogRate>(new List<LogRate> { LogRate.Rate100Hz, LogRate.Rate200Hz, LogRate.Rate500Hz, LogRate.Rate1000Hz, LogRate.Rate2000Hz, LogRate.Rate10000Hz });

            // Rebuilds the NMEA selection from the image now that the engine has been queried.
            this.SetSelectedNmeaOutput(revision);

            // When the CAN table was built before detection its layouts are adjusted now: Omega
            // gets the reduced layouts, other engines have 0x318 shown again.
            if (this.vboxCanSS != null)
            {
                if (revision == GpsEngineType.Omega)
                {
                    this.SetCanTxIdentifiersForF9Omega();
                }
                else
                {
                    this.vboxCanSS.ShowHideOutput(new List<uint>() { 0x318 }, true);
                }
            }

            return revision;
        }

        public List<string> GetRevisions() => this.Port.GetRevisions(this.UnitType);

        /// <summary>
        /// Restarts communications on the given port.
        /// </summary>
        public void RestartComms(ComPort port) => base.RestartSerialComms(port, true);

        /// <summary>
        /// Recreates the model when settings have been downloaded from a unit
        /// </summary>
        /// <param name="data">The new model</param>
        public override void ReCreateModel(IEnumerable<byte> data)
        {
            // Replaces the image only; the settings objects keep their old values until they are
            // rebuilt.
            this._model = new Model(data.ToArray());
        }

        protected override void CreateModel(byte[] data)
        {
            this._model = new Model(data);
            // When the structure is larger than the bytes supplied, the remainder is downloaded
            // starting where the data ends; for example an 8192-byte structure with 8000 bytes of
            // data fetches 192 bytes from offset 8000.
            int extraEepromSize = this.GetEepromSize() - data.Length;

            if (extraEepromSize > 0)
            {
                var additionalBytesExpected = this.Port.DownloadEEPROM(ProtocolTypes.StandardProtocol, data.Length, extraEepromSize);
                // The extra bytes are used only when exactly the expected count arrives; otherwise
                // the shorter image is kept.
                if (additionalBytesExpected.Count == extraEepromSize)
                {
                    additionalBytesExpected.InsertRange(0, data);
                    data = additionalBytesExpected.ToArray();
                    this._model = new Model(data);
                }
            }

            // The original copy comes from the final data, and later change checks and partial
            // uploads compare against it.
            this.CreateCopyOfOriginalEeprom(data);
        }

        protected override void ExecuteLoadSettings(object param)
        {
            // Settings loaded from file are applied through ReCreateProperties.
            this.LoadStandAloneModuleSettings(this.ReCreateProperties, true, (byte)170);
        }

        protected override void ExecuteSaveSettings(object param)
        {
            // The saved file records unit type, subtype, version and serial number together with
            // the whole image.
            this.OnSettingsSaved(MelmevoSettingsFiles.Save(this.UnitType, this.SubType, this.Version, this.SerialNumber, this.GetEepromDataAsByteList().ToArray()));
        }

        public override List<byte> GetEepromDataAsByteList() => this._model.eeprom.StructureToByteArray().ToList();

        // Size comes from marshalling the EEPROM struct, so it follows the struct layout and not
        // the data last received.
        protected override int GetEepromSize() => Marshal.SizeOf(this._model.eeprom);

        protected override void SetEepromSpecialCode(List<byte> data, bool unlockRequired)
        {
            // A shorter list would fail on the index writes below, so the full struct size is
            // required.
            if (data.Count < this.GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            // Bytes 1 to 65 and 8176 to 8187 are read from the unit and copied over data, so those
            // regions hold the unit's values rather than the supplied ones; the 65 bytes read from
            // offset 1 land in data[1] to data[65].
            var bytes = this.Port.DownloadFromUnit_StandardProtocol(1, 65, true, unlockRequired);
            for (int i = 0; i < bytes.Count; i++)
            {
                data[1 + i] = bytes[i];
            }

            bytes = this.Port.DownloadFromUnit_StandardProtocol(8176, 12, true, unlockRequired);
            for (int i = 0; i < bytes.Count; i++)
            {
                data[8176 + i] = bytes[i];
            }
        }

        private void AdasPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentMode" || e.PropertyName == "CurrentSubMode")
            {
                // Mode and sub-mode map to stored codes: PedestrianRobot 2; Abd 5 with sub-mode
                // Target2, else 4; SideTarget 9 with Target3, 8 with Target2, else 7; any other
                // mode 0.
                switch (((AdasSettings)sender).CurrentMode)
                {
                    case AdasMode.PedestrianRobot: this._model.eeprom.AdasMode = 2.ByteSwap(); break;
                    case AdasMode.Abd: this._model.eeprom.AdasMode = string.Equals(((AdasSettings)sender).CurrentSubMode, BaseModulesResources.Target2) ? 5.ByteSwap() : 4.ByteSwap(); break;
                    case AdasMode.SideTarget: this._model.eeprom.AdasMode = string.Equals(((AdasSettings)sender).CurrentSubMode, BaseModulesResources.Target3) ? 9.ByteSwap() : string.Equals(((AdasSettings)sender).CurrentSubMode, BaseModulesResources.Target2) ? 8.ByteSwap() : 7.ByteSwap(); break;
                    default: this._model.eeprom.AdasMode = 0.ByteSwap(); break;
                }

                // The IMU is told whether ADAS is active, which ImuPropertyHasChanged handles by
                // setting or clearing bit 0 of KF_StatusBits; the serial mode is then recomputed
                // because the RTK mode depends on ADAS being on.
                this.Imu.IsAdasModeEnabled = ((AdasSettings)sender).CurrentMode == AdasMode.Off ? false : true;
                this.SerialMode = this.CheckSerialMode;
            }
            else if (e.PropertyName.StartsWith("CanOutput_") && ((AdasSettings)sender).CanOutput != null && int.TryParse(e.PropertyName.Remove(0, 10), out int index) && index < ((AdasSettings)sender).CanOutput.Count)
            {
                // For "CanOutput_N" the index follows the 10-character prefix and must be below
                // the ADAS output count. The stored value gets 0x80000000 for extended frames and
                // 0x20000000 when in use, matching how the CAN table reads slots.
                var channel = ((AdasSettings)sender).CanOutput[index];
                var canId = channel.Identifier;
                if (channel.IsExtended)
                {
                    canId |= 0x80000000;
                }

                if (channel.IsInUse)
                {
                    canId |= 0x20000000;
                }

                // ADAS outputs 0 to 8 go to CAN_Id1_40[9] to [17], 9 and 10 to [20] and [21], and
                // 11 to CAN_Id41_49[0]; for example "CanOutput_10" writes CAN_Id1_40[21].
                // CreateProperties reads the same slots back in this order.
                if (index < 9)
                {
                    this._model.eeprom.CAN_Id1_40[index + 9] = canId.ByteSwap();
                }
                else if (index < 11)
                {
                    this._model.eeprom.CAN_Id1_40[index + 11] = canId.ByteSwap();
                }
                else if (index == 11)
                {
                    this._model.eeprom.CAN_Id41_49[0] = canId.ByteSwap();
                }
            }

            // Runs for every ADAS change, including property names not handled above.
            this.CheckCanBusBandWidthUsage();
        }

        private void BrakeTestPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only four brake-test properties are stored: the speeds as swapped floats and the
            // auto-correct flag as swapped 1.0 or plain 0.
            switch (e.PropertyName)
            {
                case "StartSpeed": this._model.eeprom.braketestspeedstart = ((float)((BrakeTestSettings)sender).StartSpeed).ByteSwap(); break;
                case "EndSpeed": this._model.eeprom.braketestspeedend = ((float)((BrakeTestSettings)sender).EndSpeed).ByteSwap(); break;
                case "CorrectedDistanceStartSpeed": this._model.eeprom.braketestcorrecteddiststartspeed = ((float)((BrakeTestSettings)sender).CorrectedDistanceStartSpeed).ByteSwap(); break;
                case "AutoCorrectDistance": this._model.eeprom.braketestcorrecteddistauto = ((BrakeTestSettings)sender).AutoCorrectDistance ? 1.0f.ByteSwap() : 0.0f; break;
            }
        }

        private void CentreOfGravitySlipOffsetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Offsets are stored signed: the ahead/behind component as the longitudinal value and
            // the right/left component as the lateral value. The wheel-position handlers below
            // follow the same scheme.
            if (e.PropertyName == "AheadBehind" || e.PropertyName == "AheadBehindValue")
            {
                this._model.eeprom.DANT_COG_Slip_Lng = Convert.ToSingle(this.centreOfGravitySlipOffset.SignedAheadBehindValue).ByteSwap();
            }
            else if (e.PropertyName == "RightLeft" || e.PropertyName == "RightLeftValue")
            {
                this._model.eeprom.DANT_COG_Slip_Lat = Convert.ToSingle(this.centreOfGravitySlipOffset.SignedRightLeftValue).ByteSwap();
            }
        }

        private bool CheckCanBusBandWidthUsage()
        {
            bool bandWidthOk = false;

            // Determine current configuration
            int totalMessageIDs = 0;
            // Counts in-use main CAN frames only while CAN output is enabled, then in-use ADAS
            // outputs, then in-use IMU outputs while IMU integration is on.
            if (this.VBoxCan != null)
            {
                foreach (var output in this.VBoxCan.Output)
                {
                    if (this.VBoxCan.IsOutputEnabled && output.IsInUse)
                    {
                        totalMessageIDs++;
                    }
                }
            }

            if (this.Adas != null && this.Adas.CanOutput != null)
            {
                foreach (var adasOutput in this.Adas.CanOutput.Where(i => i.IsInUse))
                {
                    totalMessageIDs++;
                }
            }

            if (this.Imu != null && this.Imu.IsImuIntegrationEnabled && this.imu.CanOutput != null)
            {
                foreach (var imuOutput in this.Imu.CanOutput.Where(i => i.IsInUse))
                {
                    totalMessageIDs++;
                }
            }

            totalMessageIDs++; // Adding 1 for Rx Channel

            if (this.VBoxCan != null)
            {
                // Worked example: if (int)OutputRate were 100 and the output baud 500, the
                // interval is 100, maxMessages is 500 x 1000 / 100 = 5000, and floor(5000 x 0.75 /
                // 128) = 29. With 10 identifiers usage is 10 x 100 / 29, about 34.5 percent.
                int intervalMilliSeconds = 10000 / (int)this.vboxCanSS.OutputRate;
                double maxMessages = (((int)this.vboxCanSS.OutputBaudRate) * 1000.0) / intervalMilliSeconds;

                // Allow 25% overhead for Message IDs alone
                maxMessages = Math.Floor(maxMessages * 0.75 / 128);

                bandWidthOk = true;
                // A count equal to the limit already counts as overload; the error flag is set
                // only if it is not already set.
                if (totalMessageIDs < Math.Floor(maxMessages))
                {
                    this.VBoxCan.VciBusBandWidthError = false;
                }
                else
                {
                    bandWidthOk = false;
                    if (this.VBoxCan.VciBusBandWidthError == false)
                    {
                        this.VBoxCan.VciBusBandWidthError = true;
                    }
                }

                // The same usage figure is reported for both buses.
                double bandWidthUsed = (totalMessageIDs * 100) / maxMessages;
                this.VBoxCan.MelmevoBusUsage = bandWidthUsed;
                this.VBoxCan.VciBusUsage = bandWidthUsed;
                this.RaisePropertyChanged("MaximumChannelUsage");
            }

            return bandWidthOk;
        }

        private void CheckForEthernetSupport()
        {
            int infoIndex = -1;
            string mainApp = string.Empty;

            // Look for Front Panel Version
            for (int i = 0; i < this.Information.Count; i++)
            {
                // If several lines match, the last one found wins in both searches.
                if (this.Information[i].StartsWith(Melmevo.Comms.Serial.Properties.Resources.FrontPanelVersion))
                {
                    infoIndex = i;
                }

                if (this.Information[i].StartsWith(Melmevo.Comms.Serial.Properties.Resources.FrontApplication))
                {
                    mainApp = this.Information[i];
                }
            }

            // Both lines must be present. With the main application marker the front panel line is
            // relabelled and Ethernet is flagged; otherwise that line is dropped. The application
            // line is removed in either case.
            if (infoIndex != -1 && mainApp != string.Empty)
            {
                if (mainApp.Contains(Melmevo.Comms.Serial.Properties.Resources.MainApplication))
                {
                    this.Information[infoIndex] = this.Information[infoIndex].Replace(Melmevo.Comms.Serial.Properties.Resources.FrontPanelVersion, "Ethernet version");
                    this.HasEthernet = true;
                }
                else
                {
                    this.Information.RemoveAt(infoIndex);
                }

                this.Information.Remove(mainApp);
            }
        }

        public void CheckNmeaOutputOk(NmeaMessages nmeaOutput, LogRate nmeaUpdateRateHz, KnownBaudRate nmeaBaudRate, SerialMode serialMode, bool rl1, bool att)
        {
            // Maps the NMEA rate to the multiplier applied to the message length: 100 for
            // Rate100Hz down to 0.5 for Rate20000Hz; unlisted rates count as 100.
            Func<LogRate, double> getUpdateRate = delegate (LogRate logRate)
            {
                var current = 100d;
                switch (logRate)
                {
                    case LogRate.Rate100Hz: current = 100; break;
                    case LogRate.Rate200Hz: current = 50; break;
                    case LogRate.Rate500Hz: current = 20; break;
                    case LogRate.Rate1000Hz: current = 10; break;
                    case LogRate.Rate2000Hz: current = 5; break;
                    case LogRate.Rate5000Hz: current = 2; break;
                    case LogRate.Rate10000Hz: current = 1; break;
                    case LogRate.Rate20000Hz: current = 0.5; break;
                }

                return current;
            };

            // The error flag is cleared first and only Jbus mode can set it again; other modes
            // pass without a check.
            this.IsSerialBandWidthError = false;
            if (serialMode == SerialMode.Jbus)
            {
                double current = getUpdateRate(nmeaUpdateRateHz);

                // RL1 and ATT sentences add 60 each to the NMEA message length.
                int additional = (rl1 ? 60 : 0) + (att ? 60 : 0);
                // Worked example: a message length of 70 with RL1 on gives 130; at Rate100Hz the
                // multiplier is 100, so 13000 is compared with (int)nmeaBaudRate / 11, which is
                // 10472 if the rate's value is 115200, and the check fails.
                if ((int)((NmeaData.GetMessageLength(nmeaOutput) + additional) * current) > (int)nmeaBaudRate / 11)
                {
                    // Error about NMEA message sentences
                    var allBaudRates = Enum.GetValues(typeof(KnownBaudRate)).Cast<KnownBaudRate>().ToList();
                    // Searches rates in Enum.GetValues order, starting one entry before the
                    // selected rate and moving toward index 1, stopping at the first that fits; if
                    // the loop reaches index 0 no baud suggestion is added.
                    int maxBaudIndex = allBaudRates.IndexOf(nmeaBaudRate) - 1;
                    while (maxBaudIndex > 0)
                    {
                        if ((int)((NmeaData.GetMessageLength(nmeaOutput) + additional) * current) > (int)allBaudRates[maxBaudIndex] / 11)
                        {
                            maxBaudIndex--;
                        }
                        else
                        {
                            break;
                        }
                    }

                    var errorMessage = new StringBuilder();
                    if (maxBaudIndex > 0)
                    {
                        errorMessage.AppendLine(string.Format(VB3iSpeedSensorResources.MaxBaudForNmeaIs, nmeaUpdateRateHz.LocalisedString(), allBaudRates[maxBaudIndex].LocalisedString()));
                    }

                    var allUpdateRates = this.AvailableNmeaSpeeds.ToList();
                    // Searches later entries of AvailableNmeaSpeeds for the first rate that fits
                    // the current baud. Continuing the example, Rate200Hz gives 130 x 50 = 6500,
                    // within 10472, so Rate200Hz is suggested.
                    int maxRateIndex = allUpdateRates.IndexOf(nmeaUpdateRateHz) + 1;
                    while (maxRateIndex < allUpdateRates.Count)
                    {
                        if ((int)((NmeaData.GetMessageLength(nmeaOutput) + additional) * getUpdateRate(allUpdateRates[maxRateIndex])) > (int)nmeaBaudRate / 11)
                        {
                            maxRateIndex++;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (maxRateIndex < allUpdateRates.Count)
                    {
                        errorMessage.AppendLine(string.Format(VB3iSpeedSensorResources.MaxUpdateRateForNmeaIs, nmeaBaudRate.LocalisedString(), allUpdateRates[maxRateIndex].LocalisedString()));
                    }

                    this.IsSerialBandWidthError = true;
                    // Suggestions, if any, follow the standard message after a blank line.
                    Messenger.Default.Send(new InformationMessage(string.IsNullOrEmpty(errorMessage.ToString()) ? SerialBandWidthErrorMessage : $"{SerialBandWidthErrorMessage}{Environment.NewLine}{Environment.NewLine}{errorMessage}", VB3iSpeedSensorResources.Information), "SlidingInformationMessage");
                }
            }

            // Queued on the UI dispatcher so command states are re-evaluated after the check.
            Application.Current.Dispatcher.BeginInvoke((Action)(() => { CommandHelper.RefreshCommands(); }));
        }

        private void CreateProperties()
        {
            // Builds every settings object from the current image; ReCreateProperties calls it
            // again after a load, so each subscribed object has its old handler removed before it
            // is replaced.
            this.DigitalInput = new DigitalInput(this._model.eeprom.digitalIOinputmode, this.DigitalInputPropertyHasChanged);

            this.DigitalOutput = new DigitalOutput(this._model.eeprom.digitalIOoutputmode, this._model.eeprom.digitalIOoutputppm, this._model.eeprom.laptimingpulsewidth, this._model.eeprom.laptimingpulsepolarity, this.DigitalOutputPropertyHasChanged);

            // IMU custom CAN outputs live in slots 26 and 27 and the wheel-speed output in slot
            // 32; ImuPropertyHasChanged writes back to the same slots.
            var customCanOutput = new uint[] { this._model.eeprom.CAN_Id1_40[26].ByteSwap(), this._model.eeprom.CAN_Id1_40[27].ByteSwap() };
            // Flags are decoded as: IMU integration non-zero, ADAS from bit 0 of KF_StatusBits,
            // IMU internal when imu_location is zero, wheel speeds non-zero, roof mount non-zero.
            // Offsets are passed right/left first, then ahead/behind, then above/below.
            this.Imu = new ImuSettings(
                this,
                Convert.ToInt32(this._model.eeprom.IMUIntegration.ByteSwap()) != 0,
                (this._model.eeprom.KF_StatusBits.ByteSwap() & 1) == 1,
                Convert.ToInt32(this._model.eeprom.imu_location.ByteSwap()) == 0,
                Convert.ToInt32(this._model.eeprom.imu_wheelspeeds.ByteSwap()) != 0,
                new ImuLeverArmOffsets(this._model.eeprom.Ant2WSSyoffset.ByteSwap(), this._model.eeprom.Ant2WSSxoffset.ByteSwap(), this._model.eeprom.Ant2WSSzoffset.ByteSwap(), true, true, true),
                Convert.ToInt32(this._model.eeprom.imu_roofmount.ByteSwap()) != 0,
                new ImuLeverArmOffsets(this._model.eeprom.imu2gpsyoffset.ByteSwap(), this._model.eeprom.imu2gpsxoffset.ByteSwap(), this._model.eeprom.imu2gpszoffset.ByteSwap(), true, true, true),
                new ImuLeverArmOffsets(this._model.eeprom.imu2selpntyoffset.ByteSwap(), this._model.eeprom.imu2selpntxoffset.ByteSwap(), this._model.eeprom.imu2selpntzoffset.ByteSwap(), true, true, true),
                Convert.ToInt32(this._model.eeprom.imu_Orientation1.ByteSwap()),
                Convert.ToInt32(this._model.eeprom.imu_Orientation2.ByteSwap()),
                customCanOutput,
                this._model.eeprom.CAN_Id1_40[WheelSpeedCanOutputIndex].ByteSwap(),
                this._model.eeprom.imu_WheelSpeed1,
                this._model.eeprom.imu_WheelSpeed2,
                this.ImuPropertyHasChanged);

            // Robot setup exists when the GPS is not RTK, or for SubType 115 when the DGPS offers
            // CMRinput_RTCM2xDecode; otherwise the field is cleared without a change notification.
            // IsRtk is set only by GpsPropertyHasChanged, so the gps field is populated when the
            // second test is reached.
            if (this.IsRtk == false || (this.SubType == 115 && this.gps.Dgps.AvailableModes != null && this.gps.Dgps.AvailableModes.Contains(DgpsMode.CMRinput_RTCM2xDecode)))
            {
                this.RobotSetup = new RobotSetup(this._model.eeprom.RobotMode, this.RobotModePropertyHasChanged);
            }
            else
            {
                this.robotSetup = null;
            }

            // Each slip-offset object is rebuilt as (lateral, longitudinal, 0) from the image and
            // re-subscribed; unsubscribing first stops a replaced object from still writing into
            // the image.
            if (this.CentreOfGravitySlipOffset != null) { this.CentreOfGravitySlipOffset.PropertyChanged -= CentreOfGravitySlipOffsetPropertyChanged; }
            this.CentreOfGravitySlipOffset = new ImuLeverArmOffsets(this._model.eeprom.DANT_COG_Slip_Lat.ByteSwap(), this._model.eeprom.DANT_COG_Slip_Lng.ByteSwap(), 0, true, true, true);
            this.CentreOfGravitySlipOffset.PropertyChanged += CentreOfGravitySlipOffsetPropertyChanged;

            if (this.FrontLeftSlipOffset != null) { this.FrontLeftSlipOffset.PropertyChanged -= FrontLeftSlipOffsetPropertyChanged; }
            this.FrontLeftSlipOffset = new ImuLeverArmOffsets(this._model.eeprom.DANT_FL_Slip_Lat.ByteSwap(), this._model.eeprom.DANT_FL_Slip_Lng.ByteSwap(), 0, true, true, true);
            this.FrontLeftSlipOffset.PropertyChanged += FrontLeftSlipOffsetPropertyChanged;

            if (this.FrontRightSlipOffset != null) { this.FrontRightSlipOffset.PropertyChanged -= FrontRightSlipOffsetPropertyChanged; }
            this.FrontRightSlipOffset = new ImuLeverArmOffsets(this._model.eeprom.DANT_FR_Slip_Lat.ByteSwap(), this._model.eeprom.DANT_FR_Slip_Lng.ByteSwap(), 0, true, true, true);
            this.FrontRightSlipOffset.PropertyChanged += FrontRightSlipOffsetPropertyChanged;

            if (this.RearLeftSlipOffset != null) { this.RearLeftSlipOffset.PropertyChanged -= RearLeftSlipOffsetPropertyChanged; }
            this.RearLeftSlipOffset = new ImuLeverArmOffsets(this._model.eeprom.DANT_RL_Slip_Lat.ByteSwap(), this._model.eeprom.DANT_RL_Slip_Lng.ByteSwap(), 0, true, true, true);
            this.RearLeftSlipOffset.PropertyChanged += RearLeftSlipOffsetPropertyChanged;

            if (this.RearRightSlipOffset != null) { this.RearRightSlipOffset.PropertyChanged -= RearRightSlipOffsetPropertyChanged; }
            this.RearRightSlipOffset = new ImuLeverArmOffsets(this._model.eeprom.DANT_RR_Slip_Lat.ByteSwap(), this._model.eeprom.DANT_RR_Slip_Lng.ByteSwap(), 0, true, true, true);
            this.RearRightSlipOffset.PropertyChanged += RearRightSlipOffsetPropertyChanged;

            if (this.LapTiming != null) { this.LapTiming.PropertyChanged -= this.LapTimingPropertyChnaged; }
            // Lap timing takes gate width, retrigger time, pulse width, split-to-split flag and
            // the start, end and split gates.
            this.LapTiming = new LapTimingSettings(this, this._model.eeprom.gateWidth.ByteSwap(), this._model.eeprom.laptimingretriggertime.ByteSwap(), this._model.eeprom.laptimingpulsewidth.ByteSwap(), this._model.eeprom.laptimingsplittosplit != 0.0f, this._model.eeprom.StartGate, this._model.eeprom.EndGate, this._model.eeprom.SplitGate);
            this.LapTiming.PropertyChanged += this.LapTimingPropertyChnaged;

            if (this.BrakeTest != null) { this.brakeTest.PropertyChanged -= this.BrakeTestPropertyChanged; }
            this.BrakeTest = new BrakeTestSettings(
                this._model.eeprom.braketestspeedstart.ByteSwap(),
                this._model.eeprom.braketestspeedend.ByteSwap(),
                this._model.eeprom.braketestcorrecteddiststartspeed.ByteSwap(),
                this._model.eeprom.braketestcorrecteddistauto != 0.0f);
            this.BrakeTest.PropertyChanged += this.BrakeTestPropertyChanged;

            // The twelve ADAS outputs are gathered from slots 9 to 17, 20 and 21 and
            // CAN_Id41_49[0], in the order AdasPropertyChanged writes them.
            var customCanOutput2 = new uint[12];
            for (int i = 0; i < 9; i++)
            {
                customCanOutput2[i] = this._model.eeprom.CAN_Id1_40[9 + i].ByteSwap();
            }

            for (int i = 0; i < 2; i++)
            {
                customCanOutput2[i + 9] = this._model.eeprom.CAN_Id1_40[20 + i].ByteSwap();
            }

            customCanOutput2[11] = this._model.eeprom.CAN_Id41_49[0].ByteSwap();

            // Both the removal and the subscription go through the Adas getter, which yields null
            // unless RTK or the pedestrian-target robot mode applies; in that case no handler is
            // attached.
            if (this.Adas != null)
            {
                this.Adas.PropertyChanged -= this.AdasPropertyChanged;
            }

            var mode = this._model.eeprom.AdasMode.ByteSwap();
            // The last argument tells AdasSettings whether the non-RTK pedestrian-target case
            // applies.
            this.Adas = new AdasSettings(this, mode, customCanOutput2, this.IsRtk == false && this.RobotSetup?.Mode == RobotSetupMode.AbdPedestrianTarget);

            if (this.Adas != null)
            {
                this.Adas.PropertyChanged += this.AdasPropertyChanged;
            }

            // Reassigning the computed mode normalises the stored code and, for Basic or
            // pass-through modes, forces 115200 baud.
            this.SerialMode = this.CheckSerialMode;
            // With all CAN users rebuilt, bus usage is recalculated.
            this.CheckCanBusBandWidthUsage();
        }

        private void DigitalInputPropertyHasChanged(string propertyName)
        {
            switch (propertyName)
            {
                // Only Mode is stored; other digital-input property names are ignored.
                case "Mode": this._model.eeprom.digitalIOinputmode = Convert.ToSingle(this.digitalInput.Mode).ByteSwap(); break;
            }
        }

        private void DigitalOutputPropertyHasChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "Mode": this._model.eeprom.digitalIOoutputmode = Convert.ToSingle(this.digitalOutput.Mode).ByteSwap(); break;
                case "Ppm": this._model.eeprom.digitalIOoutputppm = Convert.ToSingle(this.digitalOutput.Ppm).ByteSwap(); break;
                // PulseDuration shares laptimingpulsewidth with the lap-timing LapPulseWidth, so
                // the later of the two edits is what gets stored; polarity below is a swapped int,
                // not a float.
                case "PulseDuration": this._model.eeprom.laptimingpulsewidth = Convert.ToSingle(this.digitalOutput.PulseDuration).ByteSwap(); break;
                case "PulsePolarity": this._model.eeprom.laptimingpulsepolarity = Convert.ToInt32(this.digitalOutput.PulsePolarity).ByteSwap(); break;
            }
        }

        // Front-left counterpart of the centre-of-gravity handler, writing DANT_FL_Slip_Lng and
        // DANT_FL_Slip_Lat.
        private void FrontLeftSlipOffsetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AheadBehind" || e.PropertyName == "AheadBehindValue")
            {
                this._model.eeprom.DANT_FL_Slip_Lng = Convert.ToSingle(this.frontLeftSlipOffset.SignedAheadBehindValue).ByteSwap();
            }
            else if (e.PropertyName == "RightLeft" || e.PropertyName == "RightLeftValue")
            {
                this._model.eeprom.DANT_FL_Slip_Lat = Convert.ToSingle(this.frontLeftSlipOffset.SignedRightLeftValue).ByteSwap();
            }
        }

        // Front-right counterpart, writing DANT_FR_Slip_Lng and DANT_FR_Slip_Lat.
        private void FrontRightSlipOffsetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AheadBehind" || e.PropertyName == "AheadBehindValue")
            {
                this._model.eeprom.DANT_FR_Slip_Lng = Convert.ToSingle(this.frontRightSlipOffset.SignedAheadBehindValue).ByteSwap();
            }
            else if (e.PropertyName == "RightLeft" || e.PropertyName == "RightLeftValue")
            {
                this._model.eeprom.DANT_FR_Slip_Lat = Convert.ToSingle(this.frontRightSlipOffset.SignedRightLeftValue).ByteSwap();
            }
        }

        private Collection<CanFullSignal> GetCanOutput()
        {
            // Collects signals from the main CAN table, ADAS when visible, and the IMU, cloning
            // each so the DBC export works on separate objects.
            var data = new Collection<CanFullSignal>();
            foreach (CanFullSignal item in this.VBoxCan.GetCanSignals(null))
            {
                data.Add((CanFullSignal)item.Clone());
            }

            if (this.Adas != null)
            {
                foreach (CanFullSignal item in this.Adas.GetCanSignals())
                {
                    data.Add((CanFullSignal)item.Clone());
                }
            }

            foreach (CanFullSignal item in this.Imu.GetCanSignals())
            {
                data.Add((CanFullSignal)item.Clone());
            }

            return data;
        }

        private LogRate GetCanOutputRate()
        {
            var updateRate = LogRate.Rate100Hz;
            // The stored value is an interval: 1 gives Rate10000Hz, 2 Rate5000Hz, 5 Rate2000Hz, 10
            // Rate1000Hz, 20 Rate500Hz and 50 Rate200Hz, the inverse of the OutputRate case in
            // VBoxCanPropertyHasChanged.
            switch (Convert.ToInt32(this._model.eeprom.CANBus.Updaterate.ByteSwap()))
            {
                case 1: updateRate = LogRate.Rate10000Hz; break;
                case 2: updateRate = LogRate.Rate5000Hz; break;
                case 5: updateRate = LogRate.Rate2000Hz; break;
                case 10: updateRate = LogRate.Rate1000Hz; break;
                case 20: updateRate = LogRate.Rate500Hz; break;
                case 50: updateRate = LogRate.Rate200Hz; break;
                // Any other stored value, including 100 itself, yields Rate100Hz and is rewritten
                // as 100, so a read can change the image.
                default: this._model.eeprom.CANBus.Updaterate = 100f.ByteSwap(); break;
            }

            return updateRate;
        }

        private ChannelNameAndLength[] GetCanTx31EChannels()
        {
            var channels = new List<ChannelNameAndLength>() { new ChannelNameAndLength(CanChannelDisplayNames.HighResolutionSpeed, 32, Properties.VBoxCan.HighResolutionSpeed) };
            // Before firmware 1.1 the frame is speed plus 32 unused bits.
            if (this.Version.CompareTo(new Version(1, 1)) == -1)
            {
                channels.Add(new ChannelNameAndLength("Unused", 32, Properties.VBoxCan.Unused));
            }
            else
            {
                channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.GpsSatellites, 8, CanChannelDisplayNames.GpsSatellites));
                channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.GlonassSatellites, 8, CanChannelDisplayNames.GlonassSatellites));

                // Once the engine type is known, Omega adds Galileo and Beidou counts of 8 bits
                // each and other engines 16 unused bits, giving 64 bits in total; until then only
                // 48 bits are returned and a handler waits to complete the layout.
                if (this.Gps.EngineTypeSet || this.Gps.EngineType != GpsEngineType.None)
                {
                    if (this.Gps.EngineType == GpsEngineType.Omega)
                    {
                        channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.GalileoSatellites, 8, CanChannelDisplayNames.GalileoSatellites));
                        channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.BeidouSatellites, 8, CanChannelDisplayNames.BeidouSatellites));
                    }
                    else
                    {
                        channels.Add(new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused));
                    }
                }
                else
                {
                    this.Gps.PropertyChanged += GpsWaitingForEngineTypeToBeSet_PropertyChanged;
                }
            }

            return channels.ToArray();
        }

        private DgpsMode GetDgpsMode()
        {
            DgpsMode mode = DgpsMode.None;
            // Stored codes 6, 7 and 8 map to the named RTK modes; any other code is cast straight
            // to DgpsMode. The DgpsMode case in GpsPropertyHasChanged applies the reverse mapping.
            switch ((int)this._model.eeprom.GPS_DGPSmode.ByteSwap())
            {
                case 6: mode = DgpsMode.RTKRover_RTCM2x; break;
                case 7: mode = DgpsMode.RTKBase_RTCM2x; break;
                case 8: mode = DgpsMode.RTK_OutputOnly; break;
                default: mode = (DgpsMode)this._model.eeprom.GPS_DGPSmode.ByteSwap(); break;
            }

            return mode;
        }

        private void GpsPropertyHasChanged(object s, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Dgps":
                    // For non-Omega engines, IsRtk is set as soon as any available mode is an RTK
                    // base or rover mode; the loop breaks at the first match.
                    if (this.gps.EngineType != GpsEngineType.Omega && this.gps.Dgps.AvailableModes?.Count > 0)
                    {
                        foreach (var mode in this.gps.Dgps.AvailableModes.Where(m => m == DgpsMode.RTKBase_RTCM2x || m == DgpsMode.RTKRover_RTCM2x))
                        {
                            this.IsRtk = true;
                            this.RaisePropertyChanged("IsRtk");
                            break;
                        }

                        // Without RTK support, RTK-only modes are removed from the list the DGPS
                        // settings offer.
                        if (this.IsRtk == false)
                        {
                            var rtkModes = new List<DgpsMode> { DgpsMode.CMRoutput, DgpsMode.CMRinput_RTCM2xDecode, DgpsMode.RTKRover_Compressed, DgpsMode.RTKRover_NoDataOut, DgpsMode.RTKBase_NoDataOut, DgpsMode.RTK_InputOnly, DgpsMode.RTK_OutputOnly };
                            var availableModes = new List<DgpsMode>();
                            foreach (var availableMode in this.gps.Dgps.AvailableModes.Where(m => !rtkModes.Contains(m)))
                            {
                                availableModes.Add(availableMode);
                            }

                            this.gps.Dgps.UpdateAvailableModes(availableModes);
                        }
                    }

                    break;

                case "DgpsMode":
                    // Omega engines do not write the DGPS mode into the image.
                    if (this.gps.EngineType != GpsEngineType.Omega)
                    {
                        switch (this.gps.Dgps.Mode)
                        {
                            case DgpsMode.RTKRover_RTCM2x: this._model.eeprom.GPS_DGPSmode = 6.0f.ByteSwap(); break;
                            case DgpsMode.RTKBase_RTCM2x: this._model.eeprom.GPS_DGPSmode = 7.0f.ByteSwap(); break;
                            case DgpsMode.RTK_OutputOnly: this._model.eeprom.GPS_DGPSmode = 8.0f.ByteSwap(); break;
                            default: this._model.eeprom.GPS_DGPSmode = ((float)this.gps.Dgps.Mode).ByteSwap(); break;
                        }
                    }

                    break;

                // Stored as a swapped float of the enum value; ReCreateProperties accepts it back
                // only if it is a defined DgpsBaudRate.
                case "DgpsBaudRate": this._model.eeprom.GPS_DGPSrate = ((float)this.gps.Dgps.BaudRate).ByteSwap(); break;

                case "EngineType":
                    // MAX2 engines do not offer 5; the list set here is what the ElevationMask
                    // getter validates against.
                    if (this.gps.EngineType == GpsEngineType.MAX2)
                    {
                        this.AvailableElevationMasks = new ReadOnlyCollection<ushort>(new List<ushort> { 10, 15, 20, 25 });
                    }
                    else
                    {
                        this.AvailableElevationMasks = new ReadOnlyCollection<ushort>(new List<ushort> { 5, 10, 15, 20, 25 });
                    }

                    break;

                case "Optimisation":
                    // The optimisation level is stored as the engine's matching dynamic-mode
                    // number; ReCreateProperties maps it back the same way.
                    switch (this.gps.Optimisation)
                    {
                        case GpsOptimisation.High: this._model.eeprom.GPS_DynamicMode = Convert.ToSingle(this.gps.HighDynamics).ByteSwap(); break;
                        case GpsOptimisation.Medium: this._model.eeprom.GPS_DynamicMode = Convert.ToSingle(this.gps.MediumDynamics).ByteSwap(); break;
                        case GpsOptimisation.Low: this._model.eeprom.GPS_DynamicMode = Convert.ToSingle(this.gps.LowDynamics).ByteSwap(); break;
                    }

                    break;

                case "IsInternalSlipAngleEnabled":
                    // Toggling slip angle updates the stored flag, shows or hides 0x307 and 0x313,
                    // and lays out 0x306 and 0x314 again, each still 64 bits.
                    this._model.eeprom.DANT_enabled = this.gps.IsInternalSlipAngleEnabled ? 1.0f.ByteSwap() : 0.0f;
                    this.VBoxCan.ShowHideOutput(new List<uint>() { 0x307 }, this.Version.CompareTo(TxId307SingleAntennaSupported) == -1 ? gps.IsInternalSlipAngleEnabled : true);
                    this.VBoxCan.ShowHideOutput(new List<uint>() { 0x313 }, this.gps.IsInternalSlipAngleEnabled);
                    var txId306 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x306);
                    var txId314 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x314);
                    var txId314ChannelList = new List<ChannelNameAndLength>();
                    if (this.gps.IsInternalSlipAngleEnabled)
                    {
                        txId306?.SetChannels(new ChannelNameAndLength[] { new ChannelNameAndLength("Speed Quality", 16, Properties.VBoxCan.Speed_Quality), new ChannelNameAndLength("True Heading (°)", 16, Properties.VBoxCan.True_Heading), new ChannelNameAndLength("Slip Angle (°)", 16, Properties.VBoxCan.Slip_Angle), new ChannelNameAndLength("Pitch Angle (°)", 16, Properties.VBoxCan.Pitch_Angle) });
                        if (txId314 != null)
                        {
                            txId314ChannelList.Add(new ChannelNameAndLength("Slip Angle COG", 16, Properties.VBoxCan.Slip_Angle_COG));
                        }
                    }
                    else
                    {
                        txId306?.SetChannels(new ChannelNameAndLength[] { new ChannelNameAndLength("Speed Quality", 16, Properties.VBoxCan.Speed_Quality), new ChannelNameAndLength("Unused", 48, Properties.VBoxCan.Unused) });
                        if (txId314 != null)
                        {
                            txId314ChannelList.Add(new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused));
                        }
                    }

                    // The 0x314 layout mirrors the one built in the VBoxCan getter, with the time
                    // channel chosen by the same 1.2.9215 firmware test.
                    if (txId314 != null)
                    {
                        txId314ChannelList.Add(new ChannelNameAndLength("Robot Nav Satellites", 8, Properties.VBoxCan.Robot_Nav_Satellites));
                        txId314ChannelList.Add(this.Version.CompareTo(new Version(1, 2, 9215)) != -1 ? new ChannelNameAndLength("Time since midnight GPS", 24, Properties.VBoxCan.Time_since_midnight_GPS_NotDelayed) : new ChannelNameAndLength("Time since midnight UTC", 24, Properties.VBoxCan.Time_since_midnight_UTC_NotDelayed));
                        if (this.SubType == 115 && this.gps.IsInternalSlipAngleEnabled)
                        {
                            txId314ChannelList.Add(new ChannelNameAndLength("True Heading 2 (°)", 16, Properties.VBoxCan.TrueHeading2_Deg));
                        }
                        else
                        {
                            txId314ChannelList.Add(new ChannelNameAndLength(CanChannelDisplayNames.RobotNavHeading, 16, Properties.VBoxCan.RobotHeading));
                        }

                        txId314.SetChannels(txId314ChannelList);
                    }

                    break;
            }
        }

        // Resets an offset to zero ahead, left and below, except that an external IMU with
        // integration and roof mount enabled gets 1 below; an internal IMU gives 0 in every case.
        private void SetAntennaToReferenceOffsetDefault(bool isImuIntegrationEnabled, bool isExternal, bool isRoofMountEnabled, ImuLeverArmOffsets offset)
        {
            offset.AheadBehind = LeverArmBehindAhead.Ahead;
            offset.AheadBehindValue = 0;
            offset.RightLeft = LeverArmRightLeft.Left;
            offset.RightLeftValue = 0;
            offset.AboveBelow = LeverArmAboveBelow.Below;
            offset.AboveBelowValue = isImuIntegrationEnabled && isExternal && isRoofMountEnabled ? 1 : 0;
        }

        private void ImuPropertyHasChanged(string propertyName, object newValue)
        {
            switch (propertyName)
            {
                case "IsAdasModeEnabled":
                    // Bit 0 of KF_StatusBits carries the ADAS flag and other bits are kept: for a
                    // stored 6, enabling gives 7, and disabling 7 gives 6.
                    int statusBits = this._model.eeprom.KF_StatusBits.ByteSwap();
                    statusBits = (bool)newValue ? statusBits | 1 : statusBits & ~1;
                    this._model.eeprom.KF_StatusBits = statusBits.ByteSwap();
                    break;

                case "IsImuInternal":
                    // Internal IMU is stored as plain 0 and external as swapped 1.0; changing
                    // location resets both antenna offsets.
                    this._model.eeprom.imu_location = (bool)newValue ? 0f : 1f.ByteSwap();
                    this.SetAntennaToReferenceOffsetDefault(this.Imu.IsImuIntegrationEnabled, !this.Imu.IsImuInternal, this.Imu.IsRoofMountEnabled, this.imu.AntennaToReferenceOffset);
                    this.SetAntennaToReferenceOffsetDefault(this.Imu.IsImuIntegrationEnabled, !this.Imu.IsImuInternal, this.Imu.IsRoofMountEnabled, this.imu.AntennaToImuOffset);
                    break;

                case "IsImuIntegrationEnabled":
                    this._model.eeprom.IMUIntegration = (bool)newValue ? 1f.ByteSwap() : 0f;
                    // Changing integration or roof mount resets only the antenna-to-reference
                    // offset.
                    this.SetAntennaToReferenceOffsetDefault(this.Imu.IsImuIntegrationEnabled, !this.Imu.IsImuInternal, this.imu.IsRoofMountEnabled, this.imu.AntennaToReferenceOffset);
                    break;

                case "IsRoofMountEnabled":
                    this._model.eeprom.imu_roofmount = (bool)newValue ? 1f.ByteSwap() : 0f;
                    this.SetAntennaToReferenceOffsetDefault(this.Imu.IsImuIntegrationEnabled, !this.Imu.IsImuInternal, this.Imu.IsRoofMountEnabled, this.imu.AntennaToReferenceOffset);
                    break;

                case "IsWheelSpeedInputEnabled":
                    this._model.eeprom.imu_wheelspeeds = (bool)newValue ? 1f.ByteSwap() : 0f;
                    this._model.eeprom.CAN_Id1_40[WheelSpeedCanOutputIndex] = (bool)newValue ? Convert.ToUInt32(this._model.eeprom.CAN_Id1_40[WheelSpeedCanOutputIndex] | 0x20u) : Convert.ToUInt32(this._model.eeprom.CAN_Id1_40[WheelSpeedCanOutputIndex] & ~0x20u);
                    break;

                case "SideFacingDown": this._model.eeprom.imu_Orientation1 = Convert.ToSingle((int)newValue).ByteSwap(); break;
                case "SideFacingForward": this._model.eeprom.imu_Orientation2 = Convert.ToSingle((int)newValue).ByteSwap(); break;

                case "AntennaToWheelSpeedOffset":
                    this._model.eeprom.Ant2WSSxoffset = Convert.ToSingle(((ImuLeverArmOffsets)newValue).SignedAheadBehindValue).ByteSwap();
                    this._model.eeprom.Ant2WSSyoffset = Convert.ToSingle(((ImuLeverArmOffsets)newValue).SignedRightLeftValue).ByteSwap();
                    this._model.eeprom.Ant2WSSzoffset = Convert.ToSingle(((ImuLeverArmOffsets)newValue).SignedAboveBelowValue).ByteSwap();
                    break;

                case "AntennaToImuOffset":
                    this._model.eeprom.imu2gpsxoffset = Convert.ToSingle(((ImuLeverArmOffsets)newValue).SignedAheadBehindValue).ByteSwap();
                    this._model.eeprom.imu2gpsyoffset = Convert.ToSingle(((ImuLeverArmOffsets)newValue).SignedRightLeftValue).ByteSwap();
                    this._model.eeprom.imu2gpszoffset = Convert.ToSingle(((ImuLeverArmOffsets)newValue).SignedAboveBelowValue).ByteSwap();
                    break;

                case "AntennaToReferenceOffset":
                    this._model.eeprom.imu2selpntxoffset = Convert.ToSingle(((ImuLeverArmOffsets)newValue).SignedAheadBehindValue).ByteSwap();
                    this._model.eeprom.imu2selpntyoffset = Convert.ToSingle(((ImuLeverArmOffsets)newValue).SignedRightLeftValue).ByteSwap();
                    this._model.eeprom.imu2selpntzoffset = Convert.ToSingle(((ImuLeverArmOffsets)newValue).SignedAboveBelowValue).ByteSwap();
                    break;

                case "WheelSpeedCanOutput":
                    this._model.eeprom.CAN_Id1_40[WheelSpeedCanOutputIndex] = ((uint)newValue).ByteSwap();
                    break;

                case "WheelSpd 1":
                    this.UpdateImuWheelSpeed((VciChannel)newValue, ref this._model.eeprom.imu_WheelSpeed1);
                    break;

                case "WheelSpd 2":
                    this.UpdateImuWheelSpeed((VciChannel)newValue, ref this._model.eeprom.imu_WheelSpeed2);
                    break;

                default:
                    // Custom IMU outputs "CanOutput_N" go to slot N + 26, so N = 0 and 1 hit slots
                    // 26 and 27 read in CreateProperties. Any other unhandled name throws, so a
                    // new IMU property needs its own case here.
                    if (propertyName.StartsWith("CanOutput_") && int.TryParse(propertyName.Remove(0, 10), out int canOutputIndex))
                    {
                        this._model.eeprom.CAN_Id1_40[canOutputIndex + 26] = ((uint)newValue).ByteSwap();
                    }
                    else
                    {
                        throw new ArgumentException($"Unrecognised property name in {this.GetType().Name}.ImuPropertyHasChanged - {propertyName}");
                    }

                    break;
            }

            // Every handled IMU change reruns the bus usage estimate.
            this.CheckCanBusBandWidthUsage();
        }

        private bool IsVBoxCanEnabled(CanBusType canBus)
        {
            return true;
        }

        private void LapTimingPropertyChnaged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Gate and timing values are stored as swapped floats; FinishLine and
                // StartFinishLine are written as gates through SaveGate.
                case "GateWidth": this._model.eeprom.gateWidth = ((float)((LapTimingSettings)sender).GateWidth).ByteSwap(); break;
                case "LapPulseWidth": this._model.eeprom.laptimingpulsewidth = ((float)((LapTimingSettings)sender).LapPulseWidth).ByteSwap(); break;
                case "RetriggerTime": this._model.eeprom.laptimingretriggertime = ((float)((LapTimingSettings)sender).RetriggerTime).ByteSwap(); break;
                case "SplitToSplitTime": this._model.eeprom.laptimingsplittosplit = ((LapTimingSettings)sender).SplitToSplitTime ? 1f.ByteSwap() : 0f; break;
                case "FinishLine": this.SaveGate(((LapTimingSettings)sender).FinishLine, ref this._model.eeprom.EndGate); break;
                case "Splits":
                    {
                        int count = 0;
                        // Writes at most SplitGate.Length splits and pads the rest with an invalid
                        // split at longitude 10800 and latitude 5400 minutes, which SaveGate marks
                        // with the 1e101 altitude; three splits with eight gates leave five padded
                        // entries.
                        int maxCount = this._model.eeprom.SplitGate.Length;

                        if (this.lapTiming.Splits != null)
                        {
                            foreach (var split in this.lapTiming.Splits)
                            {
                                if (count >= maxCount)
                                {
                                    break;
                                }

                                this.SaveGate(this.lapTiming.Splits[count], ref this._model.eeprom.SplitGate[count]);
                                count++;
                            }
                        }

                        while (count < maxCount)
                        {
                            this.SaveGate(new SplitPoint(SplitType.Invalid, string.Empty, (LongitudeMinutes)10800d, (LatitudeMinutes)5400d, (LongitudeMinutes)10800d, (LatitudeMinutes)5400d), ref this._model.eeprom.SplitGate[count++]);
                        }
                    }

                    break;

                case "StartFinishLine": this.SaveGate(((LapTimingSettings)sender).StartFinishLine, ref this._model.eeprom.StartGate); break;
            }
        }

        private void RearLeftSlipOffsetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AheadBehind" || e.PropertyName == "AheadBehindValue")
            {
                this._model.eeprom.DANT_RL_Slip_Lng = Convert.ToSingle(this.rearLeftSlipOffset.SignedAheadBehindValue).ByteSwap();
            }
            else if (e.PropertyName == "RightLeft" || e.PropertyName == "RightLeftValue")
            {
                this._model.eeprom.DANT_RL_Slip_Lat = Convert.ToSingle(this.rearLeftSlipOffset.SignedRightLeftValue).ByteSwap();
            }
        }

        private void RearRightSlipOffsetPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AheadBehind" || e.PropertyName == "AheadBehindValue")
            {
                this._model.eeprom.DANT_RR_Slip_Lng = Convert.ToSingle(this.rearRightSlipOffset.SignedAheadBehindValue).ByteSwap();
            }
            else if (e.PropertyName == "RightLeft" || e.PropertyName == "RightLeftValue")
            {
                this._model.eeprom.DANT_RR_Slip_Lat = Convert.ToSingle(this.rearRightSlipOffset.SignedRightLeftValue).ByteSwap();
            }
        }

        // Pushes values from a freshly loaded image into the existing GPS object, then rebuilds
        // the CAN table and the other settings objects. The CAN table goes first so the bandwidth
        // check at the end of CreateProperties counts the new frames.
        private void ReCreateProperties()
        {
            // Omega engines keep their DGPS mode, matching GpsPropertyHasChanged, which does not
            // store it for them.
            if (this.Gps.EngineType != GpsEngineType.Omega)
            {
                this.Gps.Dgps.Mode = this.GetDgpsMode();
            }

            this.Gps.IsInternalSlipAngleEnabled = this._model.eeprom.DANT_enabled != 0.0f;
            byte dynamicMode = Convert.ToByte(this._model.eeprom.GPS_DynamicMode.ByteSwap());
            int dgpsBaudRate = Convert.ToInt32(this._model.eeprom.GPS_DGPSrate.ByteSwap());
            // An undefined stored DGPS rate leaves the current selection unchanged.
            this.Gps.Dgps.BaudRate = Enum.IsDefined(typeof(DgpsBaudRate), dgpsBaudRate) ? (DgpsBaudRate?)dgpsBaudRate : this.Gps.Dgps.BaudRate;

            // A dynamic mode matching none of the three engine values leaves Optimisation as it
            // was.
            if (dynamicMode == this.Gps.LowDynamics)
            {
                this.Gps.Optimisation = GpsOptimisation.Low;
            }
            else if (dynamicMode == this.Gps.MediumDynamics)
            {
                this.Gps.Optimisation = GpsOptimisation.Medium;
            }
            else if (dynamicMode == this.Gps.HighDynamics)
            {
                this.Gps.Optimisation = GpsOptimisation.High;
            }

            this.ReCreateCanProperties();
            this.CreateProperties();
        }

        private void ReCreateCanProperties()
        {
            for (int i = 0; i < this.vboxCanSS.Output.Count; i++)
            {
                this.vboxCanSS.Output[i].PropertyChanged -= (s, e) => this.VBoxCanOutputIdHasChanged((StandardCanOutputChannel)s);
            }

            // Dropping the cached table makes the next VBoxCan read rebuild it from the current
            // identifier slots.
            this.vboxCanSS = null;
            // Here both 0x307 and 0x313 follow the slip-angle flag; when a WPF application runs,
            // the builder's deferred call applies the firmware rule for 0x307 afterwards.
            this.VBoxCan.ShowHideOutput(new List<uint>() { 0x307, 0x313 }, this.gps.IsInternalSlipAngleEnabled);
            this.RaisePropertyChanged("VBoxCan");
        }

        private void RobotModePropertyHasChanged(string propertyName)
        {
            switch (propertyName)
            {
                case "Mode": this._model.eeprom.RobotMode = Convert.ToSingle(this.RobotSetup.Mode).ByteSwap(); break;
            }
        }

        private void SaveCanOutputToDbcComplete(string fileName)
        {
            // A message is sent only when a file name came back and that file exists.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                var completeMessage = new InformationMessage($"{VB3iSpeedSensorResources.CanOutputsSaved}{Environment.NewLine}{fileName}", BaseModulesResources.Information);
                Messenger.Default.Send(completeMessage, "SlidingInformationMessage");
            }
        }

        private void SaveGate(SplitPoint split, ref Model.VirtualGateDefinition gate)
        {
            // Each gate point is converted from minutes to radians and stored swapped; the
            // reference point comes from the Minus10 coordinates.
            gate.LatitudeRadians = Melmevo.Core.Maths.MinutesToRadians((double)split.LatitudeMinutes).ByteSwap();
            gate.LongitudeRadians = Melmevo.Core.Maths.MinutesToRadians((double)split.LongitudeMinutes).ByteSwap();
            gate.LatitudeRadiansReference = Melmevo.Core.Maths.MinutesToRadians((double)split.LatitudeMinutesMinus10).ByteSwap();
            gate.LongitudeRadiansReference = Melmevo.Core.Maths.MinutesToRadians((double)split.LongitudeMinutesMinus10).ByteSwap();
            double altitude = 0.0;

            // A split lying within 1e-11 of latitude 5400 and longitude 10800 minutes, the value
            // used for padding, gets altitude 1e101 on both fields; any other split gets 0.
            if (Melmevo.Core.Maths.Compare((double)split.LatitudeMinutes, 5400d, 1e-11) == 0 && Melmevo.Core.Maths.Compare((double)split.LongitudeMinutes, 10800d, 1e-11) == 0)
            {
                altitude = 1.0e101;
            }

            gate.Altitude = altitude.ByteSwap();
            gate.AltitudeReference = altitude.ByteSwap();
        }

        private void SetCanTxIdentifiersForF9Omega()
        {
            // Omega layouts blank several channels while keeping each frame at 64 bits: 0x304
            // drops its first 32 bits, 0x305 keeps only distance, 0x319 only status, 0x324 only
            // firmware version, and 0x32B replaces DiffAge and 4 unused bits with 12 unused bits.
            var txId304 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x304);
            if (txId304 != null)
            {
                txId304.SetChannels(new ChannelNameAndLength[] { new ChannelNameAndLength("Unused", 32, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalAccelG, 16, Properties.VBoxCan.Longitudinal_Accel_G), new ChannelNameAndLength(CanChannelDisplayNames.LateralAccelG, 16, Properties.VBoxCan.Lateral_Accel_G) });
            }

            txId304 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x305);
            if (txId304 != null)
            {
                txId304.SetChannels(new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.Distance, 32, Properties.VBoxCan.Distance), new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused), new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused) });
            }

            // Same existence test for 0x307 as in the CAN table builder.
            if (this.SubType == 115 || this.Version.CompareTo(TxId307SingleAntennaSupported) != -1)
            {
                txId304 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x307);
                if (txId304 != null)
                {
                    txId304.SetChannels(new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.LateralVelocityKmh, 16, Properties.VBoxCan.LatVelVB05_100SPS), new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused), new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalVelocityKmh, 16, Properties.VBoxCan.Longitudinal_Velocity_Knots) });
                }
            }

            txId304 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x319);
            if (txId304 != null)
            {
                txId304.SetChannels(new ChannelNameAndLength[] { new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused), new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused), new ChannelNameAndLength("Unused", 16, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.Status, 16, Properties.VBoxCan.StatusVB05_100SPS) });
            }

            txId304 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x324);
            if (txId304 != null)
            {
                txId304.SetChannels(new ChannelNameAndLength[] { new ChannelNameAndLength("Unused", 8, Properties.VBoxCan.Unused), new ChannelNameAndLength("Unused", 8, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersion, 32, Properties.VBoxCan.FirmwareVersion) });
            }

            txId304 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x32B);
            if (txId304 != null)
            {
                txId304.SetChannels(new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.GPSDayH, 8, Properties.VBoxCan.GPSDayH), new ChannelNameAndLength(CanChannelDisplayNames.GPSDayL, 8, Properties.VBoxCan.GPSDayL), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 12, Properties.VBoxCan.Unused), new ChannelNameAndLength(CanChannelDisplayNames.SerialNumber, 20, Properties.VBoxCan.SerialNumber), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 6, Properties.VBoxCan.Unused), new ChannelNameAndLength("VT", 2, Properties.VBoxCan.VBoxType), new ChannelNameAndLength(CanChannelDisplayNames.Unused, 8, Properties.VBoxCan.Unused) });
            }

            // Frames 0x318, 0x329 and 0x32A are hidden for this engine.
            this.vboxCanSS.ShowHideOutput(new List<uint>() { 0x318, 0x329, 0x32A }, false);
        }

        private void SetNmeaOutputs(NmeaMessages nmeaOutput, LogRate nmeaUpdateRateHz, KnownBaudRate nmeaBaudRate)
        {
            // The rate becomes an interval: Rate100Hz 100, Rate200Hz 50, Rate500Hz 20, Rate1000Hz
            // 10, Rate2000Hz 5, any other rate 1; SetSelectedNmeaOutput divides 10000 by it to get
            // the rate back.
            uint millisecondsInterval = 1;
            switch (nmeaUpdateRateHz)
            {
                case LogRate.Rate100Hz: millisecondsInterval = 100; break;
                case LogRate.Rate200Hz: millisecondsInterval = 50; break;
                case LogRate.Rate500Hz: millisecondsInterval = 20; break;
                case LogRate.Rate1000Hz: millisecondsInterval = 10; break;
                case LogRate.Rate2000Hz: millisecondsInterval = 5; break;
                default: millisecondsInterval = 1; break;
            }

            // Swapped once, so every enabled sentence stores the same swapped interval and
            // disabled ones store 0.
            millisecondsInterval = millisecondsInterval.ByteSwap();

            this._model.eeprom.GGA = (uint)((nmeaOutput & NmeaMessages.GGA) == NmeaMessages.GGA ? millisecondsInterval : 0);
            this._model.eeprom.GLL = (uint)((nmeaOutput & NmeaMessages.GLL) == NmeaMessages.GLL ? millisecondsInterval : 0);
            this._model.eeprom.GSA = (uint)((nmeaOutput & NmeaMessages.GSA) == NmeaMessages.GSA ? millisecondsInterval : 0);
            this._model.eeprom.GST = (uint)((nmeaOutput & NmeaMessages.GST) == NmeaMessages.GST ? millisecondsInterval : 0);
            this._model.eeprom.GSV = (uint)((nmeaOutput & NmeaMessages.GSV) == NmeaMessages.GSV ? millisecondsInterval : 0);
            this._model.eeprom.RMC = (uint)((nmeaOutput & NmeaMessages.RMC) == NmeaMessages.RMC ? millisecondsInterval : 0);
            this._model.eeprom.VTG = (uint)((nmeaOutput & NmeaMessages.VTG) == NmeaMessages.VTG ? millisecondsInterval : 0);
            this._model.eeprom.ZDA = (uint)((nmeaOutput & NmeaMessages.ZDA) == NmeaMessages.ZDA ? millisecondsInterval : 0);
            this._model.eeprom.P_ATT = (uint)(this.AttNmea ? millisecondsInterval : 0);
            this._model.eeprom.RL_1 = (uint)(this.Rl1Nmea ? millisecondsInterval : 0);
            this.CheckNmeaOutputOk(nmeaOutput, nmeaUpdateRateHz, nmeaBaudRate, this.SerialMode, this.Rl1Nmea, this.AttNmea);
        }

        private void SetSelectedNmeaOutput(GpsEngineType engineType)
        {
            uint nmeaUpdate = 0;

            // Sentence flags and the rate are rebuilt from the non-zero interval fields; backing
            // fields are written directly so SetNmeaOutputs does not run once per flag.
            this.nmeaOutput = NmeaMessages.None;
            if (this._model.eeprom.GGA != 0)
            {
                this.nmeaOutput |= NmeaMessages.GGA;
                // When several sentences are enabled, the interval of the last one checked is
                // used, with P_ATT checked last.
                nmeaUpdate = this._model.eeprom.GGA;
            }

            if (this._model.eeprom.GLL != 0)
            {
                this.nmeaOutput |= NmeaMessages.GLL;
                nmeaUpdate = this._model.eeprom.GLL;
            }

            if (this._model.eeprom.GSA != 0)
            {
                this.nmeaOutput |= NmeaMessages.GSA;
                nmeaUpdate = this._model.eeprom.GSA;
            }

            if (this._model.eeprom.GST != 0)
            {
                this.nmeaOutput |= NmeaMessages.GST;
                nmeaUpdate = this._model.eeprom.GST;
            }

            if (this._model.eeprom.GSV != 0)
            {
                this.nmeaOutput |= NmeaMessages.GSV;
                nmeaUpdate = this._model.eeprom.GSV;
            }

            if (this._model.eeprom.RMC != 0)
            {
                this.nmeaOutput |= NmeaMessages.RMC;
                nmeaUpdate = this._model.eeprom.RMC;
            }

            if (this._model.eeprom.VTG != 0)
            {
                this.nmeaOutput |= NmeaMessages.VTG;
                nmeaUpdate = this._model.eeprom.VTG;
            }

            if (this._model.eeprom.ZDA != 0)
            {
                this.nmeaOutput |= NmeaMessages.ZDA;
                nmeaUpdate = this._model.eeprom.ZDA;
            }

            if (this._model.eeprom.RL_1 != 0)
            {
                this.rl1Nmea = true;
                nmeaUpdate = this._model.eeprom.RL_1;
            }

            if (this._model.eeprom.P_ATT != 0)
            {
                this.attNmea = true;
                nmeaUpdate = this._model.eeprom.P_ATT;
            }

            nmeaUpdate = nmeaUpdate.ByteSwap();
            // Worked example: a swapped interval of 50 gives 10000 / 50 = 200, used as LogRate 200
            // if defined; no enabled sentence gives 0; an undefined result falls back to
            // Rate500Hz. The setter re-encodes intervals only when the rate differs.
            nmeaUpdate = this.nmeaOutput == NmeaMessages.None ? 0 : 10000 / nmeaUpdate;

            this.NmeaUpdateRateHz = System.Enum.IsDefined(typeof(LogRate), (int)nmeaUpdate) ? (LogRate)nmeaUpdate : LogRate.Rate500Hz;
        }

        private void UpdateImuWheelSpeed(VciChannel wheelSpeed, ref Model.VCIUnit_t imu_WheelSpeed)
        {
            // Identifier stored as a swapped uint; DLC keeps the data length with 0x80 marking an
            // extended frame.
            imu_WheelSpeed.RequestID = Convert.ToUInt32(wheelSpeed.Identifier).ByteSwap();
            imu_WheelSpeed.DLC = wheelSpeed.DataLengthCode;
            if (wheelSpeed.IsExtended)
            {
                imu_WheelSpeed.DLC |= 0x80;
            }

            // RequestDirection is a bit field: 0x40 hex, 0x20 two's complement, 0x10 binary and
            // 0x08 inverse binary for the format, plus 0x01 when encrypted and 0x80 for frames
            // that are not little-endian.
            imu_WheelSpeed.RequestDirection = 0;
            if (wheelSpeed.DataFormat == DataFormat.Hex)
            {
                imu_WheelSpeed.RequestDirection = 0x40;
            }

            if (wheelSpeed.DataFormat == DataFormat.Binary2sComp)
            {
                imu_WheelSpeed.RequestDirection = 0x20;
            }

            if (wheelSpeed.DataFormat == DataFormat.Binary)
            {
                imu_WheelSpeed.RequestDirection = 0x10;
            }

            if (wheelSpeed.DataFormat == DataFormat.InverseBinary)
            {
                imu_WheelSpeed.RequestDirection = 0x08;
            }

            if (wheelSpeed.IsEncrypted)
            {
                imu_WheelSpeed.RequestDirection |= 0x01;
            }

            imu_WheelSpeed.RequestPositionStart = wheelSpeed.StartBit;
            imu_WheelSpeed.RequestLength = wheelSpeed.Length;
            imu_WheelSpeed.Scale = Convert.ToSingle(wheelSpeed.Scale).ByteSwap();
            imu_WheelSpeed.Offset = Convert.ToSingle(wheelSpeed.Offset).ByteSwap();

            // Little-endian start bits are mirrored by byte: ((63 - s) / 8) x 16 - 56 + s with
            // integer division. For example s = 0 gives 7 x 16 - 56 = 56, s = 8 gives 6 x 16 - 56
            // + 8 = 48, and s = 63 gives 0 - 56 + 63 = 7.
            if (wheelSpeed.ByteOrder == ByteOrder.LittleEndian)
            {
                int start = wheelSpeed.StartBit;
                start = (63 - start) / 8;
                start *= 16;
                start -= 56;
                start += wheelSpeed.StartBit;
                imu_WheelSpeed.RequestPositionStart = (byte)start;
            }
            else
            {
                imu_WheelSpeed.RequestDirection |= 0x80;
            }
        }

        private void VBoxCanOutputIdHasChanged(StandardCanOutputChannel channel)
        {
            // Uses the first slot registered for the frame's default identifier, builds the stored
            // value with 0x80000000 for extended and 0x20000000 for in use, and writes it to
            // CAN_Id1_40 or, past its end, to CAN_Id41_49; if CAN_Id1_40 has 40 entries, slot 41
            // goes to CAN_Id41_49[1].
            foreach (var item in this.CanTxIndicies.Where(c => c.Item1 == channel.DefaultIdentifier))
            {
                var canId = channel.Identifier;
                if (channel.IsExtended)
                {
                    canId |= 0x80000000;
                }

                if (channel.IsInUse)
                {
                    canId |= 0x20000000;
                }

                if (item.Item2 < this._model.eeprom.CAN_Id1_40.Length)
                {
                    this._model.eeprom.CAN_Id1_40[item.Item2] = canId.ByteSwap();
                }
                else
                {
                    this._model.eeprom.CAN_Id41_49[item.Item2 - this._model.eeprom.CAN_Id1_40.Length] = canId.ByteSwap();
                }

                break;
            }

            // Identifier changes can alter the in-use count, so bus usage is recalculated even
            // when no slot matched.
            this.CheckCanBusBandWidthUsage();
        }

        private void VBoxCanPropertyHasChanged(string propertyName, object newValue)
        {
            switch (propertyName)
            {
                // CAN baud rates arrive in kbit/s and are stored as swapped bit/s, so 500 becomes
                // 500000; only output baud and output rate changes rerun the bandwidth check.
                case "InputBaudRate": this._model.eeprom.CANBus.BaudRate_Input = (Convert.ToUInt32((int)(DefaultBaudRate)newValue) * 1000).ByteSwap(); break;
                case "OutputBaudRate": this._model.eeprom.CANBus.BaudRate_Output = (Convert.ToUInt32((DefaultBaudRate)newValue) * 1000).ByteSwap(); this.CheckCanBusBandWidthUsage(); break;
                case "IsInputTerminationEnabled": this._model.eeprom.CANBus.Termination_Input = (bool)newValue ? 1.0f.ByteSwap() : 0.0f; break;
                case "IsOutputTerminationEnabled": this._model.eeprom.CANBus.Termination_Output = (bool)newValue ? 1.0f.ByteSwap() : 0.0f; break;
                // Output rates are stored as intervals, the inverse of GetCanOutputRate: Rate100Hz
                // 100, Rate200Hz 50, Rate500Hz 20, Rate1000Hz 10, Rate2000Hz 5, Rate5000Hz 2,
                // Rate10000Hz 1. Other rates leave the stored value unchanged.
                case "OutputRate":
                    var selectedRate = (LogRate)newValue;
                    switch (selectedRate)
                    {
                        case LogRate.Rate100Hz:
                            this._model.eeprom.CANBus.Updaterate = Convert.ToSingle(100f.ByteSwap());
                            break;

                        case LogRate.Rate200Hz:
                            this._model.eeprom.CANBus.Updaterate = Convert.ToSingle(50f.ByteSwap());
                            break;

                        case LogRate.Rate500Hz:
                            this._model.eeprom.CANBus.Updaterate = Convert.ToSingle(20f.ByteSwap());
                            break;

                        case LogRate.Rate1000Hz:
                            this._model.eeprom.CANBus.Updaterate = Convert.ToSingle(10f.ByteSwap());
                            break;

                        case LogRate.Rate2000Hz:
                            this._model.eeprom.CANBus.Updaterate = Convert.ToSingle(5f.ByteSwap());
                            break;

                        case LogRate.Rate5000Hz:
                            this._model.eeprom.CANBus.Updaterate = Convert.ToSingle(2f.ByteSwap());
                            break;

                        case LogRate.Rate10000Hz:
                            this._model.eeprom.CANBus.Updaterate = Convert.ToSingle(1f.ByteSwap());
                            break;
                    }
                    
                    this.CheckCanBusBandWidthUsage();
                    break;

                default:
                    // Unhandled property names throw, so each new CAN setting needs a case here.
                    throw new ArgumentException($"Unrecognised property name in {this.GetType().Name}.VBoxCanPropertyHasChanged - {propertyName}");
            }
        }

        /// <summary>
        /// Uploads the Ethernet settings to the Melmevo unit as part of the user's setup.
        /// </summary>
        void IEthernet.UpdateEthernetSettings()
        {
            // Nothing is sent while automatic updates are suppressed or settings are being loaded.
            if (this.PreventAutoUpdateOfSettingsToUnit || this.IsLoadingSettings)
            {
                return;
            }

            if (((IEthernet)this).EthernetSettingsHaveChanged)
            {
                // IsBusy is set before the background task starts and cleared at its end, which
                // keeps commands such as SaveCanOutputToDbc disabled meanwhile.
                this.IsBusy = true;

                Task.Factory.StartNew(() =>
                {
                    // Only the Ethernet block is sent, to offset 1264, and the unit reloads its
                    // EEPROM afterwards.
                    var bytes = this._model.eeprom.Ethernet.StructureToByteArray().ToList();

                    // The single & runs Unlock even when SetQuiet fails, though both must succeed;
                    // the following && steps stop at the first failure, so upload and reload need
                    // a successful unlock.
                    if (this.Port.SetQuiet_StandardProtocol(true, false, true) & this.Port.Unlock_StandardProtocol(false) && this.Port.UploadToUnit_StandardProtocol(1264, bytes, false) && this.Port.ReloadEEPROM_StandardProtocol(string.Empty))
                    {
                        // After success the sent bytes become the original copy, so
                        // EthernetSettingsHaveChanged turns false, and the CAN settings are
                        // downloaded again.
                        this.SetOriginalEeprom(1264, bytes);
                        this.DownloadCanSettings();
                    }

                    // Lock and quiet-off run whatever the outcome of the upload.
                    this.Port.Lock_StandardProtocol();
                    this.Port.SetQuiet_StandardProtocol(false, false, true);
                    this.IsBusy = false;
                });
            }
        }

        private bool DownloadCanSettings()
        {
            bool downloadOk = false;
            List<Byte> bytes;

            // Three regions are read in turn, each needing the exact byte count: the CanBus_t
            // block at 128, CAN_Id1_40 at 0xFC and CAN_Id41_49 at 1184. A short read stops the
            // chain and returns false, with the regions read so far already stored in the original
            // copy.
            int expectedLength = Marshal.SizeOf(typeof(Model.CanBus_t));
            bytes = this.Port.DownloadFromUnit_StandardProtocol(128, expectedLength, false, false);
            if (bytes.Count == expectedLength)
            {
                // Stored original bytes, just loaded from unit.
                this.SetOriginalEeprom(128, bytes);

                // Length is element size times element count; for 40 uint entries that is 160
                // bytes.
                expectedLength = Marshal.SizeOf(this._model.eeprom.CAN_Id1_40[0]) * this._model.eeprom.CAN_Id1_40.Length;
                bytes = this.Port.DownloadFromUnit_StandardProtocol(0xFC, expectedLength, false, false);
                if (bytes.Count == expectedLength)
                {
                    // Stored original bytes, just loaded from unit.
                    this.SetOriginalEeprom(0xFC, bytes);

                    expectedLength = Marshal.SizeOf(this._model.eeprom.CAN_Id41_49[0]) * this._model.eeprom.CAN_Id41_49.Length;
                    bytes = this.Port.DownloadFromUnit_StandardProtocol(1184, expectedLength, false, false);
                    if (bytes.Count == expectedLength)
                    {
                        // Stored original bytes, just loaded from unit.
                        this.SetOriginalEeprom(1184, bytes);

                        // The working image is rebuilt from the original copy, so it takes the
                        // refreshed CAN regions and otherwise holds the original values.
                        this._model = new Model(this.GetOriginalEeprom());
                        // Rebuilding the CAN table is passed to the UI dispatcher, since
                        // UpdateEthernetSettings calls this method from a background task.
                        downloadOk = true;

                        // Updates data on WPF thread.
                        UiDispatcher.Invoke(() => ReCreateCanProperties());
                    }
                }
            }

            return downloadOk;
        }

        #endregion
    }
}
