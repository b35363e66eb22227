/*
 * Binds one unit's eeprom image, held in _model.eeprom, to a set of setting objects that the user
 * interface edits. Most getters build their object from eeprom fields on first access and
 * subscribe to its PropertyChanged events, so each edit is written straight back into the eeprom
 * structure through ref parameters. _backupModel holds a byte copy taken by BeginEdit that
 * CancelEdit restores. The firmware version, parsed from the eeprom's version string on every
 * read, decides which objects, CAN identifiers and channel layouts exist. Some operations talk to
 * the unit directly through Port uploads and downloads, among them IMU filter setup, output
 * configuration and the readback after a GPS cold start.
 */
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
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines.Win;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using S = Melmevo.VBox.Setup.Properties.AdasCanOutput;
using VBoxCanResources = Melmevo.VBox.Setup.Properties.VBoxCan;

namespace Melmevo.VBox.Setup
{
    [MelmevoModule(UnitType = new short[] { 0x3C30, 0x3C31, 0x3C32 })]
    public partial class ViewModel : VBoxModule, IKalmanFilter, IInternalAnalogueToDigital, IAdas, ICanPassThrough, IRealTimeClock, ICovarianceData,
        IOutputConfigure, IFrontPanel, IBluetooth, IGetRevisions, IExternalBattery, IDebugMode, IElevationMask, ICurrentUniversalLeapSeconds, ISlipOffsets,
        ICanHub, IVehicleDataBase, IWheelSpeedInput, ISupportsReadOnlyModules
    {
        #region Robot mode

        /// <summary>
        /// The minimum VB3i firmware version that supports Robot Mode
        /// </summary>
        private static Version RobotModeSupported = new Version(2, 3, 19147);

        #endregion

        #region Fields

        /// <summary>
        /// The model holds the current unit's eeprom data.
        /// </summary>
        private Model _model;

        /// <summary>
        /// The model below is a backup of the vbox model that we copy the contents of the _model to
        /// prior to being edited by a user, giving us a known state to revert to if the user
        /// does not wish to save any changes they've made.
        /// </summary>
        private Model _backupModel;

        // Created on first read of Adas by CreateAdas; stays null until then.
        private Adas adas;
        private CanHub canHub;
        private CanPassThrough canPassThrough;
        // The five slip-offset fields are built lazily by their getters and each mirrors one fixed
        // slot of DualAntennaSlipOffsets and DualAntennaLabels.
        private ImuLeverArmOffsets centreOfGravitySlipOffset;
        private CovarianceData covarianceData;
        private ImuLeverArmOffsets frontLeftSlipOffset;
        private ImuLeverArmOffsets frontRightSlipOffset;
        private ImuLeverArmOffsets gpsAntennaToVipsOffset;
        private ImuLeverArmOffsets gpsAntennaToWheelSpeedOffset;
        // Set by CreateModel from the eeprom's CAN module configuration and consumed once by the
        // CanModules getter, which builds ChannelMapping from it and then sets it back to null.
        private CanModuleConfigurationDefinition[] InitialConfiguration;
        private InternalAnalogueToDigital internalAnalogueToDigital;
        // Built by the KalmanFilter getter; the Gps and LogOptions delegates read this field
        // directly, so they report false until the filter exists.
        private KalmanFilter kalmanFilter;
        private RealTimeClock realTimeClock;
        private ImuLeverArmOffsets rearLeftSlipOffset;
        private ImuLeverArmOffsets rearRightSlipOffset;
        // Stays null unless the RobotSetup getter's subtype, firmware and DGPS-mode conditions all
        // hold.
        private RobotSetup robotSetup;
        private VehicleEcuDataBase vehicleDataBase;
        // Only created by CreateWheelSpeed, so it stays null on firmware older than 2.7.22542.
        private VehicleEcuDataBase wheelSpeedVehicleDataBase;
        // Holds exactly two inputs once CreateWheelSpeed runs, filled from imu_WheelSpeed1 and
        // imu_WheelSpeed2 in that order.
        private CanModuleChannel[] wheelSpeedInputs;

        #endregion

        // Labels and points share indices: 0 centre of gravity, 1 front left, 2 front right, 3
        // rear left, 4 rear right. The constructor adds five placeholders so that each offset
        // getter can assign its slot by index.
        public ObservableCollection<string> DualAntennaLabels { get; set; } = new ObservableCollection<string>();
        public ObservableCollection<AdasPoint> DualAntennaSlipOffsets { get; set; } = new ObservableCollection<AdasPoint>();

        public RecentFilesViewModel RecentConfigurationFiles { get; private set; } = new RecentFilesViewModel();

        // Firmware threshold compared by RobotBlendSupported; units older than this report no
        // robot blend support.
        private Version RobotBlendFirmwareVersion { get; } = new Version(2, 7, 22691);

        // Seeds the five slip-offset slots, the DBC save command, the elevation mask list and the
        // vehicle database, then builds wheel speed inputs when the firmware supports them and
        // subscribes to recent-file messages.
        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup) : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // Five placeholder pairs are needed because the slip-offset getters and setters write
            // DualAntennaSlipOffsets[0..4] and DualAntennaLabels[0..4] by index; with fewer items
            // those assignments would throw.
            this.DualAntennaSlipOffsets.Add(new AdasPoint());
            this.DualAntennaLabels.Add("");
            this.DualAntennaSlipOffsets.Add(new AdasPoint());
            this.DualAntennaLabels.Add("");
            this.DualAntennaSlipOffsets.Add(new AdasPoint());
            this.DualAntennaLabels.Add("");
            this.DualAntennaSlipOffsets.Add(new AdasPoint());
            this.DualAntennaLabels.Add("");
            this.DualAntennaSlipOffsets.Add(new AdasPoint());
            this.DualAntennaLabels.Add("");

            SaveCanOutputToDbc = new Melmevo.Core.Win.MelmevoCommand(ExecuteSaveCanOutputToDbc, CanSaveCanOutputToDbc);
            // Firmware older than 1.6 gets no list, matching ElevationMask, which returns null for
            // those units; newer units offer 5, 10, 15, 20 and 25.
            AvailableElevationMasks = this.Version.CompareTo(new Version(1, 6)) == -1 ? null : new ReadOnlyCollection<ushort>(new List<ushort> { 5, 10, 15, 20, 25 });
            vehicleDataBase = new VehicleEcuDataBase(false, null);

            // A change of Source on the main vehicle database is copied to the wheel speed
            // database when that exists; CreateWheelSpeed adds the reverse copy, so both databases
            // follow one source. CanDataBase is re-raised in both directions.
            vehicleDataBase.PropertyChanged += (s, e) =>
            {
                if (string.Equals(e.PropertyName, nameof(VehicleEcuDataBase.Source)))
                {
                    if (IsWheelSpeedInputSupported)
                    {
                        if (wheelSpeedVehicleDataBase != null)
                        {
                            wheelSpeedVehicleDataBase.Source = VehicleDataBase.Source;
                        }
                    }
                    RaisePropertyChanged(nameof(CanDataBase));
                }
            };

            // Wheel speed input needs firmware 2.7.22542 or newer; on older units
            // wheelSpeedInputs, ClearWheelSpeedInput and the wheel speed offset all stay null.
            if (IsWheelSpeedInputSupported)
            {
                CreateWheelSpeed();
            }

            // Recent-file actions sent through the default messenger arrive at RecentConfigFile,
            // which opens or removes the named file.
            Messenger.Default.Register<RecentFileActionMessage>(this, RecentConfigFile);
        }

        // Any nonzero eeprom byte reads as true. Writing true stores 255, which wraps to -1 in the
        // signed byte and so still reads back as true. The dependent
        // WheelSpeedsEnabledButNotConfigured flag is re-raised on the UI thread.
        public bool WheelSpeedsEnabled
        {
            get { return Convert.ToBoolean( _model.eeprom.UseWheelSpeed); } 
            set {
               _model.eeprom.UseWheelSpeed = (sbyte)(value ? 255 : 0);
                RaisePropertyChangedOnUI(nameof(WheelSpeedsEnabled));
                RaisePropertyChangedOnUI(nameof(WheelSpeedsEnabledButNotConfigured));
                RaisePropertyChangedOnUI(nameof(WheelSpeedsEnabled));
            }
        }

        // True only when wheel speeds are switched on and at least one input still has identifier
        // 0 or -1, the two values CanClearWheelSpeedInput treats as unset. Example: inputs with
        // identifiers 0x123 and 0 give true. When wheelSpeedInputs is null the null-conditional
        // result is compared with true, which gives false.
        public bool WheelSpeedsEnabledButNotConfigured
        {
            get
            {
                return this.WheelSpeedsEnabled && this.wheelSpeedInputs?.Any(w => this.CanClearWheelSpeedInput(w) == false) == true;
            }
        }

        // Also written by OnAfterGpsColdStart from the four bytes read back at eeprom address
        // 0x4CE.
        public float AntennaSeparation { get { return  _model.eeprom.Oem1GpsEngine1Separation;  } set {  _model.eeprom.Oem1GpsEngine1Separation = value; RaisePropertyChanged(nameof(AntennaSeparation)); } }

        // Built on first read by CreateAdas, which also wires ADAS edits back into the eeprom;
        // assigning replaces it without rewiring.
        public Adas Adas
        {
            get
            {
                if (this.adas == null)
                {
                    this.adas = this.CreateAdas();
                }

                return this.adas;
            }

            set
            {
                this.adas = value;
                this.RaisePropertyChanged(nameof(Adas));
            }
        }

        public ReadOnlyCollection<ushort> AvailableElevationMasks { get; private set; }

        // Built once from the eeprom bus-timing and termination fields. Later edits reach the
        // eeprom through CanHubPropertyChanged, which translates baud rate choices into bus-timing
        // bytes.
        public CanHub CanHub
        {
            get
            {
                if (this.canHub == null)
                {
                    this.canHub = new CanHub(
                        this,
                        CanChipType.DeviceNET,
                        16,
                        this._model.eeprom.CanBtr0,
                        this._model.eeprom.CanBtr1,
                        this._model.eeprom.VciVehicleCanBtr0,
                        this._model.eeprom.VciVehicleCanBtr1,
                        NumberOfSamples.OneSample,
                        this._model.eeprom.CanActiveTermination,
                        this.CanHubPropertyChanged,
                        new Version(2, 3));
                }

                return this.canHub;
            }
        }

        // The first read creates the module collection with CreateCanModules. Channel mapping is
        // built only here, so CanPassThrough must be read after this getter for its mapping to be
        // non-null.
        public override MelmevoCanModules CanModules
        {
            get
            {
                if (this.canModules == null)
                {
                    this.canModules = this.CreateCanModules();

                    // Set up the initial channel mapping
                    if (this.InitialConfiguration != null)
                    {
                        // The mapping pairs eeprom configuration slots with positions in
                        // AvailableChannels; it is kept in ChannelMapping until the CanPassThrough
                        // getter consumes it.
                        this.ChannelMapping = this.GetChannelMapping(this.InitialConfiguration, this.AvailableChannels);
                        // Clearing it means later re-creations of the modules, for example after
                        // DestroyCanModules, do not rebuild the mapping from stale startup data.
                        this.InitialConfiguration = null;
                    }
                }

                return this.canModules;
            }

            set
            {
                this.canModules = value;
                if (value != null)
                {
                    // No notification is raised while the unit is busy; the value is still stored.
                    if (!this.IsBusy)
                    {
                        this.RaisePropertyChanged(nameof(CanModules));
                    }

                    // ShowHideCanId0x323 uses the vBoxCan field directly, so it is only called
                    // once that field has been created.
                    if (vBoxCan != null)
                    {
                        ShowHideCanId0x323();
                        this.RaisePropertyChangedOnUI(nameof(this.RoofMountImu04Available));
                    }
                }
            }
        }

        // The first read hands the pass-through object the current eeprom fields and the channel
        // mapping from the CanModules getter, then wires every channel so that edits rewrite the
        // three pass-through eeprom fields.
        public CanPassThrough CanPassThrough
        {
            get
            {
                if (this.canPassThrough == null)
                {
                    this.canPassThrough = new CanPassThrough(
                        this,
                        this.CheckLogEnabledStatus,
                        b => this.IsVBoxCanEnabled(b),
                        this._model.eeprom.CanPassThroughEnable,
                        this._model.eeprom.CanPassThroughIdentifier,
                        this._model.eeprom.CanPassThroughChannels,
                        this.ChannelMapping);

                    // The mapping is used once; later reads see null, and a replacement
                    // pass-through built after this point receives no mapping.
                    this.ChannelMapping = null;

                    foreach (var channel in this.canPassThrough.Channels)
                    {
                        // Each channel change sends the changed channel and refs to the enable,
                        // identifier and channel eeprom fields to PropertyHasChanged, which
                        // updates them in place.
                        channel.PropertyChanged += (s, e) =>
                        {
                            this.canPassThrough.PropertyHasChanged(
                                (CanPassThroughChannel) s,
                                ref this._model.eeprom.CanPassThroughEnable,
                                ref this._model.eeprom.CanPassThroughIdentifier,
                                ref this._model.eeprom.CanPassThroughChannels, e);
                        };
                    }
                }

                return this.canPassThrough;
            }

            set
            {
                this.canPassThrough = value;
                this.RaisePropertyChanged(nameof(CanPassThrough));
            }
        }

        // Each tuple is (eeprom configuration index + 32, available channel index + 32 − offset of
        // the first CAN module channel); see GetChannelMapping for a worked case.
        public List<Tuple<int, int>> ChannelMapping { get; private set; }

        public ICommand ClearWheelSpeedInput { get; private set; }

        // The eeprom stores the lateral range first and the longitudinal range second;
        // SlipOffsetPropertyChanged writes right-left edits back to the lateral field and
        // ahead-behind edits to the longitudinal one.
        public ImuLeverArmOffsets CentreOfGravitySlipOffset
        {
            get
            {
                if (this.centreOfGravitySlipOffset == null)
                {
                    this.centreOfGravitySlipOffset = new ImuLeverArmOffsets(this._model.eeprom.Oem1DualAntennaCoGOffsetLatRange, this._model.eeprom.Oem1DualAntennaCoGOffsetLngRange, 0, 
                        true, true, true) { Abbreviation = "CoG" };
                    this.centreOfGravitySlipOffset.PropertyChanged += this.SlipOffsetPropertyChanged;
                    // Slot 0 of the shared point list receives the initial XY position so a plot
                    // of all five offsets shows it before any edit.
                    this.DualAntennaSlipOffsets[0] = new AdasPoint(centreOfGravitySlipOffset.XYPosition.X, centreOfGravitySlipOffset.XYPosition.Y);
                    this.DualAntennaLabels[0] = this.centreOfGravitySlipOffset.Abbreviation;
                }

                return this.centreOfGravitySlipOffset;
            }

            set
            {
                this.centreOfGravitySlipOffset = value;
                this.RaisePropertyChanged(nameof(CentreOfGravitySlipOffset));
                this.DualAntennaSlipOffsets[0] = new AdasPoint(centreOfGravitySlipOffset.XYPosition.X, centreOfGravitySlipOffset.XYPosition.Y);
            }
        }

        // Needs firmware 1.8.7 or newer; on older units the getter returns null and the setter
        // discards the assignment. Edits rewrite LogChannels4 and DebugBits through refs.
        public CovarianceData CovarianceData
        {
            get
            {
                if (this.covarianceData == null && this.Version.CompareTo(new Version(1, 8, 7)) != -1)
                {
                    this.covarianceData = new CovarianceData(
                        this._model.eeprom.LogChannels4,
                        this._model.eeprom.DebugBits);
                    this.covarianceData.PropertyChanged += (s, e) =>
                    {
                        this.covarianceData.PropertyHasChanged(
                             ref this._model.eeprom.LogChannels4,
                             ref _model.eeprom.DebugBits, e);
                    };
                }

                return this.covarianceData;
            }

            set
            {
                if (this.Version.CompareTo(new Version(1, 8, 7)) != -1)
                {
                    this.covarianceData = value;
                }
            }
        }

        // A null assignment is stored as 0, so the getter never returns null afterwards; values
        // outside −128..127 are truncated by the sbyte cast.
        public int? CurrentUniversalLeapSecond { get { return  _model.eeprom.Dtls;  } set { _model.eeprom.Dtls = (sbyte)(value.HasValue ? value.Value : 0);  RaisePropertyChanged(nameof(CurrentUniversalLeapSecond)); } }

        // Null for firmware older than 1.6. Assigning null leaves the eeprom untouched and raises
        // no notification.
        public ushort? ElevationMask
        {
            get { return this.Version.CompareTo(new Version(1, 6)) == -1  ? (ushort?)null : this._model.eeprom.ElevationMask; }

            set
            {
                if (value != null)
                {
                    this._model.eeprom.ElevationMask = (ushort)value;
                    RaisePropertyChanged(nameof(ElevationMask));
                }
            }
        }

        // Same pattern as the centre-of-gravity offset, using slot 1 and the front-left eeprom
        // ranges.
        public ImuLeverArmOffsets FrontLeftSlipOffset
        {
            get
            {
                if (this.frontLeftSlipOffset == null)
                {
                    this.frontLeftSlipOffset = new ImuLeverArmOffsets(this._model.eeprom.Oem1DualAntennaFrontLeftOffsetLatRange, this._model.eeprom.Oem1DualAntennaFrontLeftOffsetLngRange, 0, 
                        true, true, true) { Abbreviation = "FL" };
                    this.frontLeftSlipOffset.PropertyChanged += this.SlipOffsetPropertyChanged;
                    this.DualAntennaSlipOffsets[1] = new AdasPoint(frontLeftSlipOffset.XYPosition.X, frontLeftSlipOffset.XYPosition.Y);
                    this.DualAntennaLabels[1] = this.frontLeftSlipOffset.Abbreviation;
                }

                return this.frontLeftSlipOffset;
            }

            set
            {
                this.frontLeftSlipOffset = value;
                this.RaisePropertyChanged(nameof(FrontLeftSlipOffset));
                this.DualAntennaSlipOffsets[1] = new AdasPoint(frontLeftSlipOffset.XYPosition.X, frontLeftSlipOffset.XYPosition.Y);
            }
        }

        // Same pattern, slot 2, front-right eeprom ranges.
        public ImuLeverArmOffsets FrontRightSlipOffset
        {
            get
            {
                if (this.frontRightSlipOffset == null)
                {
                    this.frontRightSlipOffset = new ImuLeverArmOffsets(this._model.eeprom.Oem1DualAntennaFrontRightOffsetLatRange, this._model.eeprom.Oem1DualAntennaFrontRightOffsetLngRange, 0, 
                        true, true, true) { Abbreviation = "FR" };
                    this.frontRightSlipOffset.PropertyChanged += this.SlipOffsetPropertyChanged;
                    this.DualAntennaSlipOffsets[2] = new AdasPoint(frontRightSlipOffset.XYPosition.X, frontRightSlipOffset.XYPosition.Y);
                    this.DualAntennaLabels[2] = this.frontRightSlipOffset.Abbreviation;
                }

                return this.frontRightSlipOffset;
            }

            set
            {
                this.frontRightSlipOffset = value;
                this.RaisePropertyChanged(nameof(FrontRightSlipOffset));
                this.DualAntennaSlipOffsets[2] = new AdasPoint(frontRightSlipOffset.XYPosition.X, frontRightSlipOffset.XYPosition.Y);
            }
        }

        // The first read builds the GPS engine from the optimisation, slip, DGPS mode and baud
        // rate fields and wires its edits back to those four eeprom fields. It also keeps the
        // slip-angle CAN frames in step with the internal slip angle option.
        public override GpsEngine Gps
        {
            get
            {
                if (this.gps == null)
                {
                    // Firmware older than 1.6 gets no selectable DGPS baud rates; newer units
                    // offer the seven listed rates from 1200 to 115200.
                    var baudRate = this.Version.CompareTo(new Version(1, 6, 0)) == -1
                        ? null
                        : new List<DgpsBaudRate>
                        {
                            DgpsBaudRate.Baud1200,
                            DgpsBaudRate.Baud4800,
                            DgpsBaudRate.Baud9600,
                            DgpsBaudRate.Baud19200,
                            DgpsBaudRate.Baud38400,
                            DgpsBaudRate.Baud57600,
                            DgpsBaudRate.Baud115200,
                        };

                    // IsImuIntegrationEnabled reads the kalmanFilter field at call time, so it
                    // follows later filter changes and reports false while no filter has been
                    // built.
                    this.gps = new Setup.GpsEngine(
                        this, 
                        this.GetGpsRevisionCallBack,
                        this._model.eeprom.SmiLevel,
                        4,
                        6,
                        10,
                        this._model.eeprom.IsSlipEnabled != 0,
                        642,
                        this._model.eeprom.DgpsMode,
                        this._model.eeprom.DgpsBaudRate,
                        baudRate)
                    {
                        IsImuIntegrationEnabled = () => this.kalmanFilter?.IsImuInUse ?? false
                    };

                    // Every change first rewrites the four GPS eeprom fields, then toggling the
                    // internal slip angle reshapes the related CAN frames.
                    this.gps.PropertyChanged += (s, e) =>
                    {
                        this.gps.PropertyHasChanged(
                            ref _model.eeprom.SmiLevel,
                            ref _model.eeprom.IsSlipEnabled,
                            ref _model.eeprom.DgpsMode,
                            ref _model.eeprom.DgpsBaudRate,
                            e);


                        // Frames 0x307 and 0x313 are shown only while internal slip angle is on.
                        if (string.Equals(e.PropertyName, nameof(this.gps.IsInternalSlipAngleEnabled)))
                        {
                            this.VBoxCan.ShowHideOutput(new List<uint> { 0x307, 0x313 }, this.gps.IsInternalSlipAngleEnabled);
                            // 774 and 788 are the decimal forms of 0x306 and 0x314, the
                            // identifiers whose channel lists the VBoxCan getter builds.
                            var slipAngleChannel1 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 774);
                            var slipAngleChannel2 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 788);
                            // The 0x314 layout always totals 64 bits: a 16-bit slot that carries
                            // the centre-of-gravity slip angle or is unused, then satellites (8),
                            // UTC time (24) and second heading (16). Only the first slot depends
                            // on the option, so both branches below use this same list.
                            var channels2 = new List<ChannelNameAndLength>();
                            if (slipAngleChannel2 != null)
                            {
                                if (this.gps.IsInternalSlipAngleEnabled)
                                {
                                    channels2.Add(new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_CoG, 16, VBoxCanResources.Slip_Angle_COG));
                                }
                                else
                                {
                                    channels2.Add(new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, VBoxCanResources.Unused));
                                }

                                channels2.Add(new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSatellites, 8, VBoxCanResources.Robot_Nav_Satellites));
                                channels2.Add(new ChannelNameAndLength(CanChannelDisplayNames.UtcTime, 24, VBoxCanResources.Time_since_midnight_UTC_NotDelayed));
                                channels2.Add(new ChannelNameAndLength(CanChannelDisplayNames.TrueHeading2_Deg, 16, VBoxCanResources.TrueHeading2_Deg));
                            }

                            // With slip angle on, 0x306 carries four 16-bit channels (64 bits);
                            // with it off, only the 16-bit speed quality and 48 unused bits, so
                            // the frame keeps 64 bits in both layouts.
                            if (this.gps.IsInternalSlipAngleEnabled)
                            {
                                if (slipAngleChannel1 != null)
                                {
                                    slipAngleChannel1.SetChannels(new ChannelNameAndLength[]
                                    {
                                        new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, VBoxCanResources.Speed_Quality),
                                        new ChannelNameAndLength(CanChannelDisplayNames.TrueHeading, 16, VBoxCanResources.True_Heading),
                                        new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle, 16, VBoxCanResources.Slip_Angle),
                                        new ChannelNameAndLength(CanChannelDisplayNames.PitchAngle, 16, VBoxCanResources.Pitch_Angle),
                                    });
                                }

                                if (slipAngleChannel2 != null)
                                {
                                    slipAngleChannel2.SetChannels(channels2);
                                }
                            }
                            else
                            {
                                if (slipAngleChannel1 != null)
                                {
                                    slipAngleChannel1.SetChannels(new ChannelNameAndLength[]
                                    {
                                        new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, VBoxCanResources.Speed_Quality),
                                        new ChannelNameAndLength(CanChannelDisplayNames.Unused, 48, VBoxCanResources.Unused),
                                    });
                                }

                                if (slipAngleChannel2 != null)
                                {
                                    slipAngleChannel2.SetChannels(channels2);
                                }
                            }
                        }
                    };

                    // Frames 0x313 and 0x314 follow the slip option at creation time; the IMU
                    // frame 0x323 is refreshed too, because this getter can run after VBoxCan
                    // already exists.
                    if (this.vBoxCan != null)
                    {
                        this.vBoxCan.ShowHideOutput(new List<uint> { 0x313, 0x314 }, this.gps.IsInternalSlipAngleEnabled);
                        this.ShowHideCanId0x323();
                    }

                    this.RaisePropertyChanged(nameof(Gps));
                }

                return this.gps;
            }

            set
            {
                this.gps = value;
                this.RaisePropertyChanged(nameof(Gps));
            }
        }

        public ImuLeverArmOffsets GpsAntennaToVipsOffset
        {
            get { return this.IsVipsSupported == false ? null : gpsAntennaToVipsOffset; }
            set
            {
                if (this.IsVipsSupported)
                {
                    this.gpsAntennaToVipsOffset = value;
                    this.RaisePropertyChanged(nameof(GpsAntennaToVipsOffset));
                }
            }
        }

        // Null on firmware older than 2.7.22542. The field itself is created by CreateWheelSpeed,
        // and its changes reach the eeprom through UpdateLeverArmImuToWheelOffset.
        public ImuLeverArmOffsets AntennaToWheelSpeedOffset
        {
            get { return this.IsWheelSpeedInputSupported == false ? null : gpsAntennaToWheelSpeedOffset; }
            set
            {
                if (this.IsWheelSpeedInputSupported)
                {
                    this.gpsAntennaToWheelSpeedOffset = value;
                    this.RaisePropertyChanged(nameof(AntennaToWheelSpeedOffset));
                }
            }
        }

        // The first read builds the analogue inputs from the log, telemetry and analogue eeprom
        // fields and subscribes to each channel. The setter only notifies when a different
        // instance is assigned.
        public InternalAnalogueToDigital InternalAnalogueToDigital
        {
            get
            {
                if (this.internalAnalogueToDigital == null)
                {
                    this.internalAnalogueToDigital = new InternalAnalogueToDigital(
                        this.CalculateLogUsage,
                        this.CalculateSerialUsage,
                        this._model.eeprom.LogChannels1,
                        this._model.eeprom.TelemetryChannels1,
                        this._model.eeprom.InternalAnalogue,
                        this.Port,
                        this.SerialNumber);

                    // Wire up property change event
                    foreach (var channel in this.internalAnalogueToDigital.Channels)
                    {
                        channel.PropertyChanged += (s, e) =>
                        {
                            // Changes to live data, initial value requests, live data clearing or
                            // the live-data-required flag are runtime state, so they skip the
                            // eeprom write-back; every other channel property rewrites the three
                            // eeprom fields.
                            if (!string.Equals(e.PropertyName, nameof(InternalAnalogueToDigitalChannel.LiveData))
                                && !string.Equals(e.PropertyName, nameof(InternalAnalogueToDigitalChannel.RequestingInitialValue))
                                && !string.Equals(e.PropertyName, nameof(InternalAnalogueToDigitalChannel._ClearLiveDataRequests))
                                && !string.Equals(e.PropertyName, nameof(InternalAnalogueToDigitalChannel.IsLiveDataRequired)))
                            {
                                this.internalAnalogueToDigital.PropertyHasChanged(
                                    (InternalAnalogueToDigitalChannel)s,
                                    ref _model.eeprom.LogChannels1,
                                    ref _model.eeprom.TelemetryChannels1,
                                    ref _model.eeprom.InternalAnalogue);
                            }
                        };
                    }
                }

                return this.internalAnalogueToDigital;
            }

            set
            {
                if (this.internalAnalogueToDigital != value)
                {
                    this.internalAnalogueToDigital = value;
                    this.RaisePropertyChanged(nameof(InternalAnalogueToDigital));
                }
            }
        }

        // Firmware 2.7.22459 or newer; RoofMountImu04Available is then true without scanning the
        // CAN modules.
        public bool IsTranslationOfImuWhenRoofMountNotEnabledSupported
        {
            get
            {
                return this.Version.CompareTo(new Version(2, 7, 22459)) != -1;
            }
        }

        // True as soon as any CAN module has unit type 0x68 with bit 7 of its subtype set; false
        // when no modules are loaded.
        public bool IsVipsRoverDetected
        {
            get
            {
                var vipsRoverDetected = false;
                if (this.CanModules != null && this.CanModules.Modules != null)
                {
                    foreach (var module in this.CanModules.Modules.Where(m => m.UnitType == 0x68 && (m.SubType & 0x80) == 0x80))
                    {
                        vipsRoverDetected = true;
                        break;
                    }
                }

                return vipsRoverDetected;
            }
        }

        public bool IsVipsSupported => false;

        // Compares against 2.7.22542; CompareTo returns -1 only for older versions, so equal or
        // newer firmware counts as supported.
        public bool IsWheelSpeedInputSupported
        {
            get
            {
                return this.Version.CompareTo(new Version(2, 7, 22542)) != -1;
            }
        }

        // Builds the filter on first read; which constructor and handler are used depends on
        // firmware. Units older than 2.0 get no lever arms, 2.0 and newer get IMU-to-GPS lever
        // arms plus IMU-change handling, and 2.2 and newer also get roof-mount options.
        public KalmanFilter KalmanFilter
        {
            get
            {
                // This local is captured by the handler closure below, so it keeps its value
                // between event invocations and lets one handler run tell the next that the IMU
                // was switched off on purpose.
                var ignoreIsImuInUse = false;
                if (this.kalmanFilter == null)
                {
                    // The handler for older firmware only rewrites the filter mode and the
                    // new-filter flag.
                    if (this.Version.CompareTo(new Version(2, 0)) == -1)
                    {
                        this.kalmanFilter = new KalmanFilter(this._model.eeprom.KalmanFilter,
                            this.KalmanFilterStatusChanged,
                            true,
                            this._model.eeprom.NewImuKalmanRequired);

                        this.kalmanFilter.PropertyChanged += (s, e) =>
                        {
                            this.KalmanFilter.PropertyHasChanged(
                                ref this._model.eeprom.KalmanFilter,
                                ref this._model.eeprom.NewImuKalmanRequired,
                                e);
                        };
                    }
                    else
                    {
                        // The three lever-arm eeprom fields are passed in X, Y, Z order and
                        // written back through refs in the same order.
                        this.kalmanFilter = new KalmanFilter(this._model.eeprom.KalmanFilter,
                            this.KalmanFilterStatusChanged,
                            true,
                            this._model.eeprom.NewImuKalmanRequired,
                            this._model.eeprom.LeverArmImu2GpsX,
                            this._model.eeprom.LeverArmImu2GpsY,
                            this._model.eeprom.LeverArmImu2GpsZ);

                        // Besides rewriting five eeprom fields, this handler reacts to the IMU
                        // being switched on or off and to lever-arm correction changes.
                        this.kalmanFilter.PropertyChanged += (s, e) =>
                        {
                            this.KalmanFilter.PropertyHasChanged(
                                ref this._model.eeprom.KalmanFilter,
                                ref this._model.eeprom.NewImuKalmanRequired,
                                ref this._model.eeprom.LeverArmImu2GpsX,
                                ref this._model.eeprom.LeverArmImu2GpsY,
                                ref this._model.eeprom.LeverArmImu2GpsZ,
                                e);

                            if (string.Equals(e.PropertyName, nameof(this.kalmanFilter.IsImuInUse)))
                            {
                                // Loading a configuration file sets LoadingRcfData; the prompts
                                // and unit writes below are skipped then, and the file load passes
                                // fromRcf to SetupImuKalmanFilter instead.
                                if (!this.kalmanFilter.LoadingRcfData)
                                {
                                    // Turning the IMU on needs the default log rate. If the rate
                                    // differs, the user chooses: Yes resets the rate and
                                    // configures the unit, No switches the IMU back off. Example:
                                    // a DefaultLogRate value of 1000 shows as 10_000 / 1000 = 10
                                    // in the message.
                                    if (this.kalmanFilter.IsImuInUse
                                        && this.logOptions.LogRate != this.logOptions.DefaultLogRate)
                                    {
                                        if (this.ShowMessageBoxAlwaysOnTop(
                                            string.Format("{0}{1}{2}",
                                            string.Format(BaseModulesResources.ImuFilterLogRateMessage, 10_000 / (int)this.logOptions.DefaultLogRate),
                                            Environment.NewLine,
                                            string.Format(VBox3iResources.SetLogRateMessage, 10_000 / (int)this.logOptions.DefaultLogRate)),
                                            BaseModulesResources.Confirmation,
                                            MessageBoxButton.YesNo,
                                            MessageBoxImage.Question,
                                            MessageBoxResult.Yes) == MessageBoxResult.Yes)
                                        {
                                            this.LogOptions.LogRate = this.LogOptions.DefaultLogRate;
                                            this.SetupImuKalmanFilter(this.kalmanFilter.IsImuInUse, false);
                                        }
                                        else
                                        {
                                            // Setting IsImuInUse to false raises this handler
                                            // again. That nested run takes the else branch, sees
                                            // the flag, skips SetupImuKalmanFilter and clears the
                                            // flag, so a declined request never reaches the unit.
                                            ignoreIsImuInUse = true;
                                            this.kalmanFilter.IsImuInUse = false;
                                        }
                                    }
                                    else
                                    {
                                        // Normal path: IMU switched off, or switched on at the
                                        // default log rate; the unit is reconfigured in the
                                        // background.
                                        if (!ignoreIsImuInUse)
                                        {
                                            this.SetupImuKalmanFilter(this.kalmanFilter.IsImuInUse, false);
                                        }

                                        ignoreIsImuInUse = false;
                                    }

                                    // Frame 0x323 carries filter outputs and is shown only while
                                    // the IMU is in use, so it is refreshed after every change.
                                    this.ShowHideCanId0x323();

                                    // Only re-raises WheelSpeedsEnabledButNotConfigured; the
                                    // arguments are not used.
                                    if (IsWheelSpeedInputSupported)
                                    {
                                        this.SetUseWheelSpeed(this.wheelSpeedInputs, this.kalmanFilter.IsImuInUse);
                                    }
                                }
                            }
                            else if (string.Equals(e.PropertyName, nameof(this.kalmanFilter.ImuLeverArmCorrection)))
                            {
                                // The wheel lever arm is rewritten to the eeprom whenever the IMU
                                // lever-arm correction changes.
                                if (IsWheelSpeedInputSupported)
                                {
                                    this.UpdateLeverArmImuToWheelOffset();
                                }
                            }
                        };

                        // Roof mount IMU
                        if (this.Version.CompareTo(new Version(2, 2)) != -1)
                        {
                            // Null means the unit cannot report the mode: firmware 2.2 up to, but
                            // not including, 2.3. From 2.3, bit 0 of KfStatusBits gives the
                            // initial low-dynamics state.
                            bool? supportsAdasLowDynamics = null;
                            if (this.Version.CompareTo(new Version(2, 3)) != -1)
                            {
                                supportsAdasLowDynamics = (this._model.eeprom.KfStatusBits & 1) == 1;
                            }

                            // The roof-mount lever arm is passed in Y, X, Z order, the same order
                            // CreateWheelSpeed uses; the write-back below stores ahead-behind into
                            // X and right-left into Y.
                            this.kalmanFilter.RoofMountOptions =
                             new ImuRoofMount(kalmanFilter, this._model.eeprom.ImuRoofMountEnabled != 0,
                                this._model.eeprom.LeverArmImuRoofMountY,
                                this._model.eeprom.LeverArmImuRoofMountX,
                               this._model.eeprom.LeverArmImuRoofMountZ,
                               supportsAdasLowDynamics,
                               () => this.RoofMountImu04Available);

                            // Keeps the roof-mount enable byte and low-dynamics bit in the eeprom
                            // in step with the options object, and refreshes the filter summary
                            // after each change.
                            this.kalmanFilter.RoofMountOptions.PropertyChanged += (s, e) =>
                            {
                                switch (e.PropertyName)
                                {
                                    case nameof(this.kalmanFilter.RoofMountOptions.IsInUse):
                                        {
                                            // The enable byte is 255 when in use and 0 otherwise.
                                            // Switching roof mount on also copies the ADAS state
                                            // into low-dynamics mode: any ADAS mode other than Off
                                            // turns it on.
                                            this._model.eeprom.ImuRoofMountEnabled = (byte)(this.kalmanFilter.RoofMountOptions.IsInUse ? 255 : 0);
                                            if (this.kalmanFilter.RoofMountOptions.SupportsAdasLowDynamicsMode && this.adas != null)
                                            {
                                                this.kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = this.adas.CurrentAdasMode != AdasMode.Off;
                                            }

                                            this.kalmanFilter.UpdateSummary();
                                        }
                                        break;

                                    case nameof(this.kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode):
                                        {
                                            if (this.kalmanFilter.RoofMountOptions.SupportsAdasLowDynamicsMode == true)
                                            {
                                                if (this.kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode == true)
                                                {
                                                    // Only bit 0 of KfStatusBits is touched: OR with 1
                                                    // sets it and AND with 254 clears it. Example: 0x05
                                                    // becomes 0x04 when low-dynamics mode is turned off.
                                                    this._model.eeprom.KfStatusBits |= 1;
                                                }
                                                else
                                                {
                                                    this._model.eeprom.KfStatusBits &= 254;
                                                }

                                                this.kalmanFilter.UpdateSummary();
                                            }
                                        }
                                        break;
                                }
                            };

                            // Any lever-arm change rewrites all three roof-mount fields at once
                            // from the signed values, whichever one changed.
                            this.kalmanFilter.RoofMountOptions.LeverArmOffset.PropertyChanged += (s, e) =>
                            {
                                this._model.eeprom.LeverArmImuRoofMountX = (float)this.kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAheadBehindValue;
                                this._model.eeprom.LeverArmImuRoofMountY = (float)this.kalmanFilter.RoofMountOptions.LeverArmOffset.SignedRightLeftValue;
                                this._model.eeprom.LeverArmImuRoofMountZ = (float)this.kalmanFilter.RoofMountOptions.LeverArmOffset.SignedAboveBelowValue;
                            };
                        }
                    }
                }

                return this.kalmanFilter;
            }
            set
            {
                this.kalmanFilter = value;
                this.RaisePropertyChanged(nameof(KalmanFilter));
            }
        }
        // Nonzero reads as true; true is stored as 255, which wraps to -1 in the signed byte.
        public bool RobotBlend { get { return  this._model.eeprom.RobotBlendMode != 0;  } set { _model.eeprom.RobotBlendMode= (sbyte)(value ? 255: 0);  RaisePropertyChanged(nameof(RobotBlend)); } }

        // True for firmware at or above RobotBlendFirmwareVersion.
        public bool RobotBlendSupported
        {
            get
            {
                return this.Version.CompareTo(this.RobotBlendFirmwareVersion) != -1;
            }
        }

        /// <summary>
        /// Hides/Shows VBox CAN Id 0x323.
        /// This id is only shown when the IMU is active
        /// </summary>
        private void ShowHideCanId0x323()
        {
            // Frame 0x323 is visible only when the firmware supports it and the IMU is in use.
            // Reading KalmanFilter here can build the filter if it does not exist yet. vBoxCan
            // must already be set, because it is used without a null check.
            var canId0x323Supported = this.Version.CompareTo(BaseModule.VB3iSupportsIdentifier0x323And0x324) != -1;
            this.vBoxCan.ShowHideOutput(new List<uint> { 0x323 }, canId0x323Supported && this.KalmanFilter?.IsImuInUse == true);
            if (canId0x323Supported)
            {
                var canId0x323 = this.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 0x323);
                if (canId0x323 != null)
                {
                    var channels = new List<ChannelNameAndLength>();
                    // The layout always fills 64 bits. With an attitude module present it is three
                    // 16-bit filter angles plus 4 unused bits (52); otherwise 52 unused bits. The
                    // 12-bit filter status follows in both cases.
                    if (this.ImuAttitudeAvailable)
                    {
                        channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.HeadingKalmanFilter, 16, VBoxCanResources.Heading_KF));
                        channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.RollKalmanFilter, 16, VBoxCanResources.Roll_KF));
                        channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.PitchKalmanFilter, 16, VBoxCanResources.Pitch_KF));
                        channels.Add(new ChannelNameAndLength("", 4, VBoxCanResources.Unused));
                    }
                    else
                    {
                        channels.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 52, VBoxCanResources.Unused));
                    }

                    channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.KalmanFilterStatus, 12, VBoxCanResources.KFStatus));
                    canId0x323.SetChannels(channels);
                }
            }
        }

        // Builds the log options on first read. The log rate comes from the unit's GPS message
        // speed and the serial rate from SerialUpdateRate. Advanced logging filters come from the
        // eeprom, and the handlers guard log rate changes against the IMU and CAN delay settings.
        public override LogOptions LogOptions
        {
            get
            {
                if (this.logOptions == null)
                {
                    // The fallback when the speed query fails, does not parse, or gives a value
                    // with no matching LogRate member.
                    var logRate = LogRate.OneHertz;

                    string speedStr;
                    // The parsed value is scaled by 10_000 and used only if LogRate defines that
                    // number. Example: "0.1" gives 1000, kept only when LogRate has a member equal
                    // to 1000.
                    if (this.Port.GetGpsMessageSpeed(out speedStr) && double.TryParse(speedStr, out double speed) && Enum.IsDefined(typeof(LogRate), (int)(speed * 10_000)))
                    {
                        logRate = (LogRate)(int)(speed * 10_000);
                    }

                    // Bit 7 of SerialUpdateRate is forced on and uploaded at once to address 0xF0.
                    // On success the original-eeprom copy is updated too, so this write does not
                    // count as an unsaved user edit.
                    if ((this._model.eeprom.SerialUpdateRate & 128) != 128)
                    {
                        this._model.eeprom.SerialUpdateRate |= 128;
                        if (this.Port.UploadToUnit_StandardProtocol(0xF0, new List<byte> { this._model.eeprom.SerialUpdateRate }))
                        {
                            this.SetOriginalEeprom(0xF0, new List<byte> { this._model.eeprom.SerialUpdateRate });
                        }
                    }

                    var serialUpdateRate = this._model.eeprom.SerialUpdateRate;
                    // The mask 126 keeps bits 1 to 6 and drops bits 0 and 7. Example: 134 (0x86)
                    // becomes 6. Values with no SerialOutputRate member fall back to GpsRate.
                    serialUpdateRate &= 126;
                    var outputRate = Enum.IsDefined(typeof(SerialOutputRate), (int)serialUpdateRate) ? (SerialOutputRate)serialUpdateRate : SerialOutputRate.GpsRate;

                    // One tuple per eeprom filter slot. A slot whose condition is undefined, or
                    // whose channel is not among AvailableChannels, gets condition -1 and
                    // AvailableChannels[0] as its channel, so the list never holds a null channel.
                    var advancedLogging = new List<(AvailableChannel, AdvancedLogCondition, float)>(this._model.eeprom.AdvancedLoggingFilter.Length);
                    for (int i = 0; i < this._model.eeprom.AdvancedLoggingFilter.Length; i++)
                    {
                        var channel = MelmevoModule.GetAvailableChannel(this.AvailableChannels, this._model.eeprom.AdvancedLoggingFilter[i].Channel);
                        var condition = Enum.IsDefined(typeof(AdvancedLogCondition), (int)this._model.eeprom.AdvancedLoggingFilter[i].Condition) && channel != null ? this._model.eeprom.AdvancedLoggingFilter[i].Condition : -1;

                        if (condition == -1)
                        {
                            channel = this.AvailableChannels[0];
                        }

                        advancedLogging.Add((channel, (AdvancedLogCondition)condition, this._model.eeprom.AdvancedLoggingFilter[i].Value));
                    }

                    // The log options receive this view model twice: as a constructor argument and
                    // through Vbox. IsImuIntegrationEnabled reads the filter field lazily, like
                    // the GPS delegate.
                    this.logOptions = new LogOptions(
                        this.UnitType,
                        LogRate.OneHundredHertz,
                        logRate,
                        outputRate,
                        this._model.eeprom.KeepLoggingTime,
                        this._model.eeprom.GpsMinimumSpeed,
                        advancedLogging,
                        this,
                        this.CheckLogEnabledStatus,
                        this.CalculateSerialUsage)
                    {
                        Vbox = this,
                        IsImuIntegrationEnabled = () => this.kalmanFilter?.IsImuInUse ?? false
                    };

                    // High speed logging
                    if (this.Version.CompareTo(BaseModule.VB3iSLSupportsIdentifiers0x313And0x314) != -1)
                    {
                        // High speed logging exists only from the firmware threshold that adds
                        // identifiers 0x313 and 0x314. It shares the analogue inputs object, and
                        // its changes rewrite HighSpeedLoggingEnabled.
                        this.logOptions.HighSpeedLogging = new VB3iHighSpeedLogging(
                            this.logOptions,
                            this.InternalAnalogueToDigital,
                            this._model.eeprom.HighSpeedLoggingEnabled != 0);

                        ((VB3iHighSpeedLogging)this.logOptions.HighSpeedLogging).PropertyChanged += (s, e) =>
                        {
                            ((VB3iHighSpeedLogging)this.logOptions.HighSpeedLogging).PropertyHasChanged(
                                ref this._model.eeprom.HighSpeedLoggingEnabled);
                        };
                    }

                    // Every log option change is written back to the eeprom unless a log rate
                    // change away from the default is refused or deferred below.
                    this.logOptions.PropertyChanged += (s, e) =>
                    {
                        var processLogOptions = true;
                        if (string.Equals(e.PropertyName, nameof(LogOptions.LogRate)))
                        {
                            // Only moving away from the default rate is checked. Setting LogRate
                            // back to the default re-raises this handler, and that run passes
                            // these tests and writes the default rate.
                            if (this.LogOptions.LogRate != this.LogOptions.DefaultLogRate)
                            {
                                // With the IMU in use, the rate cannot change: the user is told
                                // the required rate and the value is reset to the default without
                                // writing the rejected rate.
                                if (this.kalmanFilter != null && this.kalmanFilter.IsImuInUse)
                                {
                                    processLogOptions = false;
                                    this.ShowMessageBoxAlwaysOnTop(
                                        string.Format(BaseModulesResources.ImuFilterLogRateMessage, 10_000 / (int)this.logOptions.DefaultLogRate),
                                        BaseModulesResources.Information,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Asterisk,
                                        MessageBoxResult.OK);

                                    this.LogOptions.LogRate = this.LogOptions.DefaultLogRate;
                                }
                                else if (this.vBoxCan != null && this.vBoxCan.SupportsCanDelayFixedOrMinimum && this.vBoxCan.IsCanDelayEnabled)
                                {
                                    // With CAN delay stabilisation on, OK disables it and writes
                                    // the new rate; Cancel resets the rate to the default, and the
                                    // resulting nested event writes that.
                                    processLogOptions = false;
                                    if (this.ShowMessageBoxAlwaysOnTop(VBox3iResources.ChangingLogRateWillDisableCanStabilisation, BaseModulesResources.Information,
                                        MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.OK) == MessageBoxResult.OK)
                                    {
                                        this.vBoxCan.IsCanDelayEnabled = false;
                                        this.logOptions.PropertyHasChanged(this.AvailableChannels, ref this._model.eeprom.GpsSpeed,
                                            ref this._model.eeprom.SerialUpdateRate,
                                            ref this._model.eeprom.KeepLoggingTime,
                                            e);
                                    }
                                    else
                                    {
                                        this.LogOptions.LogRate = this.LogOptions.DefaultLogRate;
                                    }
                                } 
                            }
                        }

                        if (processLogOptions)
                        {
                            this.logOptions.PropertyHasChanged(this.AvailableChannels, ref this._model.eeprom.GpsSpeed,
                             ref this._model.eeprom.SerialUpdateRate,
                             ref this._model.eeprom.KeepLoggingTime,
                             e);
                        }
                    };

                    // Each advanced logging row rewrites the whole AdvancedLoggingFilter array
                    // when any of its properties changes.
                    foreach (var channel in this.logOptions.AdvancedLogOptions)
                    {
                        channel.PropertyChanged += (s, e) =>
                        {
                            this.logOptions.LogOptionPropertyHasChanged((AdvancedLoggingChannel)s, ref this._model.eeprom.AdvancedLoggingFilter);
                        };
                    }
                }

                return this.logOptions;
            }

            set
            {
                if (this.logOptions != value)
                {
                    this.logOptions = value;
                }

                this.RaisePropertyChanged(nameof(LogOptions));
            }
        }

        // Reads LogOptions and VBoxCan, so both are built if they do not exist yet. Example: 40 %
        // log usage and 55 % bus usage give 55.
        public override double MaximumChannelUsage
        {
            get
            {
                return Math.Max(this.LogOptions.LogChannelUsagePercent, this.VBoxCan.VciBusUsage);
            }
        }

        // Nonzero reads as Gsum; writing XyAxes stores 0 and any other mode stores 1.
        public OrientationMode Orientation { get { return this._model.eeprom.SlRollModeEnabled != 0 ? OrientationMode.Gsum : OrientationMode.XyAxes; } set { _model.eeprom.SlRollModeEnabled = value == OrientationMode.XyAxes ? Convert.ToByte(0) : Convert.ToByte(1);  RaisePropertyChanged(nameof(Orientation)); } }

        // Built on first read from the frequency, analogue and digital pulse eeprom structures;
        // ApplyOutputConfigureChanges is the callback that pushes edits to the unit.
        public override OutputConfigure OutputConfigure
        {
            get
            {
                return this.outputConfigure ?? (this.outputConfigure = new OutputConfigure(this.ApplyOutputConfigureChanges, this,
                    this._model.eeprom.OutputConfigureFrequency,
                    this._model.eeprom.AnalogueOutput,
                    this._model.eeprom.DigitalPulseOutput,
                    this != null));
            }

            set
            {
                this.outputConfigure = value;
                this.RaisePropertyChanged(nameof(OutputConfigure));
            }
        }

        // Built on first read with no eeprom data passed in.
        public RealTimeClock RealTimeClock
        {
            get
            {
                return this.realTimeClock ?? (this.realTimeClock = new RealTimeClock(this, false));
            }

            set
            {
                this.realTimeClock = value;
                this.RaisePropertyChanged(nameof(RealTimeClock));
            }
        }

        // Same pattern, slot 3, rear-left eeprom ranges.
        public ImuLeverArmOffsets RearLeftSlipOffset
        {
            get
            {
                if (this.rearLeftSlipOffset == null)
                {
                    this.rearLeftSlipOffset = new ImuLeverArmOffsets(this._model.eeprom.Oem1DualAntennaRearLeftOffsetLatRange, this._model.eeprom.Oem1DualAntennaRearLeftOffsetLngRange, 0, 
                        true, true, true) { Abbreviation = "RL" };
                    this.rearLeftSlipOffset.PropertyChanged += this.SlipOffsetPropertyChanged;
                    this.DualAntennaSlipOffsets[3] = new AdasPoint(rearLeftSlipOffset.XYPosition.X, rearLeftSlipOffset.XYPosition.Y);
                    this.DualAntennaLabels[3] = this.rearLeftSlipOffset.Abbreviation;
                }

                return this.rearLeftSlipOffset;
            }

            set
            {
                this.rearLeftSlipOffset = value;
                this.RaisePropertyChanged(nameof(RearLeftSlipOffset));
                this.DualAntennaSlipOffsets[3] = new AdasPoint(rearLeftSlipOffset.XYPosition.X, rearLeftSlipOffset.XYPosition.Y);
            }
        }

        // Same pattern, slot 4, rear-right eeprom ranges.
        public ImuLeverArmOffsets RearRightSlipOffset
        {
            get
            {
                if (this.rearRightSlipOffset == null)
                {
                    this.rearRightSlipOffset = new ImuLeverArmOffsets(this._model.eeprom.Oem1DualAntennaRearRightOffsetLatRange, this._model.eeprom.Oem1DualAntennaRearRightOffsetLngRange, 0, 
                        true, true, true) { Abbreviation = "RR" };
                    this.rearRightSlipOffset.PropertyChanged += this.SlipOffsetPropertyChanged;
                    this.DualAntennaSlipOffsets[4] = new AdasPoint(rearRightSlipOffset.XYPosition.X, rearRightSlipOffset.XYPosition.Y);
                    this.DualAntennaLabels[4] = this.rearRightSlipOffset.Abbreviation;
                }

                return this.rearRightSlipOffset;
            }

            set
            {
                this.rearRightSlipOffset = value;
                this.RaisePropertyChanged(nameof(RearRightSlipOffset));
                this.DualAntennaSlipOffsets[4] = new AdasPoint(rearRightSlipOffset.XYPosition.X, rearRightSlipOffset.XYPosition.Y);
            }
        }

        // Created only for the SL subtype, on firmware at or above RobotModeSupported, when the
        // DGPS engine lists the mode checked below. Otherwise it stays null and every read
        // re-evaluates the conditions.
        public RobotSetup RobotSetup
        {
            get
            {
                // The gps field, not the Gps property, is read here, so the GPS engine must
                // already have been built before this getter is read.
                if (this.robotSetup == null && this.SubType == (byte)VBox3iSubTypes.Type3iSl
                    && this.Version.CompareTo(RobotModeSupported) != -1
                   && gps.Dgps.AvailableModes.Contains(DgpsMode.ElririxMode))
                {
                    this.robotSetup = new RobotSetup(0, this.RobotModePropertyHasChanged);
                }

                return this.robotSetup;
            }

            set
            {
                this.robotSetup = value;
                this.RaisePropertyChanged(nameof(RobotSetup));
            }
        }

        // Newer firmware (see IsTranslationOfImuWhenRoofMountNotEnabledSupported) returns true at
        // once. Older units need a CAN module of unit type 0x17 whose ExtraData[5] equals 0x34.
        // Modules_CollectionChanged re-raises this property, because the answer depends on the
        // module list.
        public bool RoofMountImu04Available
        {
            get
            {
                var isAvailable = this.IsTranslationOfImuWhenRoofMountNotEnabledSupported;
                if (!isAvailable)
                {
                    if (this.CanModules != null && this.CanModules.Modules != null)
                    {
                        foreach (var module in this.CanModules.Modules.Where(m => m.UnitType == 0x17))
                        {
                            var module04 = module as CanModule;
                            if (module04 != null && module04.ExtraData[5] == 0x34)
                            {
                                isAvailable = true;
                                break;
                            }
                        }
                    }
                }

                return isAvailable;
            }
        }

        // True when any loaded CAN module has unit type 0x62; ShowHideCanId0x323 uses it to choose
        // the 0x323 layout.
        public bool ImuAttitudeAvailable
        {
            get
            {
                var isAvailable = false;
                if (this.CanModules != null && this.CanModules.Modules != null)
                {
                    foreach (var module in this.CanModules.Modules.Where(m => m.UnitType == 0x62))
                    {
                        isAvailable = true;
                        break;
                    }
                }

                return isAvailable;
            }
        }

        public ICommand SaveCanOutputToDbc { get; private set; }
        // Three standard channels are always present. A compact flash buffer channel is added when
        // the unit lists supported function 0x17, and a serial number channel on firmware that
        // supports it. Channel edits rewrite LogChannels1 and TelemetryChannels1.
        public override StandardVBoxChannels StandardChannels
        {
            get
            {
                if (this.standardChannels == null)
                {
                    var updated = new List<StandardChannel>
                    {
                        new StandardChannel(VBox3iResources.SpeedQuality, 0x18, IsConfigurable.NotApplicable, IsConfigurable.NotApplicable, this._model.eeprom.LogChannels1, this._model.eeprom.TelemetryChannels1, true, true),
                        new StandardChannel(VBox3iResources.SolutionType, 0x17, IsConfigurable.NotApplicable, IsConfigurable.NotApplicable, this._model.eeprom.LogChannels1, this._model.eeprom.TelemetryChannels1, false, true),
                        new StandardChannel(VBox3iResources.ImuKalmanFilterStatus, 0x16, IsConfigurable.NotApplicable, IsConfigurable.NotApplicable, this._model.eeprom.LogChannels1, this._model.eeprom.TelemetryChannels1, false, true),
                    };

                    if (this.SupportedFunctions.Contains(0x17))
                    {
                        updated.Add(new StandardChannel(BaseModulesResources.CompactFlashBuffer, 0x1A, IsConfigurable.NotApplicable, IsConfigurable.NotApplicable, this._model.eeprom.LogChannels1, this._model.eeprom.TelemetryChannels1, true, true));
                    }

                    if (this.Version.CompareTo(BaseModule.SerialNumberInStandardChannelsSupported) != -1)
                    {
                        updated.Add(new StandardChannel(VBox3iResources.SerialNumber, 0x15, IsConfigurable.Enabled, IsConfigurable.NotApplicable, this._model.eeprom.LogChannels1, this._model.eeprom.TelemetryChannels1, false, true));
                    }

                    // LogChannels1 is passed by ref together with its eeprom address 0x42, the
                    // same address GetLogTelemEepromInformation reports for it. The filter is
                    // passed so these channels can take IMU state into account.
                    this.standardChannels = new StandardVBoxChannels(
                        this.UnitType,
                        this.Port,
                        this.CalculateLogUsage,
                        this.CalculateSerialUsage,
                        ref this._model.eeprom.LogChannels1,
                        0x42,
                        this._model.eeprom.TelemetryChannels1,
                        this.KalmanFilter,
                        updated.ToArray());

                    foreach (var channel in this.standardChannels.Channels)
                    {
                        channel.PropertyChanged += (s, e) => StandardChannel.PropertyHasChanged(
                            s,
                            e,
                            this.standardChannels,
                            ref this._model.eeprom.LogChannels1,
                            ref this._model.eeprom.TelemetryChannels1);
                    }
                }

                return this.standardChannels;
            }

            set
            {
                this.standardChannels = value;
                this.RaisePropertyChanged(nameof(StandardChannels));
            }
        }

        // Accepts every bus type; all standard and ADAS CAN outputs built here share this
        // callback.
        private bool IsVciCanUseEnabled(CanBusType busType)
        {
            return true;
        }
        // Builds the CAN output set on first read. Frames 0x301 to 0x305 go to the constructor as
        // identifier and enable-bit pairs; 0x306 onward are StandardCanOutputChannel objects whose
        // layout depends on subtype, firmware, robot mode and the slip angle option. Each frame is
        // then wired to write back its identifier and enable bit.
        public override VBoxCan VBoxCan
        {
            get
            {
                if (this.vBoxCan == null)
                {
                    // ClosedCanBus2 may only use bits 0 and 1, the enables of 0x308 and 0x309.
                    // Stray higher bits are cleared and uploaded at once to address 0x4FA.
                    // Example: 0x07 becomes 0x03.
                    if ((this._model.eeprom.ClosedCanBus2 & 252) != 0)
                    {
                        this._model.eeprom.ClosedCanBus2 = (byte)(this._model.eeprom.ClosedCanBus2 & 3);
                        this.Port.UploadToUnit_StandardProtocol(0x4FA, new List<byte> { this._model.eeprom.ClosedCanBus2 });
                    }

                    // An undefined bus configuration byte falls back to the default member named
                    // in the code, so the constructor always receives a valid enum value.
                    var canBusConfig = Enum.IsDefined(typeof(CanBusConfiguration), this._model.eeprom.CanBusConfig)
                    ? (CanBusConfiguration)this._model.eeprom.CanBusConfig
                    : CanBusConfiguration.MelmevoFormat;

                    // outputs collects the default definition of every identifier offered.
                    // slipAngleChannel1 collects the editable frames from 0x306 on, and both lists
                    // grow together as each frame is added.
                    var outputs = new List<VBoxCanChannel>
                    {
                        DefaultVboxCanOutput.Default0x301,
                        DefaultVboxCanOutput.Default0x302,
                        DefaultVboxCanOutput.Default0x303,
                        DefaultVboxCanOutput.Default0x304,
                        DefaultVboxCanOutput.Default0x305,
                        DefaultVboxCanOutput.Default0x306,
                    };

                    // 0x306 reads the gps field, so the GPS engine must exist before this getter.
                    // Its enable flag is bit 5 of ClosedCanBus, the same index its handler below
                    // writes.
                    var slipAngleChannel1 = new List<StandardCanOutputChannel>
                    {
                        new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x306,
                            this._model.eeprom.CanOutputIdentifier6,
                            (this._model.eeprom.ClosedCanBus & 32) == 32, this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            this.SubType == 0x32 && this.gps.IsInternalSlipAngleEnabled
                                ? new[]
                                {
                                    new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, VBoxCanResources.Speed_Quality),
                                    new ChannelNameAndLength(CanChannelDisplayNames.TrueHeading, 16, VBoxCanResources.True_Heading),
                                    new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle, 16, VBoxCanResources.Slip_Angle),
                                    new ChannelNameAndLength(CanChannelDisplayNames.PitchAngle, 16, VBoxCanResources.Pitch_Angle),
                                }
                                : new[]
                                 {
                                    new ChannelNameAndLength(CanChannelDisplayNames.VelocityQuality, 16, VBoxCanResources.Speed_Quality),
                                    new ChannelNameAndLength(CanChannelDisplayNames.Unused, 48, VBoxCanResources.Unused),
                                })
                    };

                    // 0x307 is offered only for subtype 0x32; its enable flag is bit 6 of
                    // ClosedCanBus.
                    if (this.SubType == 0x32)
                    {
                        slipAngleChannel1.Add(
                        new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x307,
                            this._model.eeprom.CanOutputIdentifier7,
                            (this._model.eeprom.ClosedCanBus & 64) == 64,
                            this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.LateralVelocityKnots, 16, VBoxCanResources.Lateral_Velocity_Knots),
                                new ChannelNameAndLength(CanChannelDisplayNames.YawRate, 16, VBoxCanResources.Yaw_Rate),
                                new ChannelNameAndLength(CanChannelDisplayNames.RollAngle, 16, VBoxCanResources.Roll_Angle),
                                new ChannelNameAndLength(CanChannelDisplayNames.LongitudinalVelocityKnots, 16, VBoxCanResources.Longitudinal_Velocity_Knots)
                            })
                    );

                        outputs.Add(DefaultVboxCanOutput.Default0x307);
                    }

                    // Before firmware 2.5, 0x308 ends with a 16-bit filter status; from 2.5 that
                    // slot becomes 8-bit position quality and 8-bit solution type. With RobotMode
                    // 1 the 48-bit latitude becomes a 32-bit X position plus 16 unused bits, so
                    // every variant stays 64 bits.
                    if (this.Version.CompareTo(new Version(2, 5, 0)) == -1)
                    {
                        slipAngleChannel1.Add(new StandardCanOutputChannel(
                       this.UnitType,
                       this.Version,
                       0x308,
                       this._model.eeprom.CanOutputIdentifier8,
                       (this._model.eeprom.ClosedCanBus2 & 1) == 1,
                       this.IsVciCanUseEnabled,
                       CanBusType.BothSystems,
                        this._model.eeprom.RobotMode != 1
                        ? new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.Latitude_48Bit, 48, VBoxCanResources.Position_latitude_48bit),
                            new ChannelNameAndLength(CanChannelDisplayNames.KalmanFilterStatus, 16, VBoxCanResources.Kalman_Filter_Status),
                        }
                        : new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.XPosition, 32, VBoxCanResources.XPosition),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, VBoxCanResources.Unused), 
                            new ChannelNameAndLength(CanChannelDisplayNames.KalmanFilterStatus, 16, VBoxCanResources.Kalman_Filter_Status),
                        }));

                        // The default definition is picked with the same robot mode test, so the
                        // default layout matches the editable one.
                        outputs.Add(_model.eeprom.RobotMode != 1 ? DefaultVboxCanOutput.Default0x308 : DefaultVboxCanOutput.Default0x308_ElririxMode);
                    }
                    else
                    {
                        slipAngleChannel1.Add(new StandardCanOutputChannel(
                       this.UnitType,
                       this.Version,
                       0x308,
                       this._model.eeprom.CanOutputIdentifier8,
                       (this._model.eeprom.ClosedCanBus2 & 1) == 1,
                       this.IsVciCanUseEnabled,
                       CanBusType.BothSystems,
                        this._model.eeprom.RobotMode != 1
                        ? new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.Latitude_48Bit, 48, VBoxCanResources.Position_latitude_48bit),
                            new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, VBoxCanResources.PositionQuality),
                            new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, VBoxCanResources.SolutionType),
                        }
                        : new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.XPosition, 32, VBoxCanResources.XPosition),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, VBoxCanResources.Unused),
                            new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, VBoxCanResources.PositionQuality),
                            new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, VBoxCanResources.SolutionType),
                        }));

                        outputs.Add(_model.eeprom.RobotMode != 1 ? DefaultVboxCanOutput.Default0x308_fw2_5: DefaultVboxCanOutput.Default0x308_fw2_5_ElririxMode);
                    }

                    // Same robot mode switch as 0x308: 48-bit longitude or 32-bit Y position plus
                    // 16 unused bits, then 16-bit speed. Its enable flag is bit 1 of
                    // ClosedCanBus2.
                    slipAngleChannel1.Add(
                       new StandardCanOutputChannel(
                        this.UnitType,
                        this.Version,
                        0x309,
                        this._model.eeprom.CanOutputIdentifier9,
                        (this._model.eeprom.ClosedCanBus2 & 2) == 2,
                        this.IsVciCanUseEnabled,
                        CanBusType.BothSystems,
                         this._model.eeprom.RobotMode != 1
                         ? new[]
                         {
                            new ChannelNameAndLength(CanChannelDisplayNames.Longitude_48Bit, 48, VBoxCanResources.Position_longitude_48bit),
                            new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeedKnots, 16, VBoxCanResources.Robot_Nav_Speed_Knots),
                         }
                        : new[]
                        {
                            new ChannelNameAndLength(CanChannelDisplayNames.YPosition, 32, VBoxCanResources.YPosition),
                            new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, VBoxCanResources.Unused),
                            new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeedKnots, 16, VBoxCanResources.Robot_Nav_Speed_Knots),
                        }));

                    outputs.Add(_model.eeprom.RobotMode != 1 ? DefaultVboxCanOutput.Default0x309: DefaultVboxCanOutput.Default0x309_ElririxMode);

                    // SL units on new enough firmware get both 0x313 (four wheel slip angles) and
                    // 0x314. Other units get only 0x314, from its own threshold. Bits 1 and 2 of
                    // CanOutputIdentifierIToIdentifierPEnable belong to these two frames; the
                    // other bits of that byte belong to ADAS outputs.
                    if (this.SubType == (byte)VBox3iSubTypes.Type3iSl && this.Version.CompareTo(BaseModule.VB3iSLSupportsIdentifiers0x313And0x314) != -1)
                    {
                        slipAngleChannel1.Add(
                            new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x313,
                            this._model.eeprom.CanOutputIdentifierJ,
                            (this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable & 2) == 2,
                            this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_FL, 16, VBoxCanResources.Slip_Angle_Front_Left),
                                new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_FR, 16, VBoxCanResources.Slip_Angle_Front_Right),
                                new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_RL, 16, VBoxCanResources.Slip_Angle_Rear_Left),
                                new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_RR, 16, VBoxCanResources.Slip_Angle_Rear_Right),
                            }));

                        outputs.Add(DefaultVboxCanOutput.Default0x313);

                        // Same 64-bit layout the Gps handler rebuilds when the slip option
                        // changes: 16-bit slip or unused slot, 8-bit satellites, 24-bit UTC time,
                        // 16-bit second heading.
                        var slipAngleCog = new List<ChannelNameAndLength>();
                        if (this.gps.IsInternalSlipAngleEnabled)
                        {
                            slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_CoG, 16, VBoxCanResources.Slip_Angle_COG));
                        }
                        else
                        {
                            slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, VBoxCanResources.Unused));
                        }

                        slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSatellites, 8, VBoxCanResources.Robot_Nav_Satellites));
                        slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.UtcTime, 24, VBoxCanResources.Time_since_midnight_UTC_NotDelayed));
                        slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.TrueHeading2_Deg, 16, VBoxCanResources.TrueHeading2_Deg));
                        slipAngleChannel1.Add(new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x314,
                            this._model.eeprom.CanOutputIdentifierK,
                            (this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable & 4) == 4,
                            this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            slipAngleCog.ToArray()));

                        outputs.Add(DefaultVboxCanOutput.Default0x314);
                    }
                    else if (this.Version.CompareTo(BaseModule.VB3iSupportsIdentifier0x314) != -1)
                    {
                        // Duplicates the 0x314 layout for units that are not SL, or whose firmware
                        // is below the 0x313 threshold.
                        var slipAngleCog = new List<ChannelNameAndLength>();
                        if (this.gps.IsInternalSlipAngleEnabled)
                        {
                            slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.SlipAngle_CoG, 16, VBoxCanResources.Slip_Angle_COG));
                        }
                        else
                        {
                            slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, VBoxCanResources.Unused));
                        }

                        slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSatellites, 8, VBoxCanResources.Robot_Nav_Satellites));
                        slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.UtcTime, 24, VBoxCanResources.Time_since_midnight_UTC_NotDelayed));
                        slipAngleCog.Add(new ChannelNameAndLength(CanChannelDisplayNames.TrueHeading2_Deg, 16, VBoxCanResources.TrueHeading2_Deg));
                        slipAngleChannel1.Add(new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x314,
                            this._model.eeprom.CanOutputIdentifierK,
                            (this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable & 4) == 4,
                            this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            slipAngleCog.ToArray()));

                        outputs.Add(DefaultVboxCanOutput.Default0x314);
                    }

                    // Add presence detection
                    if (this.Version.CompareTo(BaseModule.VB3iSupportsIdentifier0x322) != -1)
                    {
                        // Frame 0x322 uses bit 0 of CanOutputIdentifierYToIdentifierF1Enable;
                        // 0x323 and 0x324 use bits 1 and 2, and 0x329 uses bit 7. Bits 3 to 6 of
                        // that byte belong to ADAS outputs, so a new frame must pick a free bit.
                        slipAngleChannel1.Add(new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x322,
                            this._model.eeprom.CanOutputIdentifierY,
                            (this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable & 1) == 1,
                            this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.TriggerTime_ms_Part1, 32, VBoxCanResources.TriggerTimePart1),
                                new ChannelNameAndLength(CanChannelDisplayNames.TriggerTime_ms_Part2, 32, VBoxCanResources.TriggerTimePart2)
                            }));

                        outputs.Add(DefaultVboxCanOutput.Default0x322);
                    }

                    // Add IMU presence detection
                    if (this.Version.CompareTo(BaseModule.VB3iSupportsIdentifier0x323And0x324) != -1)
                    {
                        // The fourth 16-bit slot of 0x323 is unused before firmware 2.5 and filter
                        // status from 2.5; ShowHideCanId0x323 later replaces this layout according
                        // to attitude module presence.
                        slipAngleChannel1.Add(new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x323,
                            this._model.eeprom.CanOutputIdentifierZ,
                            (this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable & 2) == 2,
                            this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.HeadingKalmanFilter, 16, VBoxCanResources.HeadingImu),
                                new ChannelNameAndLength(CanChannelDisplayNames.RollKalmanFilter, 16, VBoxCanResources.RollImu),
                                new ChannelNameAndLength(CanChannelDisplayNames.PitchKalmanFilter, 16, VBoxCanResources.PitchImu),
                                this.Version.CompareTo(new Version(2,5,0)) == -1 ? new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, VBoxCanResources.Unused)
                                                                                  : new ChannelNameAndLength(CanChannelDisplayNames.KalmanFilterStatus, 16, VBoxCanResources.Kalman_Filter_Status)
                            }));

                        // The default definition follows the same 2.5 split as the channel list
                        // above.
                        outputs.Add((this.Version.CompareTo(new Version(2, 5, 0)) == -1) ? DefaultVboxCanOutput.Default0x323: DefaultVboxCanOutput.Default0x323_fw2_5);

                        // From firmware 2.7 the first 32 bits of 0x324 are split into 8-bit mode,
                        // 8-bit type number and 16 unused bits; the 32-bit firmware version stays
                        // last, so the frame stays 64 bits.
                        slipAngleChannel1.Add(new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x324,
                            this._model.eeprom.CanOutputIdentifierA1,
                            (this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable & 4) == 4,
                            this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            this.Version.CompareTo(new Version(2,7,0)) == -1
                            ? new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, VBoxCanResources.Unused),
                                new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersion, 32, VBoxCanResources.FirmwareVersion)
                            }
                            :new[]
                            {
                                new ChannelNameAndLength(CanChannelDisplayNames.Dant_Mode, 8, VBoxCanResources.Dant_Mode),
                                new ChannelNameAndLength(CanChannelDisplayNames.MP_Type_Number, 8, VBoxCanResources.MP_Type_Number),
                                new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, VBoxCanResources.Unused),
                                new ChannelNameAndLength(CanChannelDisplayNames.FirmwareVersion, 32, VBoxCanResources.FirmwareVersion)
                            }));

                        outputs.Add(DefaultVboxCanOutput.Default0x324);
                    }

                    // Firmware 2.7 adds 0x329 with two 32-bit positions and 0x32A with
                    // 16+16+8+8+16 bits, both 64 bits in total. 0x32A uses bit 0 of
                    // CanOutputIdentifierG1ToIdentifierN1Enable.
                    if (this.Version.CompareTo(new Version(2, 7)) != -1)
                    {
                        // ADAS Position
                        slipAngleChannel1.Add(new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x329,
                            this._model.eeprom.CanOutputIdentifierF1,
                            (this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable & 0x80) == 0x80,
                            this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            new[] {
                                new ChannelNameAndLength(CanChannelDisplayNames.XPosition, 32, VBoxCanResources.XPositionNotDelayedWhenAdasIsEnabled),
                                new ChannelNameAndLength(CanChannelDisplayNames.YPosition, 32, VBoxCanResources.YPositionNotDelayedWhenAdasIsEnabled),
                                }));

                        outputs.Add(DefaultVboxCanOutput.Default0x329);

                        // Robot Nav 2
                        slipAngleChannel1.Add(new StandardCanOutputChannel(
                            this.UnitType,
                            this.Version,
                            0x32A,
                            this._model.eeprom.CanOutputIdentifierG1,
                            (this._model.eeprom.CanOutputIdentifierG1ToIdentifierN1Enable & 1) == 1,
                            this.IsVciCanUseEnabled,
                            CanBusType.BothSystems,
                            new[] {
                                new ChannelNameAndLength(CanChannelDisplayNames.RobotNavHeadingElririx, 16, VBoxCanResources.RobotNavHeadingElririx),
                                new ChannelNameAndLength(CanChannelDisplayNames.RobotNavSpeed, 16, VBoxCanResources.RobotNavSpeed),
                                new ChannelNameAndLength(CanChannelDisplayNames.PositionQuality, 8, VBoxCanResources.PositionQuality8Bit),
                                new ChannelNameAndLength(CanChannelDisplayNames.SolutionType, 8, VBoxCanResources.SolutionType8Bit),
                                new ChannelNameAndLength(CanChannelDisplayNames.Unused, 16, VBoxCanResources.Unused),
                            }));

                        outputs.Add(DefaultVboxCanOutput.Default0x32A);
                    }

                    // 0x301 to 0x305 take bits 0 to 4 of ClosedCanBus in order; the handlers below
                    // write the same bit indices back.
                    this.vBoxCan = new VBoxCan(this, this.CheckLogEnabledStatus,
                        this.IsVciCanUseEnabled,
                        CanChipType.DeviceNET,
                        16,
                        this._model.eeprom.CanBtr0,
                        this._model.eeprom.CanBtr1,
                        NumberOfSamples.OneSample,
                        new[] { CanTermination.Normal, CanTermination.Fei },
                        this._model.eeprom.CanActiveTermination,
                        this._model.eeprom.CanDelayEnabled != 0,
                        canBusConfig,
                        3545,
                        true,
                        this._model.eeprom.CanOutputIdentifier1,
                        (this._model.eeprom.ClosedCanBus & 1) == 1,
                        this._model.eeprom.CanOutputIdentifier2,
                        (this._model.eeprom.ClosedCanBus & 2) == 2,
                        this._model.eeprom.CanOutputIdentifier3,
                        (this._model.eeprom.ClosedCanBus & 4) == 4,
                        this._model.eeprom.CanOutputIdentifier4,
                        (this._model.eeprom.ClosedCanBus & 8) == 8,
                        this._model.eeprom.CanOutputIdentifier5,
                        (this._model.eeprom.ClosedCanBus & 16) == 16,
                        slipAngleChannel1.ToArray(),
                        outputs.ToArray());

                    // Every identifier placed into Output needs a case here that routes its edits
                    // to the matching identifier field and enable bit. The index argument is the
                    // bit number, so 0x306 uses bit 5, matching the mask 32 read at construction.
                    foreach (var channel in this.vBoxCan.Output)
                    {
                        switch (channel.DefaultIdentifier)
                        {
                            case 0x301:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier1, ref this._model.eeprom.ClosedCanBus, 0);
                                break;

                            case 0x302:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier2, ref this._model.eeprom.ClosedCanBus, 1);
                                break;

                            case 0x303:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier3, ref this._model.eeprom.ClosedCanBus, 2);
                                break;

                            case 0x304:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier4, ref this._model.eeprom.ClosedCanBus, 3);
                                break;

                            case 0x305:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier5, ref this._model.eeprom.ClosedCanBus, 4);
                                break;

                            case 0x306:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier6, ref this._model.eeprom.ClosedCanBus, 5);
                                break;

                            case 0x307:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier7, ref this._model.eeprom.ClosedCanBus, 6);
                                break;

                            case 0x308:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier8, ref this._model.eeprom.ClosedCanBus2, 0);
                                break;

                            case 0x309:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier9, ref this._model.eeprom.ClosedCanBus2, 1);
                                break;

                            case 0x313:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierJ, ref this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable, 1);
                                break;

                            case 0x314:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierK, ref this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable, 2);
                                break;

                            case 0x322:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierY, ref this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable, 0);
                                break;

                            case 0x323:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierZ, ref this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable, 1);
                                break;

                            case 0x324:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierA1, ref this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable, 2);
                                break;

                            case 0x329:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierF1, ref this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable, 7);
                                break;

                            case 0x32A:
                                channel.PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierG1, ref this._model.eeprom.CanOutputIdentifierG1ToIdentifierN1Enable, 0);
                                break;

                            // Any other identifier shows a message with its value in four hex
                            // digits; for example 0x32B would appear as "0x032B".
                            default:
                                MessageBox.Show("VBOX CAN Id=0x" + channel.DefaultIdentifier.ToString("X4") + " does not have a property changed event handler.");
                                break;
                        }
                    }

                    // Bus timing, termination, CAN delay and bus configuration edits are written
                    // back together on every change.
                    this.vBoxCan.PropertyChanged += (s, e) =>
                    {
                        this.vBoxCan.PropertyHasChanged(
                            ref this._model.eeprom.CanBtr0,
                            ref this._model.eeprom.CanBtr1,
                            ref this._model.eeprom.CanActiveTermination,
                            ref this._model.eeprom.CanDelayEnabled,
                            ref this._model.eeprom.CanBusConfig,
                            e);
                    };

                    // Under a running WPF application the visibility refresh, including 0x323, is
                    // queued at idle priority on the dispatcher. Without one, only 0x307 and 0x313
                    // are adjusted, right away.
                    if (Application.Current != null)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            this.vBoxCan.ShowHideOutput(new List<uint> { 0x307, 0x313 }, this.gps.IsInternalSlipAngleEnabled);
                            this.ShowHideCanId0x323();
                        }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                    }
                    else
                    {
                        this.vBoxCan.ShowHideOutput(new List<uint> { 0x307, 0x313 }, this.gps.IsInternalSlipAngleEnabled);
                    }
                }

                return this.vBoxCan;
            }

            set
            {
                this.vBoxCan = value;
                this.RaisePropertyChanged(nameof(VBoxCan));
            }
        }

        // Created in the constructor and never replaced from outside; its Source is kept in step
        // with WheelSpeedVehicleDataBase.
        public VehicleEcuDataBase VehicleDataBase
        {
            get { return this.vehicleDataBase;}
            private set
            {
                this.vehicleDataBase = value;
                this.RaisePropertyChanged(nameof(VehicleDataBase));
            }
        }

        public VehicleEcuDataBase WheelSpeedVehicleDataBase
        {
            get { return this.wheelSpeedVehicleDataBase; }
            private set
            {
                this.wheelSpeedVehicleDataBase = value;
                this.RaisePropertyChanged(nameof(WheelSpeedVehicleDataBase));
            }
        }

        public VehicleEcuDataBase VehicleEcuDataBaseInUse { get; set; }

        // Parsed from the eeprom version string on every read, so replacing _model changes every
        // version-gated check, but already built objects keep their layouts.
        public override Version Version { get { return this.GetVersion(this._model.eeprom.EepromVersionString); } }


        public CanModuleChannel[] WheelSpeedInputs
        {
            get { return this.wheelSpeedInputs; }
            set
            {
                this.wheelSpeedInputs = value;
                this.RaisePropertyChanged(nameof(WheelSpeedInputs));
            }
        }

        // Folds the current output settings into the three eeprom structures and, unless the unit
        // is already being written, uploads them in sequence to 0x84, 0xF42 and 0x2B3. Each step
        // runs only if the previous upload succeeded. Returns true when the unit is being written
        // or all three uploads succeed, and false when any upload fails.
        public override bool ApplyOutputConfigureChanges()
        {
            var didNotApply = true;
            // The three Update calls run even when nothing will be uploaded, so the eeprom model
            // always reflects the latest output choices.
            this._model.eeprom.OutputConfigureFrequency = this.OutputConfigure.UpdateFrequencySetup(this._model.eeprom.OutputConfigureFrequency);
            this._model.eeprom.AnalogueOutput = this.OutputConfigure.UpdateAnalogueSetup(this._model.eeprom.CanModuleConfiguration, this._model.eeprom.AnalogueOutput);
            this._model.eeprom.DigitalPulseOutput = this.OutputConfigure.UpdateLevelSettingsSetup(this._model.eeprom.CanModuleConfiguration, this._model.eeprom.DigitalPulseOutput);

            if (!this.IsWritingToUnit)
            {
                didNotApply = false;

                if (this.Port.UploadToUnit_StandardProtocol(
                    0x84,
                    this._model.eeprom.OutputConfigureFrequency.StructureToByteArray().ToList()))
                {
                    // Each successful upload is mirrored into the backup, so a later CancelEdit
                    // does not revert values already applied to the unit.
                    if (this._backupModel != null)
                    {
                        this._backupModel.eeprom.OutputConfigureFrequency.NewFrequencyConstant1 = this._model.eeprom.OutputConfigureFrequency.NewFrequencyConstant1;
                        this._backupModel.eeprom.OutputConfigureFrequency.NewFrequencyConstant2 = this._model.eeprom.OutputConfigureFrequency.NewFrequencyConstant2;
                        this._backupModel.eeprom.OutputConfigureFrequency.NewFrequencyMaxSpeed = this._model.eeprom.OutputConfigureFrequency.NewFrequencyMaxSpeed;
                        this._backupModel.eeprom.OutputConfigureFrequency.NewFrequencyMinSpeed = this._model.eeprom.OutputConfigureFrequency.NewFrequencyMinSpeed;
                    }

                    var outputConfigureAnalogue = new List<byte>();
                    // The analogue array is serialised element by element into one contiguous list
                    // and sent as a single upload.
                    foreach (var outputConfigureData in this._model.eeprom.AnalogueOutput)
                    {
                        var outputConfigureAnalogueBytes = outputConfigureData.StructureToByteArray();
                        outputConfigureAnalogue.AddRange(outputConfigureAnalogueBytes);
                    }

                    if (this.Port.UploadToUnit_StandardProtocol(
                        0xF42,
                        outputConfigureAnalogue))
                    {
                        if (this._backupModel != null)
                        {
                            // The loop runs over the backup's array length and copies four fields
                            // of each entry from the live model at the same index.
                            for (int i = 0; i < this._backupModel.eeprom.AnalogueOutput.Length; i++)
                            {
                                this._backupModel.eeprom.AnalogueOutput[i].ChannelNumber = this._model.eeprom.AnalogueOutput[i].ChannelNumber;
                                this._backupModel.eeprom.AnalogueOutput[i].Scale = this._model.eeprom.AnalogueOutput[i].Scale;
                                this._backupModel.eeprom.AnalogueOutput[i].Offset = this._model.eeprom.AnalogueOutput[i].Offset;
                                this._backupModel.eeprom.AnalogueOutput[i].TestValue = this._model.eeprom.AnalogueOutput[i].TestValue;
                            }
                        }

                        if (this.Port.UploadToUnit_StandardProtocol(
                            0x2B3,
                            this._model.eeprom.DigitalPulseOutput.StructureToByteArray().ToList()))
                        {
                            if (this._backupModel != null)
                            {
                                this._backupModel.eeprom.DigitalPulseOutput.ChannelNumber = this._model.eeprom.DigitalPulseOutput.ChannelNumber;
                                this._backupModel.eeprom.DigitalPulseOutput.Hysteresis = this._model.eeprom.DigitalPulseOutput.Hysteresis;
                                this._backupModel.eeprom.DigitalPulseOutput.StatusFlags = this._model.eeprom.DigitalPulseOutput.StatusFlags;
                                this._backupModel.eeprom.DigitalPulseOutput.TriggerValue = this._model.eeprom.DigitalPulseOutput.TriggerValue;
                            }

                            didNotApply = true;
                        }
                    }
                }
            }

            return didNotApply;
        }

        /// <summary>
        /// Begins the editing process for the VBox by taking a copy of the current eeprom data.
        /// </summary>
        public override void BeginEdit()
        {
            // Only the first BeginEdit of an edit session takes the snapshot; repeated calls keep
            // the earlier backup so CancelEdit returns to the state before the first edit.
            if (!this.IsEditing)
            {
                this._backupModel = new Model(this._model.eeprom.StructureToByteArray());
                this.IsEditing = true;
            }
        }

        // The base implementation receives both models by ref; outside an edit session nothing
        // happens.
        public override void CancelEdit()
        {
            if (this.IsEditing)
            {
                base.CancelEdit(ref this._model, ref this._backupModel);
            }
        }

        // Removes exactly the handlers CreateCanModules attached, to the collection, each module
        // and each CAN module channel, before Destroy, so the old modules stop writing into this
        // eeprom.
        public override void DestroyCanModules()
        {
            var thisAsVBox = (ISupportsMelmevoCanModules)this;
            if (thisAsVBox != null && thisAsVBox.CanModules != null)
            {
                thisAsVBox.CanModules.PropertyChanged -= CanModules_PropertyChanged;
                thisAsVBox.CanModules.Modules.CollectionChanged -= Modules_CollectionChanged;

                for (var i = 0; i < thisAsVBox.CanModules.Modules.Count; i++)
                {
                    thisAsVBox.CanModules.Modules[i].PropertyChanged -= this.Module_PropertyChanged;
                    var canModule = thisAsVBox.CanModules.Modules[i] as CanModule;
                    if (canModule != null)
                    {
                        for (var j = 0; j < canModule.Channels.Count; j++)
                        {
                            canModule.Channels[j].PropertyChanged -= this.ModuleChannel_PropertyChanged;
                        }
                    }
                }

                thisAsVBox.CanModules.Destroy();
            }
        }

        // Builds the module collection from the eeprom CAN data and wires every module and channel
        // change to one shared eeprom write-back. The filter is passed so the modules can see IMU
        // state. Modules added later get no per-module handlers here.
        public override MelmevoCanModules CreateCanModules()
        {
            var canModules = new MelmevoCanModules(
                this,
                this.CheckLogEnabledStatus,
                this.CalculateSerialUsage,
                this._model.eeprom.CanModules,
                this._model.eeprom.CanModuleConfiguration,
                this._model.eeprom.TelemetryChannels2a,
                this._model.eeprom.ModuleCount,
                this.KalmanFilter,
                this.IsCanLoggingEnabled);

            canModules.PropertyChanged += CanModules_PropertyChanged;
            canModules.Modules.CollectionChanged += Modules_CollectionChanged;

            for (var i = 0; i < canModules.Modules.Count; i++)
            {
                canModules.Modules[i].PropertyChanged += this.Module_PropertyChanged;
                var canModule = canModules.Modules[i] as CanModule;
                if (canModule != null)
                {
                    for (var j = 0; j < canModule.Channels.Count; j++)
                    {
                        canModule.Channels[j].PropertyChanged += this.ModuleChannel_PropertyChanged;
                    }
                }
            }

            return canModules;
        }

        // Module, channel and collection changes all go to the same PropertyHasChanged call, which
        // rewrites the module configuration and both pairs of log and telemetry bitmaps.
        private void ModuleChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.CanModules?.PropertyHasChanged(
                e.PropertyName,
                this.CanModules,
                ref this._model.eeprom.CanModuleConfiguration,
                ref this._model.eeprom.LogChannels2a,
                ref this._model.eeprom.TelemetryChannels2a,
                ref this._model.eeprom.LogChannels2b,
                ref this._model.eeprom.TelemetryChannels2b);
        }

        private void Module_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.CanModules?.PropertyHasChanged(
                e.PropertyName,
                this.CanModules,
                ref this._model.eeprom.CanModuleConfiguration,
                ref this._model.eeprom.LogChannels2a,
                ref this._model.eeprom.TelemetryChannels2a,
                ref this._model.eeprom.LogChannels2b,
                ref this._model.eeprom.TelemetryChannels2b);
        }

        // Adding or removing modules can change whether a qualifying roof-mount module exists.
        private void Modules_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.RoofMountImu04Available));
        }

        private void CanModules_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.CanModules?.PropertyHasChanged(
                e.PropertyName,
                this.CanModules,
                ref this._model.eeprom.CanModuleConfiguration,
                ref this._model.eeprom.LogChannels2a,
                ref this._model.eeprom.TelemetryChannels2a,
                ref this._model.eeprom.LogChannels2b,
                ref this._model.eeprom.TelemetryChannels2b);
        }

        // The backup is replaced with a model built from no data when the session ends.
        public override void EndEdit()
        {
            if (this.IsEditing)
            {
                this._backupModel = new Model(new byte[0]);
                this.IsEditing = false;
            }
        }

        // Rewrites AdvancedLoggingFilter from the current log options before the eeprom is saved.
        public override void GetAdvancedLoggingDataForEeprom()
        {
            this.LogOptions.UpdateAdvancedLogConditionsInEeprom(this._model.eeprom.CanModuleConfiguration, ref this._model.eeprom.AdvancedLoggingFilter);
        }

        // These addresses match the second entry of GetLogTelemEepromInformation: 0x46 for
        // LogChannels2a and 0x4E for TelemetryChannels2a.
        public override void GetCanLogTelemAddresses(out uint logChannels2, out uint telemetryChannels2)
        {
            logChannels2 = 0x46;
            telemetryChannels2 = 0x4e;
        }

        public override CanModuleConfigurationDefinition[] GetCanModuleConfiguration()
        {
            return this._model.eeprom.CanModuleConfiguration;
        }

        // The two sizes are one element's marshalled size times the array length. For example, 16
        // elements of 20 bytes give 320. The module count sits at 1279, modules at 0x100 and
        // module configuration at 0x600.
        public override void GetCanModuleEepromInformation(out byte[] eepromData, out int canModuleCountAddress, out int canModulesSize, out int canModulesAddress, out int canModuleConfigurationSize, out int canModuleConfigurationAddress)
        {
            eepromData = this._model.eeprom.StructureToByteArray();
            canModuleCountAddress = 1279;
            canModulesSize = Marshal.SizeOf(this._model.eeprom.CanModules[0]) * this._model.eeprom.CanModules.Length;
            canModulesAddress = 0x100;
            canModuleConfigurationSize = Marshal.SizeOf(this._model.eeprom.CanModuleConfiguration[0]) * this._model.eeprom.CanModuleConfiguration.Length;
            canModuleConfigurationAddress = 0x600;
        }

        // Calls UpdateEeprom once per pass-through channel with the same eeprom refs and the
        // module configuration.
        public void GetCanPassThroughDataForEeprom()
        {
            for (var channel = 0; channel < this.CanPassThrough.Channels.Count; channel++)
            {
                this.CanPassThrough.UpdateEeprom(this._model.eeprom.CanModuleConfiguration, ref this._model.eeprom.CanPassThroughEnable,
                    ref this._model.eeprom.CanPassThroughIdentifier,
                    ref this._model.eeprom.CanPassThroughChannels);
            }
        }

        // Each tuple holds a log address, its current value, a telemetry address and its value:
        // (0x42, 0x4A) for set 1, (0x46, 0x4E) for set 2a and (0xBB, 0xBF) for set 2b.
        public override List<Tuple<uint, uint, uint, uint>> GetLogTelemEepromInformation()
        {
            return new List<Tuple<uint, uint, uint, uint>>
            {
                new Tuple<uint, uint, uint, uint>(0x42, this._model.eeprom.LogChannels1,
                    0x4A, this._model.eeprom.TelemetryChannels1),

                new Tuple<uint, uint, uint, uint>(0x46, this._model.eeprom.LogChannels2a,
                    0x4E, this._model.eeprom.TelemetryChannels2a),

                new Tuple<uint, uint, uint, uint>(0xBB, this._model.eeprom.LogChannels2b,
                    0xBF, this._model.eeprom.TelemetryChannels2b),
            };
        }

        // Asks the unit to report its GPS revision, then reads the parsed revision and engine type
        // through the revision helper.
        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            this.Port.GetGpsRevision();
            return Javad.GetRevision(this, out gpsRevision);
        }

        // Returns null on firmware without wheel speed support. Otherwise it returns three address
        // and byte blocks: the two input structures at 0x1120 and 0x1130, and the three lever-arm
        // floats at 0x1949.
        public List<(uint, byte[])> GetWheelSpeedEepromData()
        {
            if (this.IsWheelSpeedInputSupported)
            {
                var eepromData = new List<(uint, byte[])>();

                var data = this._model.eeprom.imu_WheelSpeed1.StructureToByteArray();
                eepromData.Add((0x1120, data));

                data = this._model.eeprom.imu_WheelSpeed2.StructureToByteArray();
                eepromData.Add((0x1130, data));

                var lxBytes = this._model.eeprom.LeverArmImuToWheelX.StructureToByteArray();
                var lyBytes = this._model.eeprom.LeverArmImuToWheelY.StructureToByteArray();
                var lzBytes = this._model.eeprom.LeverArmImuToWheelZ.StructureToByteArray();

                // The three serialised floats are joined X, Y, Z into one buffer. With 4-byte
                // floats that is 12 bytes, with Y starting at 4 and Z at 8.
                data = new byte[lxBytes.Length + lyBytes.Length + lzBytes.Length];

                lxBytes.CopyTo(data, 0);
                lyBytes.CopyTo(data, lxBytes.Length);
                lzBytes.CopyTo(data, lxBytes.Length + lyBytes.Length);

                eepromData.Add((0x1949, data));

                return eepromData;
            }

            return null;
        }

        // Applies blocks in the format GetWheelSpeedEepromData produces, on the UI thread,
        // synchronously. The two input blocks need wheelSpeedInputs to have been created by
        // CreateWheelSpeed. Unknown addresses are ignored.
        public void SetWheelSpeedEepromData(List<(uint eepromAddress, byte[] data)> newData)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach ((uint Address, byte[] Data) d in newData)
                {
                    switch (d.Address)
                    {
                        case 0x1120:
                            // The bytes become the eeprom structure, the existing input object is
                            // updated from it, and the structure is then re-encoded from that
                            // input into imu_WheelSpeed1, so the eeprom holds the encoding
                            // UpdateImuWheelSpeed produces.
                            this.CreateWheelSpeedInputs((Model.VCIUnit_t)StructureFunctions.Create(d.Data, typeof(Model.VCIUnit_t)), "", ref this.wheelSpeedInputs[0]);
                            this.UpdateImuWheelSpeed((VciChannel)wheelSpeedInputs[0], ref this._model.eeprom.imu_WheelSpeed1);
                            break;

                        case 0x1130:
                            this.CreateWheelSpeedInputs((Model.VCIUnit_t)StructureFunctions.Create(d.Data, typeof(Model.VCIUnit_t)), "", ref this.wheelSpeedInputs[1]);
                            this.UpdateImuWheelSpeed((VciChannel)wheelSpeedInputs[1], ref this._model.eeprom.imu_WheelSpeed2);
                            break;

                        case 0x1949:
                            var u = default(Union);

                            // Each 4-byte group is loaded into the union least significant byte
                            // first and read back as a float: bytes 0-3, 4-7 and 8-11. A block
                            // shorter than 12 bytes throws.
                            for (int i = 0; i < 3; i++)
                            {
                                u.b0_LSB = d.Data[i * 4];
                                u.b1 = d.Data[i * 4 + 1];
                                u.b2 = d.Data[i * 4 + 2];
                                u.b3_MSB = d.Data[i * 4 + 3];

                                switch (i)
                                {
                                    case 0:
                                        this._model.eeprom.LeverArmImuToWheelY = u.data;
                                        break;

                                    case 1:
                                        this._model.eeprom.LeverArmImuToWheelX = u.data;
                                        break;

                                    case 2:
                                        this._model.eeprom.LeverArmImuToWheelZ = u.data;
                                        break;
                                }
                            }

                            // The offset object is updated to the new values in X, Y, Z order.
                            this.AntennaToWheelSpeedOffset.SetOffsetValue(this._model.eeprom.LeverArmImuToWheelX, this._model.eeprom.LeverArmImuToWheelY, this._model.eeprom.LeverArmImuToWheelZ);
                            break;
                    }
                }
            });
        }

        public override bool SetTestValue(double value)
        {
            return Melmevo.VBox.Setup.OutputConfigure.SetFrequencyOutputDebugVelocity(this.Port, value);
        }

        // A configuration-file load runs synchronously on the calling thread. Otherwise GPS
        // optimisation is disabled and the setup runs on a background task, so its unit writes,
        // message boxes and the 500 ms wait do not block the caller.
        public override void SetupImuKalmanFilter(bool isImuInUse, bool fromRcf)
        {
            if (fromRcf)
            {
                this.SetupTheImuKalmanFilter(isImuInUse, fromRcf);
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    this.Gps.Optimisation = GpsOptimisation.Disabled;
                    this.SetupTheImuKalmanFilter(isImuInUse, fromRcf);
                });
            }
        }

        // Sets IsBusy and hides every filter output before writing the new-filter flag to the
        // unit. After a rescan, the filter outputs are turned back on when the IMU is used and the
        // user agrees; otherwise the eeprom is reloaded. When fromRcf is true, most paths leave
        // IsBusy set.
        private void SetupTheImuKalmanFilter(bool isImuInUse, bool fromRcf)
        {
            this.IsBusy = true;
            // The unlock call's inverted result is kept and passed to every
            // UpdateNewCanInformation call below.
            var canExtIdSupported = !this.Port.Unlock_StandardProtocol(false);
            // Frame 0x323 is switched off when it can be, and all unit type 0x62 module channels
            // stop being sent or logged, so only the outputs re-enabled later stay on.
            foreach (var channel in this.vBoxCan.Output.Where(c => c.DefaultIdentifier == 0x323))
            {
                if (channel.IsInUseEnabled)
                {
                    channel.IsInUse = false;
                }
            }

            foreach (var module in this.canModules.Modules.Where(m => m.UnitType == 0x62))
            {
                foreach (var channel in module.Channels)
                {
                    channel.IsBeingSentOverSerial = false;
                    if (channel.IsLoggingEnabled)
                    {
                        channel.IsBeingLogged = false;
                    }
                }
            }

            // Pending CAN module changes are sent to the unit before the flag write, so the rescan
            // below sees them.
            if (this.CanModules.IsModified)
            {
                this.UpdateNewCanInformation(canExtIdSupported);
            }

            // The new-filter flag goes to address 0xDA. On success the original-eeprom copy is
            // updated so the write is not treated as an unsaved edit. On failure the user sees a
            // message and nothing else changes.
            if (this.Port.UploadToUnit_StandardProtocol(0xDA, new List<byte> { this._model.eeprom.NewImuKalmanRequired }))
            {
                this.SetOriginalEeprom(0xDA, new List<byte> { this._model.eeprom.NewImuKalmanRequired });

                this.ScanCanBus(false, false);

                // restoreValues becomes true when the IMU is on and either the call comes from a
                // file or the user answers Yes. When the IMU is off, the value is not read.
                var restoreValues = !isImuInUse;
                if (isImuInUse)
                {
                    if (fromRcf || this.ShowMessageBoxAlwaysOnTop(BaseModulesResources.EnableImuKalmanFilterChannels + Environment.NewLine + BaseModulesResources.VciWarning,
                        BaseModulesResources.Information,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question,
                        MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        restoreValues = true;
                    }

                    if (restoreValues)
                    {
                        var cantSetLogRates = false;
                        // Frame 0x323 is switched back on only for interactive calls; a file load
                        // keeps its own setting. A 0x323 frame that cannot be enabled marks the
                        // log rates as not settable.
                        foreach (var can in this.vBoxCan.Output.Where(can => can.DefaultIdentifier == 0x323))
                        {
                            if (can.IsInUseEnabled)
                            {
                                if (!fromRcf)
                                {
                                    can.IsInUse = true;
                                }
                            }
                            else
                            {
                                cantSetLogRates = true;
                            }
                        }

                        // Module channels that may be logged are turned on. A channel that may not
                        // be logged and is not already logged marks the log rates as not settable.
                        if (!cantSetLogRates)
                        {
                            foreach (var module in this.CanModules.Modules.Where(m => m.UnitType == 0x62))
                            {
                                foreach (var channel in module.Channels)
                                {
                                    if (channel.IsLoggingEnabled)
                                    {
                                        channel.IsBeingLogged = true;
                                    }
                                    else
                                    {
                                        if (!channel.IsBeingLogged)
                                        {
                                            cantSetLogRates = true;
                                        }
                                    }
                                }
                            }
                        }

                        // If anything could not be enabled, the user is asked to choose channels
                        // after a short pause, pending module changes are sent and the eeprom is
                        // reloaded from the unit.
                        if (cantSetLogRates)
                        {
                            Thread.Sleep(500);
                            this.ShowMessageBoxAlwaysOnTop(
                                BaseModulesResources.UnableToLogAllChannels + Environment.NewLine
                                    + BaseModulesResources.LoggingExceedsMaximumThreshold + Environment.NewLine
                                    + BaseModulesResources.PleaseSelectRequiredChannelsToLog,
                                BaseModulesResources.Information,
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk,
                                MessageBoxResult.OK);

                            this.IsBusy = true;
                            if (this.CanModules.IsModified)
                            {
                                this.UpdateNewCanInformation(canExtIdSupported);
                            }

                            this.ReloadEeprom();
                            this.IsBusy = false;
                        }
                        else
                        {
                            this.IsBusy = true;

                            if (this.CanModules.IsModified)
                            {
                                this.UpdateNewCanInformation(canExtIdSupported);
                            }

                            // A file load leaves IsBusy set on success.
                            if (!fromRcf)
                            {
                                this.IsBusy = false;
                            }
                        }
                    }
                    else
                    {
                        // The user declined: module changes are sent and the eeprom is reloaded,
                        // undoing the hidden outputs from the unit's side.
                        this.IsBusy = true;
                        if (this.CanModules.IsModified)
                        {
                            this.UpdateNewCanInformation(canExtIdSupported);
                        }

                        this.ReloadEeprom();
                        if (!fromRcf)
                        {
                            this.IsBusy = false;
                        }
                    }
                }
                else
                {
                    // IMU switched off: module changes are sent, the unit is locked again and the
                    // eeprom is reloaded.
                    if (this.CanModules.IsModified)
                    {
                        this.UpdateNewCanInformation(canExtIdSupported);
                    }

                    this.Port.Lock_StandardProtocol();

                    this.ReloadEeprom();

                    if (!fromRcf)
                    {
                        this.IsBusy = false;
                    }
                }
            }
            else
            {
                this.ShowMessageBoxAlwaysOnTop(
                    "Failed to set IMU kalman filter",
                    BaseModulesResources.Information,
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk,
                    MessageBoxResult.OK);

                if (!fromRcf)
                {
                    this.IsBusy = false;
                }
            }
        }

        // Delegates to the static test mode helper with this unit's port.
        public override bool StartStopTestMode(bool startTest, bool stopGpsRequired)
        {
            return Melmevo.VBox.Setup.OutputConfigure.EnterTestMode(this.Port, startTest, this, stopGpsRequired);
        }

        // Writes two zero bytes at address 0x52.
        public void ClearDebugMode()
        {
            this.Port.UploadToUnit_StandardProtocol(0x52, new List<byte> { 0, 0 });
        }

        // Builds the ADAS object from the eeprom separation, target, smoothing and data-at-target
        // fields and the ADAS CAN outputs. Every edit rewrites eight ADAS eeprom fields through
        // refs.
        public Adas CreateAdas()
        {
            var adas = new Adas(
                this,
                this.CheckLogEnabledStatus,
                this._model.eeprom.VehicleSeperationMode,
                this._model.eeprom.AdasMultiTarget != 0,
                this._model.eeprom.AdasSmoothDistance,
                this._model.eeprom.AdasSmoothSpeedThreshold,
                this._model.eeprom.DataAtTarget != 0,
                0xDB,
                0x27C,
                0x1FF8,
                this.AdasCanOutput());

            adas.PropertyChanged += (s, e) =>
                {
                    adas.PropertyHasChanged(
                       ref this._model.eeprom.VehicleSeperationMode,
                       ref this._model.eeprom.AdasMultiTarget,
                       ref this._model.eeprom.LaneDepartureNumber,
                       ref this._model.eeprom.AdasSmoothingLevel,
                       ref this._model.eeprom.AdasAngleSmoothingLevel,
                       ref this._model.eeprom.AdasSmoothSpeedThreshold,
                       ref this._model.eeprom.AdasSmoothDistance,
                       ref this._model.eeprom.DataAtTarget,
                       e);

                    // A change of ADAS mode also sets roof-mount low-dynamics mode, on when the
                    // mode is not Off, but only if the filter exists, its roof-mount options
                    // support the mode and the IMU is in use.
                    if (string.Equals(e.PropertyName, nameof(Adas.CurrentAdasMode)) && this.kalmanFilter != null && this.kalmanFilter.RoofMountOptions != null && this.kalmanFilter.RoofMountOptions.SupportsAdasLowDynamicsMode && this.kalmanFilter.IsImuInUse)
                    {
                        this.kalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = adas.CurrentAdasMode != AdasMode.Off;
                    }
                };

            return adas;
        }

        private List<StandardCanOutputChannel> AdasCanOutput()
        {
            // The first eleven frames get empty channel lists, so they start with no named
            // signals.
            var outputs = new List<StandardCanOutputChannel>
            {
                new StandardCanOutputChannel(
                    this.UnitType,
                    this.Version,
                    (uint)DefaultAdasChannelsIdentifiers.FirstSet,
                    this._model.eeprom.CanOutputIdentifierA,
                    (this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable & 1) == 1,
                    this.IsVciCanUseEnabled,
                    CanBusType.BothSystems,
                    new ChannelNameAndLength[] {}),
            };

            // Handlers are attached to outputs[Count - 1] right after each Add, so each handler
            // belongs to the frame just appended.
            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierA, ref this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable, 0);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.SecondSet,
                this._model.eeprom.CanOutputIdentifierB,
                (this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable & 2) == 2,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierB, ref this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable, 1);
            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.ThirdSet,
                this._model.eeprom.CanOutputIdentifierC,
                (this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable & 4) == 4,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierC, ref this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable, 2);
            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.FourthSet,
                this._model.eeprom.CanOutputIdentifierD,
                (this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable & 8) == 8,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierD, ref this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable, 3);
            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.FifthSet,
                this._model.eeprom.CanOutputIdentifierE,
                (this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable & 0x10) == 0x10,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierE, ref this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable, 4);
            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.SixthSet,
                this._model.eeprom.CanOutputIdentifierF,
                (this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable & 0x20) == 0x20,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierF, ref this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable, 5);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.SeventhSet,
                this._model.eeprom.CanOutputIdentifierG,
                (this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable & 0x40) == 0x40,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierG, ref this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable, 6);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.EighthSet,
                this._model.eeprom.CanOutputIdentifierH,
                (this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable & 128) == 128,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierH, ref this._model.eeprom.CanOutputIdentifierAToIdentifierHEnable, 7);

            // The bit index in each handler must equal the mask used at construction: here mask 1
            // is bit 0, and the next frame's mask 8 is bit 3.
            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.NinthSet,
                this._model.eeprom.CanOutputIdentifierI,
                (this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable & 1) == 1,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierI, ref this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable, 0);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.TenthSet,
                this._model.eeprom.CanOutputIdentifierL,
                (this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable & 8) == 8,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierL, ref this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable, 3);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.EleventhSet,
                this._model.eeprom.CanOutputIdentifierM,
                (this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable & 0x10) == 0x10,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new ChannelNameAndLength[] { }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierM, ref this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable, 4);

            // From the twelfth set onward every frame lists its signals, each adding up to 64
            // bits; for example 32 + 8 + 24 for the first target data frame.
            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.TwelfthSet,
                this._model.eeprom.CanOutputIdentifierN,
                (this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable & 0x20) == 0x20,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Range_tg2, 32, S.Range_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.RelSpd_tg2_kmh, 32, S.RelSpd_tg2_kmh) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierN, ref this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable, 5);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.ThirteenthSet,
                this._model.eeprom.CanOutputIdentifierO,
                (this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable & 0x40) == 0x40,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRsv_tg2, 32, S.LngRsv_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRsv_tg2_metres, 32, S.LatRsv_tg2_metres) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierO, ref this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable, 6);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.FourteenthSet,
                this._model.eeprom.CanOutputIdentifierP,
                (this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable & 0x80) == 0x80,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngSsv_tg2_kmh, 32, S.LngSsv_tg2_kmh), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatSsv_tg2_kmh, 32, S.LatSsv_tg2_kmh) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierP, ref this._model.eeprom.CanOutputIdentifierIToIdentifierPEnable, 7);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.FirstTargetData,
                this._model.eeprom.CanOutputIdentifierQ,
                (this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable & 1) == 1,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle_tg2, 32, S.Angle_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg2, 8, S.Status_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LkTime_tg2, 24, S.LkTime_tg2) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierQ, ref this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable, 0);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.SecondTargetData,
                this._model.eeprom.CanOutputIdentifierR,
                (this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable & 2) == 2,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRtg_tg2, 32, S.LatRtg_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRtg_tg2, 32, S.LngRtg_tg2) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierR, ref this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable, 1);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.ThirdTargetData,
                this._model.eeprom.CanOutputIdentifierS,
                (this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable & 4) == 4,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.T2Csv_tg2, 32, S.T2Csv_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_sv, 8, S.Status_sv), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 8, VBoxCanResources.Unused), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Yawdif_tg2, 16, S.Yawdiff_tg2) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierS, ref this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable, 2);
            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.FourthTargetData,
                this._model.eeprom.CanOutputIdentifierT,
                (this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable & 8) == 8,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Spd_tg2_kmh, 32, S.Spd_tg2_kmh), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.T2C2sv_tg2, 32, S.T2C2sv_tg2) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierT, ref this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable, 3);
            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.FifthTargetData,
                this._model.eeprom.CanOutputIdentifierU,
                (this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable & 0x10) == 0x10,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatRref_tg2, 32, S.LatRref_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Accel_tg2, 32, S.Accel_tg2) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierU, ref this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable, 4);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.SixthTargetData,
                this._model.eeprom.CanOutputIdentifierV,
                (this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable & 0x20) == 0x20,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.SepTim_tg2, 32, S.SepTim_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.T2Ctg_tg2, 32, S.T2Ctg_tg2) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierV, ref this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable, 5);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.SeventhTargetData,
                this._model.eeprom.CanOutputIdentifierW,
                (this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable & 0x40) == 0x40,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LatDif_tg2, 32, S.Latdiff_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngDif_tg2, 32, S.Lngdiff_tg2) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierW, ref this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable, 6);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.EighthTargetData,
                this._model.eeprom.CanOutputIdentifierX,
                (this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable & 0x80) == 0x80,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                this.Version.CompareTo(new Version(2, 3)) == -1 ? new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.YawRat_tg2, 32, S.YawRat_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, VBoxCanResources.Unused) } : new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.YawRat_tg2, 32, S.YawRat_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, VBoxCanResources.Unused) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierX, ref this._model.eeprom.CanOutputIdentifierQToIdentifierXEnable, 7);

            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.SecondTargetDataLatRangeLngRange,
                this._model.eeprom.CanOutputIdentifierB1,
                (this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable & 8) == 8,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRreftg1, 32, S.LngRreftg1), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, VBoxCanResources.Unused) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierB1, ref this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable, 3);
            outputs.Add(new StandardCanOutputChannel(
                this.UnitType,
                this.Version,
                (uint)DefaultAdasChannelsIdentifiers.ThirdTargetDataLatRangeLngRange,
                this._model.eeprom.CanOutputIdentifierC1,
                (this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable & 0x10) == 0x10,
                this.IsVciCanUseEnabled,
                CanBusType.BothSystems,
                new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LngRreftg2, 32, S.LngRreftg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 32, VBoxCanResources.Unused) }));

            outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierC1, ref this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable, 4);

            // Target-three frames D1 and E1 exist only from the three-target firmware threshold;
            // they use bits 5 and 6 of the shared enable byte.
            if (this.Version.CompareTo(BaseModule.AdasThreeTargetModeAvailable) != -1)
            {
                outputs.Add(new StandardCanOutputChannel(
                    this.UnitType,
                    this.Version,
                    (uint)DefaultAdasChannelsIdentifiers.TargetThreeData,
                    this._model.eeprom.CanOutputIdentifierD1,
                    (this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable & 32) == 32,
                    this.IsVciCanUseEnabled,
                    CanBusType.BothSystems,
                    new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Angle_tg2, 32, S.Angle_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Status_tg2, 8, S.Status_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LkTime_tg2, 24, S.LkTime_tg2) }));

                outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierD1, ref this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable, 5);

                outputs.Add(new StandardCanOutputChannel(
                    this.UnitType,
                    this.Version,
                    (uint)DefaultAdasChannelsIdentifiers.TargetThreeDataLatRangeLngRange,
                    this._model.eeprom.CanOutputIdentifierE1,
                    (this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable & 0x40) == 0x40,
                    this.IsVciCanUseEnabled,
                    CanBusType.BothSystems,
                    new[] { new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LnRtg1_tg2, 32, S.LnRtg1_tg2), new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.LaRtg1_tg2, 32, S.LaRtg1_tg2) }));

                outputs[outputs.Count - 1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierE1, ref this._model.eeprom.CanOutputIdentifierYToIdentifierF1Enable, 6);
            }

            return outputs;
        }

        // Returns the external voltage string exactly as the port reports it.
        public void GetBatteryVoltages(out string externalVoltage)
        {
            externalVoltage = this.Port.GetExternalVoltage();
        }

        public string GetBluetoothFirmware()
        {
            return this.Port.GetBluetoothFirmware();
        }

        public string GetFrontPanelHardwareRevision()
        {
            return this.Port.GetFrontPanelHardware();
        }

        // Revision strings are requested for this unit type.
        public List<string> GetRevisions()
        {
            return this.Port.GetRevisions(this.UnitType);
        }

        // After a GPS cold start, re-reads the GPS settings the unit may have changed (DGPS mode,
        // optimisation level, DGPS baud rate, elevation mask, slip angle option and antenna
        // separation) into the view model. Each value is also recorded in the original-eeprom copy
        // so it does not count as a user edit. IsBusy is held for the whole readback.
        public override void OnAfterGpsColdStart()
        {
            base.OnAfterGpsColdStart();

            Union u = new Union();

            this.IsBusy = true;
            var data = new List<byte>();

            // The post-decrement test lets the first read run at most three times while it returns
            // nothing; the later reads are tried once each.
            var retriesRemaining = 3;
            while (retriesRemaining-- > 0 && data.Count == 0)
            {
                data = this.Port.DownloadFromUnit_StandardProtocol(0x1FB, 1, false);
            }

            if (data.Count == 1)
            {
                // An undefined DGPS mode byte falls back to Internal; the original copy gets the
                // model's DgpsMode field, which the Gps handler updates from this assignment.
                this.Gps.Dgps.Mode = Enum.IsDefined(typeof(DgpsMode), (int)data[0]) ? (DgpsMode)data[0] : DgpsMode.Internal;
                this.SetOriginalEeprom(0x1FB, new List<byte> { (byte)this._model.eeprom.DgpsMode });
            }

            data = this.Port.DownloadFromUnit_StandardProtocol(0x1C2, 1, false);
            if (data.Count == 1)
            {
                this.Gps.SetOptimisatomLevel(data[0]);
                this.SetOriginalEeprom(0x1C2, new List<byte> { this._model.eeprom.SmiLevel });
            }

            // The four bytes go into the union least significant first and are read as an integer.
            // A value with no DgpsBaudRate member becomes 115200, and the stored bytes are rebuilt
            // from the chosen rate so the original copy holds a valid value.
            data = this.Port.DownloadFromUnit_StandardProtocol(0x1FD, 4, false);
            if (data.Count == 4)
            {
                u = new Union { b0_LSB = data[0], b1 = data[1], b2 = data[2], b3_MSB = data[3] };
                this.Gps.Dgps.BaudRate = (DgpsBaudRate)(Enum.IsDefined(typeof(DgpsBaudRate), u.temp) ? u.temp : (int)DgpsBaudRate.Baud115200);
                u.temp = (int)this.gps.Dgps.BaudRate;
                this.SetOriginalEeprom(0x1FD, new List<byte> { u.b0_LSB, u.b1, u.b2, u.b3_MSB });
            }

            // The elevation mask is read only on firmware where ElevationMask is not null, which
            // is 1.6 or newer.
            if (this.ElevationMask != null)
            {
                data = this.Port.DownloadFromUnit_StandardProtocol(0x1F9, 2, false);
                if (data.Count == 2)
                {
                    // Two bytes, low first. Example: [0x0F, 0x00] gives 15.
                    var em = (ushort)(data[1] << 8);
                    this.ElevationMask = (ushort)(em | data[0]);
                    this.SetOriginalEeprom(0x1F9, new List<byte> { data[0], data[1] });
                }
            }

            // Slip angle and antenna separation exist only when the GPS engine supports internal
            // slip angle. Setting IsInternalSlipAngleEnabled also reshapes the slip CAN frames
            // through the Gps handler.
            if (this.Gps.SupportsInternalSlipAngle)
            {
                data = this.Port.DownloadFromUnit_StandardProtocol(0x282, 1, false);
                if (data.Count == 1)
                {
                    this.Gps.IsInternalSlipAngleEnabled = data[0] != 0;
                    this.SetOriginalEeprom(0x282, new List<byte> { data[0] });
                }

                data = this.Port.DownloadFromUnit_StandardProtocol(0x4CE, 4, false);
                if (data.Count == 4)
                {
                    u = new Union { b0_LSB = data[0], b1 = data[1], b2 = data[2], b3_MSB = data[3] };
                    this.AntennaSeparation = u.data;
                    this.SetOriginalEeprom(0x4CE, new List<byte> { data[0], data[1], data[2], data[3] });
                }
            }

            this.IsBusy = false;
        }

        // Replaces the model only; objects already built keep reading the eeprom arrays they were
        // given.
        public override void ReCreateModel(IEnumerable<byte> data)
        {
            this._model = new Model(data.ToArray());
        }

        // Builds the model from the first eeprom download. On 8 KB firmware, when the data is
        // exactly the unit's listed eeprom size, it downloads the bytes past 4096 and rebuilds the
        // model from the joined data. It also stores the CAN module configuration for the later
        // channel mapping and keeps the first data seen as the original eeprom.
        protected override void CreateModel(byte[] data)
        {
            this._model = new Model(data);
            this.InitialConfiguration = this._model.eeprom.CanModuleConfiguration;

            // EEPROM increased to 8k
            if (this.Version.CompareTo(BaseModule.Vb3i8KEeprom) != -1)
            {
                foreach (var m in Modules.List.Where(m => m.UnitType == this.UnitType))
                {
                    // Every module definition whose unit type matches and whose listed size equals
                    // the data length triggers the extra download.
                    if (data.Length == m.SizeOfEeprom)
                    {
                        // read the rest of the EEPROM
                        var remainingBytes = this.GetEepromSize() - 4096;
                        // The remaining byte count is the marshalled structure size minus 4096.
                        // Example: an 8192-byte structure requests 4096 more bytes starting at
                        // offset 4096.
                        var remainingEepromData = this.Port.DownloadEEPROM(ProtocolTypes.Standard, 4096, remainingBytes);
                        // A short download leaves the 4096-byte model in place.
                        if (remainingEepromData.Count == remainingBytes)
                        {
                            remainingEepromData.InsertRange(0, data);
                            data = remainingEepromData.ToArray();
                            this._model = new Model(data);
                        }
                    }
                }
            }

            // The original copy is only created once, from the joined data when the extra download
            // succeeded.
            if (this.IsOriginalEepromNull)
            {
                this.CreateCopyOfOriginalEeprom(data);
            }
        }

        // Returns true only when the user answers Yes.
        protected override bool ExecuteDeleteCanSettings()
        {
            return this.ShowMessageBoxAlwaysOnTop(VBox3iResources.DeleteCanSettingsDescription,
                BaseModulesResources.Confirmation,
                MessageBoxButton.YesNo,
                MessageBoxImage.Question,
                MessageBoxResult.Yes) == MessageBoxResult.Yes;
        }

        // A file name that is not a string or does not exist is passed to Load as null.
        protected override void ExecuteLoadSettings(object param)
        {
            var loadedConfig = new RcfFile();
            var fileName = param as string;
            loadedConfig.Load(this, fileName != null && File.Exists(fileName) ? fileName : null);
        }

        // A successful save adds the file to the recent list as an open action.
        protected override void OnSettingsSaved(RcfFileEventArgs args)
        {
            base.OnSettingsSaved(args);
            if (args.Status == RcfFileStatus.Ok)
            {
                Messenger.Default.Send(new UpdateRecentFileListMessage(args.TheFile.FullName, true, RecentFileAction.Open));
            }
        }

        // Open loads the file only when it exists and the load command can run; otherwise a
        // file-not-found message is shown. Remove forwards a removal request to the recent-file
        // list.
        private void RecentConfigFile(RecentFileActionMessage param)
        {
            switch (param.Action)
            {
                case RecentFileAction.Open:
                    if (File.Exists(param.File.FileName) && this.LoadSettings.CanExecute(null))
                    {
                        this.LoadSettings.Execute(param.File.FileName);
                    }
                    else
                    {
                        MessageBox.Show(BaseModulesResources.FileNotFound + Environment.NewLine + "(" + param.File.FileName + ")");
                    }

                    break;

                case RecentFileAction.Remove:
                    Messenger.Default.Send(new UpdateRecentFileListMessage(param.File.FileName, false, RecentFileAction.Remove));
                    break;
            }
        }

        // Firmware older than the 8 KB threshold sends no more than the first 4096 bytes of the
        // structure.
        public override List<byte> GetEepromDataAsByteList()
        {
            var data = this._model.eeprom.StructureToByteArray().ToList();
            if (this.Version.CompareTo(BaseModule.Vb3i8KEeprom) == -1)
            {
                if (data.Count > 4096)
                {
                    data.RemoveRange(4096, data.Count - 4096);
                }
            }

            return data;
        }

        // The marshalled size of the whole eeprom structure, which is the 8 KB layout even on
        // older units.
        protected override int GetEepromSize()
        {
            return Marshal.SizeOf(this._model.eeprom);
        }

        // Checks the data length: exactly 4096 bytes before the 8 KB threshold, at least the
        // structure size from it. Then it overwrites three byte ranges with the values currently
        // on the unit, so writing data back leaves them unchanged.
        protected override void SetEepromSpecialCode(List<byte> data, bool unlockRequired)
        {
            if (this.Version.CompareTo(BaseModule.Vb3i8KEeprom) == -1)
            {
                if (data.Count != 4096)
                {
                    throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
                }
            }
            else
            {
                if (data.Count < this.GetEepromSize())
                {
                    throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
                }
            }

            // 65 bytes are read from address 1 and copied to data[1] onward. If the unit returns
            // fewer bytes, only those are copied.
            var specialCode = this.Port.DownloadFromUnit_StandardProtocol(1, 65, true, unlockRequired);

            for (int index = 0; index < specialCode.Count; index++)
            {
                data[1 + index] = specialCode[index];
            }

            // These also get changed
            specialCode = this.Port.DownloadFromUnit_StandardProtocol(0x02C5, 4, true, unlockRequired);

            for (int index = 0; index < specialCode.Count; index++)
            {
                data[0x02C5 + index] = specialCode[index];
            }

            // Four bytes at 0x4FB are copied to the same offsets in data, the same way as the
            // range at 0x2C5.
            specialCode = this.Port.DownloadFromUnit_StandardProtocol(0x4FB, 4, true, unlockRequired);

            for (int index = 0; index < specialCode.Count; index++)
            {
                data[0x04FB + index] = specialCode[index];
            }
        }

        // An input counts as configured, and can be cleared, when its identifier is neither 0 nor
        // -1; anything that is not a VciChannel returns false.
        private bool CanClearWheelSpeedInput(object param)
        {
            var canExecute = false;

            var channel = param as VciChannel;
            if (channel != null)
            {
                canExecute = channel.Identifier != 0 && channel.Identifier != -1;
            }

            return canExecute;
        }

        // Termination changes are stored directly. Baud rate changes set the bus-timing bytes from
        // a fixed table and broadcast the hub through the messenger, as serial number changes do.
        private void CanHubPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var sendMessage = false;

            switch (e.PropertyName)
            {
                case nameof(CanHub.ActiveTermination):
                    this._model.eeprom.CanActiveTermination = (byte)((CanHub)sender).ActiveTermination;
                    break;

                // The second timing byte defaults to 0x32 and only 1000 kbit/s replaces both
                // bytes. A rate outside the four cases keeps the old first byte and still gets
                // 0x32.
                case nameof(CanHub.BaudRateIn):
                    sendMessage = true;
                    this._model.eeprom.CanBtr1 = 0x32;
                    switch (((CanHub)sender).CanIn.BaudRate)
                    {
                        case DefaultBaudRate.Baud125: this._model.eeprom.CanBtr0 = 135; break;
                        case DefaultBaudRate.Baud250: this._model.eeprom.CanBtr0 = 131; break;
                        case DefaultBaudRate.Baud500: this._model.eeprom.CanBtr0 = 129; break;
                        case DefaultBaudRate.Baud1000:
                            this._model.eeprom.CanBtr0 = 0x40;
                            this._model.eeprom.CanBtr1 = 0x14;
                            break;
                    }
                    break;

                case nameof(CanHub.BaudRateOut):
                    sendMessage = true;
                    this._model.eeprom.VciVehicleCanBtr1 = 0x32;
                    switch (((CanHub)sender).CanOut.BaudRate)
                    {
                        case DefaultBaudRate.Baud125: this._model.eeprom.VciVehicleCanBtr0 = 135; break;
                        case DefaultBaudRate.Baud250: this._model.eeprom.VciVehicleCanBtr0 = 131; break;
                        case DefaultBaudRate.Baud500: this._model.eeprom.VciVehicleCanBtr0 = 129; break;
                        case DefaultBaudRate.Baud1000:
                            this._model.eeprom.VciVehicleCanBtr0 = 0x40;
                            this._model.eeprom.VciVehicleCanBtr1 = 0x14;
                            break;
                    }
                    break;

                case nameof(CanHub.SerialNumber):
                    sendMessage = true;
                    break;
            }

            if (sendMessage)
            {
                Messenger.Default.Send<CanHub>(this.CanHub);
            }
        }

        private void RobotModePropertyHasChanged(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(this.robotSetup.Mode):
                    break;
            }
        }

        private bool CanSaveCanOutputToDbc(object param)
        {
            var canExecute = false;
            
            if (!this.IsBusy)
            {
                var type = param as string;
                if (!string.IsNullOrEmpty(type))
                {
                    if (string.Equals("Melmevo", type))
                    {
                        // The command is allowed only when not busy and the chosen bus has at
                        // least one signal. "Melmevo" selects the SL bus and "Vci" selects the
                        // vehicle bus.
                        canExecute = this.GetCanOutput(CanBusType.SL).Count > 0;
                    }
                    else if (string.Equals("Vci", type))
                    {
                        canExecute = this.GetCanOutput(CanBusType.Vehicle).Count > 0;
                    }
                }
            }

            return canExecute;
        }

        // Creates the wheel speed database with the wheel speed channel filter, the clear command,
        // the wheel lever-arm offset and the two wheel speed inputs, and wires each to the eeprom.
        // Called from the constructor only when firmware supports wheel speed input.
        private void CreateWheelSpeed()
        {
            this.WheelSpeedVehicleDataBase = new VehicleEcuDataBase(false, SpeedSensorModule.WheelSpeedChannelFilter, ObdUnitTypes.Chassis);
            // The database source is copied back to the main vehicle database, closing the two-way
            // link set up in the constructor.
            this.WheelSpeedVehicleDataBase.PropertyChanged += (s, e) =>
            {
                if (string.Equals(e.PropertyName, nameof(VehicleDataBase.Source)))
                {
                    VehicleDataBase.Source = WheelSpeedVehicleDataBase.Source;
                    RaisePropertyChanged(nameof(CanDataBase));
                }
            };

            this.ClearWheelSpeedInput = new Melmevo.Core.Win.MelmevoCommand(this.ExecuteClearWheelSpeedInput, this.CanClearWheelSpeedInput);

            // Offsets are passed in Y, X, Z order, while UpdateLeverArmImuToWheelOffset writes
            // ahead-behind to X and right-left to Y.
            this.gpsAntennaToWheelSpeedOffset = new ImuLeverArmOffsets(this._model.eeprom.LeverArmImuToWheelY, this._model.eeprom.LeverArmImuToWheelX, this._model.eeprom.LeverArmImuToWheelZ,
                true, true, true);

            this.gpsAntennaToWheelSpeedOffset.PropertyChanged += (s, e) =>
            {
                this.UpdateLeverArmImuToWheelOffset();
            };

            // Each slot is null before CreateWheelSpeedInputs, which creates the channel because
            // the slot is null and then decodes the eeprom structure into it.
            this.wheelSpeedInputs = new CanModuleChannel[2];
            this.CreateWheelSpeedInputs(this._model.eeprom.imu_WheelSpeed1, "WheelSpd 1", ref this.wheelSpeedInputs[0]);
            this.CreateWheelSpeedInputs(this._model.eeprom.imu_WheelSpeed2, "WheelSpd 2", ref this.wheelSpeedInputs[1]);

            for (int i = 0; i < this.wheelSpeedInputs.Length; i++)
            {
                this.wheelSpeedInputs[i].PropertyChanged += this.WheelSpeedInput_PropertyChanged;
            }
        }

        private void SetUseWheelSpeed(CanModuleChannel[] wheelSpeedInputs, bool imuInUse)
        {
            this.RaisePropertyChangedOnUI(nameof(this.WheelSpeedsEnabledButNotConfigured));
        }

        // Encodes a wheel speed input into the eeprom structure. The identifier, scale and offset
        // are byte-swapped, DLC bit 7 marks an extended identifier, RequestDirection carries one
        // format flag plus bit 0 for encryption and bit 7 for Motorola order, and Intel start bits
        // are renumbered. CreateWheelSpeedInputs decodes the same layout.
        private void UpdateImuWheelSpeed(VciChannel wheelSpeed, ref Model.VCIUnit_t imu_WheelSpeed)
        {
            imu_WheelSpeed.RequestID = (uint)wheelSpeed.Identifier.ByteSwap();
            imu_WheelSpeed.DLC = wheelSpeed.DataLengthCode;

            if (wheelSpeed.IsExtended)
            {
                imu_WheelSpeed.DLC |= 0x80;
            }

            // The checks run in order and each one that matches overwrites the previous one, so
            // exactly one format flag is set: 0x40, 0x20, 0x10 or 8, or none for Integer.
            imu_WheelSpeed.RequestDirection = 0;
            if (wheelSpeed.DataFormat == DataFormat.Motorola)
            {
                imu_WheelSpeed.RequestDirection = 0x40;
            }

            if (wheelSpeed.DataFormat == DataFormat.Unsigned)
            {
                imu_WheelSpeed.RequestDirection = 0x20;
            }

            if (wheelSpeed.DataFormat == DataFormat.Signed)
            {
                imu_WheelSpeed.RequestDirection = 0x10;
            }

            if (wheelSpeed.DataFormat == DataFormat.RawHex)
            {
                imu_WheelSpeed.RequestDirection = 8;
            }

            if (wheelSpeed.IsEncrypted)
            {
                imu_WheelSpeed.RequestDirection |= 1;
            }

            imu_WheelSpeed.RequestPositionStart = wheelSpeed.StartBit;
            imu_WheelSpeed.RequestLength = wheelSpeed.Length;
            imu_WheelSpeed.Scale = (System.Convert.ToSingle(((CanModuleChannel)wheelSpeed).Scale)).ByteSwap();
            imu_WheelSpeed.Offset = (System.Convert.ToSingle(((CanModuleChannel)wheelSpeed).Offset)).ByteSwap();
            // For Intel order the byte index of the start bit is mirrored while the bit within the
            // byte stays the same: adjust = (63 − s) / 8 × 16 − 56 + s. Examples: 0 → 56, 8 → 48,
            // 56 → 0, 60 → 4.
            if (wheelSpeed.ByteOrder == ByteOrder.Intel)
            {
                var adjust = (int)wheelSpeed.StartBit;
                adjust = (63 - adjust) / 8;
                adjust *= 8 * 2;
                adjust -= 8 * 7;
                adjust += wheelSpeed.StartBit;
                imu_WheelSpeed.RequestPositionStart = (byte)adjust;
            }
            else
            {
                // Motorola order keeps the start bit as entered and sets bit 7 of
                // RequestDirection.
                imu_WheelSpeed.RequestDirection |= 0x80;
            }
        }

        // Decodes an eeprom wheel speed structure into the referenced channel, creating the
        // channel first if the slot is null. It reverses UpdateImuWheelSpeed: byte-swapped
        // identifier, scale and offset, DLC and extended bit, byte order from bit 7, mirrored
        // Intel start bit and one format flag.
        private void CreateWheelSpeedInputs(Model.VCIUnit_t wheelSpeed, string name, ref CanModuleChannel wheelSpeedInput)
        {
            if (wheelSpeedInput == null)
            {
                wheelSpeedInput = new VciChannel(0, c => false)
                {
                    Name = name,
                    IsLiveDataSupported = false,
                    CanEditName = false,
                    CanEditUnits = true,
                    CanEditScale = true,
                    CanEditOffset = true,
                    SupportsMinMax = false,
                };
            }

            // 536870911 is 2^29 − 1, the largest 29-bit value; a swapped identifier above it falls
            // back to the stored value without swapping.
            var id = (int)wheelSpeed.RequestID.ByteSwap();
            if (id > 536870911)
            {
                id = Convert.ToInt32(wheelSpeed.RequestID);
            }

            ((VciChannel)wheelSpeedInput).Identifier = id;
            ((VciChannel)wheelSpeedInput).SetSupportsDataLengthCode(true);
            ((VciChannel)wheelSpeedInput).IsExtended = (wheelSpeed.DLC & 0x80) == 0x80;
            ((VciChannel)wheelSpeedInput).DataLengthCode = (byte)(wheelSpeed.DLC & 0x7F);
            ((VciChannel)wheelSpeedInput).Length = wheelSpeed.RequestLength;
            ((VciChannel)wheelSpeedInput).ByteOrder = (wheelSpeed.RequestDirection & 0x80) == 0x80 ? ByteOrder.Motorola : ByteOrder.Intel;

            int startBit = wheelSpeed.RequestPositionStart;
            if (((VciChannel)wheelSpeedInput).ByteOrder == ByteOrder.Intel)
            {
                // The inverse of the encoder's mirroring: 56 − (s / 8) × 16 + s. Examples: 56 → 0,
                // 0 → 56, 48 → 8, 4 → 60.
                startBit = (56 - (startBit / 8 * 8 * 2)) + wheelSpeed.RequestPositionStart;
            }

            ((VciChannel)wheelSpeedInput).StartBit = (byte)startBit;

            // If the swapped scale or offset cannot be assigned and an OverflowException is
            // thrown, the stored values are used without swapping.
            try
            {
                ((CanModuleChannel)(VciChannel)wheelSpeedInput).Scale = wheelSpeed.Scale.ByteSwap();
                ((CanModuleChannel)(VciChannel)wheelSpeedInput).Offset = wheelSpeed.Offset.ByteSwap();
            }
            catch (OverflowException)
            {
                ((CanModuleChannel)(VciChannel)wheelSpeedInput).Scale = wheelSpeed.Scale;
                ((CanModuleChannel)(VciChannel)wheelSpeedInput).Offset = wheelSpeed.Offset;
            }

            // Flags are tested in order 8, 0x10, 0x20, 0x40; the first one set decides the format,
            // and no flag gives Integer.
            if ((wheelSpeed.RequestDirection & 8) == 8)
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.RawHex;
            }
            else if ((wheelSpeed.RequestDirection & 0x10) == 0x10)
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.Signed;
            }
            else if ((wheelSpeed.RequestDirection & 0x20) == 0x20)
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.Unsigned;
            }
            else if ((wheelSpeed.RequestDirection & 0x40) == 0x40)
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.Motorola;
            }
            else
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.Integer;
            }

            ((VciChannel)wheelSpeedInput).IsEncrypted = (wheelSpeed.RequestDirection & 1) == 1;
        }

        // Resets a wheel speed input to its blank state: identifier 0, length 1, start bit 0,
        // scale 1, offset 0, Integer format, DLC 8, not encrypted, standard identifier. Identifier
        // 0 makes CanClearWheelSpeedInput return false afterwards.
        private void ExecuteClearWheelSpeedInput(object param)
        {
            var channel = param as VciChannel;
            if (channel != null)
            {
                // The identifier passes through -1 before 0, so it changes even when it was
                // already 0.
                channel.Identifier = -1;
                channel.Identifier = 0;
                channel.Length = 1;
                channel.StartBit = 0;
                ((CanModuleChannel)channel).Scale = 1;
                ((CanModuleChannel)channel).Offset = 0;
                channel.DataFormat = DataFormat.Integer;
                channel.DataLengthCode = 8;
                channel.IsEncrypted = false;
                channel.IsExtended = false;
            }
        }

        // Collects the signals of the chosen bus and saves them asynchronously;
        // SaveCanOutputToDbcComplete reports the result. Unknown keys or an empty signal list save
        // nothing.
        private void ExecuteSaveCanOutputToDbc(object param)
        {
            var type = param as string;
            if (!string.IsNullOrEmpty(type))
            {
                Collection<CanFullSignal> dbc = null;
                if (string.Equals("Melmevo", type))
                {
                    dbc = this.GetCanOutput(CanBusType.SL);
                }
                else if (string.Equals("Vci", type))
                {
                    dbc = this.GetCanOutput(CanBusType.Vehicle);
                }

                if (dbc != null && dbc.Count > 0)
                {
                    Melmevo.FileRoutines.Win.CanDataBase.SaveToDbcAsync(dbc, this.SaveCanOutputToDbcComplete);
                }
            }
        }

        // The SL bus combines the standard frames, CAN module signals and analogue input signals.
        // The vehicle bus combines the standard frames, ADAS signals and pass-through signals.
        // Every signal is cloned so the export cannot change the live objects, and reading these
        // properties builds any object that does not exist yet.
        private Collection<CanFullSignal> GetCanOutput(CanBusType canBus)
        {
            var canOutput = new Collection<CanFullSignal>();

            switch (canBus)
            {
                case CanBusType.SL:
                    {
                        foreach (var channel in this.VBoxCan.GetCanSignals(canBus))
                        {
                            canOutput.Add((CanFullSignal)channel.Clone());
                        }

                        foreach (var channel in this.CanModules.GetCanSignals())
                        {
                            canOutput.Add((CanFullSignal)channel.Clone());
                        }

                        foreach (var channel in this.InternalAnalogueToDigital.GetCanSignals())
                        {
                            canOutput.Add((CanFullSignal)channel.Clone());
                        }
                    }
                    break;

                case CanBusType.Vehicle:
                    {
                        foreach (var channel in this.VBoxCan.GetCanSignals(canBus))
                        {
                            canOutput.Add((CanFullSignal)channel.Clone());
                        }

                        foreach (var channel in this.Adas.GetCanSignals())
                        {
                            canOutput.Add((CanFullSignal)channel.Clone());
                        }

                        foreach (var channel in this.CanPassThrough.GetCanSignals())
                        {
                            canOutput.Add((CanFullSignal)channel.Clone());
                        }
                    }
                    break;
            }

            return canOutput;
        }

        // First finds where CAN module channels begin in the available list. Each configuration
        // slot i then maps to (i + 32, i + 32) when its serial number is 0, or to (i + 32, j + 32
        // − offset) for the first available channel j with the same serial number and channel
        // index. Slots with no match get no entry.
        private List<Tuple<int, int>> GetChannelMapping(CanModuleConfigurationDefinition[] vboxConfiguration, ObservableCollection<AvailableChannel> availableChannels)
        {
            // If no CAN module channel is present the offset stays 0.
            var canModuleOffset = 0;
            for (var i = 0; i < availableChannels.Count; i++)
            {
                if (availableChannels[i].Channel is CanModuleChannel)
                {
                    canModuleOffset = i;
                    break;
                }
            }

            var channelMapping = new List<Tuple<int, int>>();
            for (var i = 0; i < vboxConfiguration.Length; i++)
            {
                if (vboxConfiguration[i].SerialNumber == 0)
                {
                    channelMapping.Add(new Tuple<int, int>(i + 32, i + 32));
                }
                else
                {
                    // Example: CAN module channels start at index 10 and slot 2 matches entry 13,
                    // giving the pair (34, 35).
                    for (var j = 0; j < availableChannels.Count; j++)
                    {
                        if (availableChannels[j].SerialNumber == vboxConfiguration[i].SerialNumber)
                        {
                            var m = availableChannels[j].Channel as CanModuleChannel;
                            if (m != null && vboxConfiguration[i].ChannelNumber == m.ChannelIndex)
                            {
                                channelMapping.Add(new Tuple<int, int>(i + 32, j + 32 - canModuleOffset));
                                break;
                            }
                        }
                    }
                }
            }

            return channelMapping;
        }

        // The confirmation is sent only when a file name came back and the file exists.
        private void SaveCanOutputToDbcComplete(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                Messenger.Default.Send(new InformationMessage(VBox3iResources.CanOutputsSaved + Environment.NewLine + fileName, BaseModulesResources.Information), "SlidingInformationMessage");
            }
        }

        // Ahead-behind edits write the signed value to the matching longitudinal eeprom range, and
        // right-left edits to the lateral range. The sender is matched by reference against the
        // five offset fields, and its point in DualAntennaSlipOffsets is refreshed. Other property
        // names change nothing.
        private void SlipOffsetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ImuLeverArmOffsets.AheadBehind):
                case nameof(ImuLeverArmOffsets.AheadBehindValue):
                    if (sender == this.centreOfGravitySlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaCoGOffsetLngRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedAheadBehindValue);
                        this.DualAntennaSlipOffsets[0] = new AdasPoint(centreOfGravitySlipOffset.XYPosition.X, centreOfGravitySlipOffset.XYPosition.Y);
                    }

                    if (sender == this.frontLeftSlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaFrontLeftOffsetLngRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedAheadBehindValue);
                        this.DualAntennaSlipOffsets[1] = new AdasPoint(frontLeftSlipOffset.XYPosition.X, frontLeftSlipOffset.XYPosition.Y);
                    }

                    if (sender == this.frontRightSlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaFrontRightOffsetLngRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedAheadBehindValue);
                        this.DualAntennaSlipOffsets[2] = new AdasPoint(frontRightSlipOffset.XYPosition.X, frontRightSlipOffset.XYPosition.Y);
                    }

                    if (sender == this.rearLeftSlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaRearLeftOffsetLngRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedAheadBehindValue);
                        this.DualAntennaSlipOffsets[3] = new AdasPoint(rearLeftSlipOffset.XYPosition.X, rearLeftSlipOffset.XYPosition.Y);
                    }

                    if (sender == this.rearRightSlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaRearRightOffsetLngRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedAheadBehindValue);
                        this.DualAntennaSlipOffsets[4] = new AdasPoint(rearRightSlipOffset.XYPosition.X, rearRightSlipOffset.XYPosition.Y);
                    }

                    break;

                case nameof(ImuLeverArmOffsets.RightLeft):
                case nameof(ImuLeverArmOffsets.RightLeftValue):
                    if (sender == this.centreOfGravitySlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaCoGOffsetLatRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedRightLeftValue);
                        this.DualAntennaSlipOffsets[0] = new AdasPoint(centreOfGravitySlipOffset.XYPosition.X, centreOfGravitySlipOffset.XYPosition.Y);
                    }

                    if (sender == this.frontLeftSlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaFrontLeftOffsetLatRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedRightLeftValue);
                        this.DualAntennaSlipOffsets[1] = new AdasPoint(frontLeftSlipOffset.XYPosition.X, frontLeftSlipOffset.XYPosition.Y);
                    }

                    if (sender == this.frontRightSlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaFrontRightOffsetLatRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedRightLeftValue);
                        this.DualAntennaSlipOffsets[2] = new AdasPoint(frontRightSlipOffset.XYPosition.X, frontRightSlipOffset.XYPosition.Y);
                    }

                    if (sender == this.rearLeftSlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaRearLeftOffsetLatRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedRightLeftValue);
                        this.DualAntennaSlipOffsets[3] = new AdasPoint(rearLeftSlipOffset.XYPosition.X, rearLeftSlipOffset.XYPosition.Y);
                    }

                    if (sender == this.rearRightSlipOffset)
                    {
                        this._model.eeprom.Oem1DualAntennaRearRightOffsetLatRange = Convert.ToSingle((sender as ImuLeverArmOffsets).SignedRightLeftValue);
                        this.DualAntennaSlipOffsets[4] = new AdasPoint(rearRightSlipOffset.XYPosition.X, rearRightSlipOffset.XYPosition.Y);
                    }

                    break;
            }
        }

        // Ahead-behind goes to X, right-left to Y and above-below to Z, each cast to float; all
        // three are rewritten on any change.
        private void UpdateLeverArmImuToWheelOffset()
        {
            this._model.eeprom.LeverArmImuToWheelX = (float)gpsAntennaToWheelSpeedOffset.SignedAheadBehindValue;
            this._model.eeprom.LeverArmImuToWheelY = (float)gpsAntennaToWheelSpeedOffset.SignedRightLeftValue;
            this._model.eeprom.LeverArmImuToWheelZ = (float)gpsAntennaToWheelSpeedOffset.SignedAboveBelowValue;
        }
    }
}
