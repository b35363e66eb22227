/*
 * Builds and maintains the GNSS engine and IMU CAN output settings from the unit's EEPROM model,
 * and writes user edits back into that model. On first read, the Gps property creates a GpsEngine
 * from stored GNSS and dual-antenna values, and also creates DualAntennaSettings when the unit has
 * dual antennas. It subscribes to both so that DGPS mode, DGPS baud rate and dynamic-mode changes
 * are copied back to the EEPROM fields and the robot settings are rechecked. For the IMU,
 * IImu.Initialize must run first: it builds the four IMU CAN channels (0x600 to 0x603) and the
 * select-all and deselect-all commands. ImuId then picks the attached IMU module, and ImuCanOutput
 * decides whether those channels are offered at all.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Eeprom;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.DataTypes;
using Melmevo.VBox.Setup.Properties;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    /// <summary>  
    /// ViewModel for the VBox4.
    /// </summary>
    public partial class ViewModel : VBoxModule, IAdasV2, IElevationMask, ICanPorts, ICurrentUniversalLeapSeconds, IDebugMode, ICanPassThrough, ICanBusUsage, IDualAntenna, IEthernet, IGetRevisions, IGpsEngineAlwaysRunning, IImu, IKalmanFilter, IOutputConfigure, ISupportsPitchRollCalibration, IRealTimeClock, IRobotBlend, IRobotSetup, ISupportsRestoreLastConfiguration, ISupportsInternalA2DCalibration, IVBoxApi, IVehicleDataBase, IAdas, ISupportsReadOnlyModules, ISupportsReloadEepromV2, IMediaApi, IBluetooth, IWheelSpeedInput
    {
        /// <summary>
        /// Built lazily: the first read constructs the engine, wires the change handlers, updates
        /// CAN ID visibility and raises "Gps". Assigning a value stores it and raises the change,
        /// but skips all of that construction and wiring.
        /// </summary>
        public override GpsEngine Gps
        {
            get
            {
                if (gps == null)
                {
                    // All units get these four DGPS baud rates, and ADAS units also get 460800 and
                    // 921600.
                    var dgpsBaudRates = new List<DgpsBaudRate> { DgpsBaudRate.Baud9600, DgpsBaudRate.Baud19200, DgpsBaudRate.Baud38400, DgpsBaudRate.Baud115200 };
                    if (IsAdasUnit)
                    {
                        dgpsBaudRates.Add(DgpsBaudRate.Baud460800);
                        dgpsBaudRates.Add(DgpsBaudRate.Baud921600);
                    }

                    // The stored dynamic mode is compared as a float against the Low and High enum
                    // values, and any other stored number falls back to Medium. For example, a
                    // stored value equal to neither the Low nor the High value produces Medium.
                    byte dynamicMode = (byte)GpsOptimisation.Medium;

                    if ((float)_model.eeprom.GnssSettings.DynamicMode == (float)GpsOptimisation.Low)
                    {
                        dynamicMode = (byte)GpsOptimisation.Low;
                    }
                    else if ((float)_model.eeprom.GnssSettings.DynamicMode == (float)GpsOptimisation.High)
                    {
                        dynamicMode = (byte)GpsOptimisation.High;
                    }
                    // Dual antenna counts as enabled when the stored Enabled value is non-zero.
                    // The DGPS mode comes from GetDgpsMode, and the stored float baud rate is
                    // converted to an unsigned integer, so 115200.0 becomes 115200.
                    gps = new GpsEngine(this, GetGpsRevisionCallBack,
                    dynamicMode, (byte)GpsOptimisation.Low, (byte)GpsOptimisation.Medium, (byte)GpsOptimisation.High, (float)_model.eeprom.DantConfig.Enabled != 0f,
                    1376, Convert.ToSByte(GetDgpsMode()), Convert.ToUInt32((float)_model.eeprom.GnssSettings.DgnssBaudRate),
                    dgpsBaudRates, _model.eeprom.DantConfig.Enabled.GetType(), IsDualAntenna)
                    {
                        // This is a delegate, so it reads kalmanFilter each time the engine asks
                        // rather than once here. It returns false while no Kalman filter exists.
                        IsImuIntegrationEnabled = () => kalmanFilter != null && kalmanFilter.IsImuInUse,
                    };

                    if (IsDualAntenna.Value)
                    {
                        float? dantAlignmentSpeedMps = null;
                        if ((ushort)_model.eeprom.EepromLayout >= 0)
                        {
                            dantAlignmentSpeedMps = Convert.ToSingle(_model.eeprom.DantConfig.AlignmentSpeedMetresPerSecond / SpeedConstants.KilometresPerHourToMetresPerSecond);
                        }

                        // An Orientation of zero is passed as true for the second flag. The
                        // separation depends on the unit type and sub type, and slip offsets
                        // follow as longitudinal and lateral pairs: centre of gravity, then the
                        // four wheel corners.
                        dualAntenna = new DualAntennaSettings((float)_model.eeprom.DantConfig.Enabled != 0f, _model.eeprom.DantConfig.Orientation == 0, _model.eeprom.DantConfig.GetSeparation(UnitType, SubType),
                            _model.eeprom.DantConfig.COG_Slip_Lng, _model.eeprom.DantConfig.COG_Slip_Lat,
                            _model.eeprom.DantConfig.FL_Slip_Lng, _model.eeprom.DantConfig.FL_Slip_Lat,
                            _model.eeprom.DantConfig.FR_Slip_Lng, _model.eeprom.DantConfig.FR_Slip_Lat,
                            _model.eeprom.DantConfig.RL_Slip_Lng, _model.eeprom.DantConfig.RL_Slip_Lat,
                            _model.eeprom.DantConfig.RR_Slip_Lng, _model.eeprom.DantConfig.RR_Slip_Lat,
                            dantAlignmentSpeedMps)
                        {
                            Port = Port,
                            TrueHeadingAlignment = _model.eeprom.DantConfig.Alignment,
                            PitchRollLevel = _model.eeprom.DantConfig.Level,
                            SetCalibrationData = DualAntennaSetCalibrationData
                        };

                        // When the module list is known, the first slip-angle module (or null)
                        // sets the slip channel status, and any pending ReloadEepromRequired flag
                        // is cleared.
                        if (Modules != null)
                        {
                            dualAntenna.UpdateSlipModuleChannelStatus(Modules.FirstOrDefault(m => m.VbbId == RecordId.SlipAngle));
                            if (((IVBoxApi)this).ReloadEepromRequired)
                            {
                                ((IVBoxApi)this).ReloadEepromRequired = false;
                            }
                        }

                        dualAntenna.PropertyChanged += (s, e) => DualAntennaPropertyHasChanged(s, e);
                    }

                    gps.PropertyChanged += (s, e) => GpsPropertyHasChanged(s, e);
                    // CAN ID 0x313 is shown or hidden according to ShowCanTxId313 as it stands at
                    // construction time.
                    VBoxCan.ShowHideOutput(new List<uint> { 0x313u }, ShowCanTxId313, true);
                    ShowHideCanId0x323();
                    RaisePropertyChanged("Gps");
                }
                return gps;
            }

            set
            {
                gps = value;
                RaisePropertyChanged("Gps");
            }
        }

        /// <summary>
        /// The stored base modes Rtk, RtkMoving and RtkDualIMU become their _Default variants for
        /// the engine, and every other stored mode passes through unchanged. The "DgpsMode" branch
        /// of GpsPropertyHasChanged does the reverse, so a round trip stores the base value again.
        /// </summary>
        private DgpsMode GetDgpsMode()
        {
            DgpsMode dgpsMode = DgpsMode.Off;
            switch ((DgpsMode)(float)_model.eeprom.GnssSettings.DgnssMode)
            {
                case DgpsMode.Rtk:
                    dgpsMode = DgpsMode.Rtk_Default;
                    break;
                case DgpsMode.RtkMoving:
                    dgpsMode = DgpsMode.RtkMoving_Default;
                    break;
                case DgpsMode.RtkDualIMU:
                    dgpsMode = DgpsMode.RtkDualIMU_Default;
                    break;
                default:
                    dgpsMode = (DgpsMode)(float)_model.eeprom.GnssSettings.DgnssMode;
                    break;
            }
            return dgpsMode;
        }

        /// <summary>
        /// Port.GetGpsRevision fills gpsRevision first. Sub type 101 hands that string to the
        /// Septentrio lookup by ref. Other sub types use the Javad lookup, which assigns
        /// gpsRevision through out, so the port value is replaced on that path.
        /// </summary>
        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            gpsRevision = Port.GetGpsRevision();
            return SubType == 101 ? Septentrio.GetRevision(this, ref gpsRevision) : Javad.GetRevision(this, out gpsRevision, false);
        }

        /// <summary>
        /// Reacts to engine property names, copying edits into the EEPROM model and rechecking the
        /// robot settings that depend on them.
        /// </summary>
        private void GpsPropertyHasChanged(object s, PropertyChangedEventArgs e)
        {
            var propertyName = e.PropertyName;
            switch (propertyName)
            {
                case "Dgps":
                    // If any RtkMoving_Default or Rtk_Default mode is available, IsRtk is set and
                    // the list is kept as it is. Otherwise the RTK-related modes listed below are
                    // removed and the reduced list is pushed back, and the return skips the rest
                    // of the handler.
                    if (gps.Dgps.AvailableModes?.Count > 0)
                    {
                        // The loop only tests whether a match exists; it sets IsRtk on the first
                        // match and stops. IsRtk is only ever set here, never cleared.
                        foreach (DgpsMode mode in gps.Dgps.AvailableModes.Where(m => m == DgpsMode.RtkMoving_Default || m == DgpsMode.Rtk_Default))
                        {
                            IsRtk = true;
                            break;
                        }

                        if (IsRtk == false)
                        {
                            List<DgpsMode> rtkModes = new List<DgpsMode>
                            {
                                DgpsMode.Rtcm2,
                                DgpsMode.Rtcm2Moving,
                                DgpsMode.RtkDualIMU,
                                DgpsMode.RtkMoving,
                                DgpsMode.Rtcm2SingleAxis,
                                DgpsMode.Rtk_450_450,
                                DgpsMode.RtkDualIMU_Default
                            };

                            var dGpsModes = new List<DgpsMode>();
                            foreach (var mode in gps.Dgps.AvailableModes.Where(m => !rtkModes.Contains(m)))
                            {
                                dGpsModes.Add(mode);
                            }

                            gps.Dgps.UpdateAvailableModes(dGpsModes);
                            return;
                        }
                    }
                    break;
                // Reverses GetDgpsMode, so the _Default variants are stored as their base modes.
                case "DgpsMode":
                    switch (gps.Dgps.Mode)
                    {
                        case DgpsMode.Rtk_Default:
                            _model.eeprom.GnssSettings.DgnssMode = (float)DgpsMode.Rtk;
                            break;
                        case DgpsMode.RtkMoving_Default:
                            _model.eeprom.GnssSettings.DgnssMode = (float)DgpsMode.RtkMoving;
                            break;
                        case DgpsMode.RtkDualIMU_Default:
                            _model.eeprom.GnssSettings.DgnssMode = (float)DgpsMode.RtkDualIMU;
                            break;
                        default:
                            _model.eeprom.GnssSettings.DgnssMode = (float)gps.Dgps.Mode;
                            break;
                    }
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.DgpsMode);
                    break;
                case "DgpsBaudRate":
                    // The baud-rate enum is cast to int and then stored as a float.
                    _model.eeprom.GnssSettings.DgnssBaudRate = Convert.ToSingle((int)gps.Dgps.BaudRate);
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.RelativeBaudRate);
                    break;
                // Javad engines of the two listed types on ADAS units offer 10 to 25 degrees
                // without 5. Other ADAS engines offer 5 to 25 degrees. Non-ADAS units get 5, 10,
                // 15, 20 and 30 whatever the engine.
                case "EngineType":
                    switch (gps.EngineType)
                    {
                        case GpsEngineType.Javad_0_1m_4_5_9_0_17_0:
                        case GpsEngineType.Javad_0_01m_4_5_9_0_17_0:
                            AvailableElevationMasks = IsAdasUnit ?
                                new ReadOnlyCollection<ushort>(new List<ushort> { 10, 15, 20, 25 }) : new ReadOnlyCollection<ushort>(new List<ushort> { 5, 10, 15, 20, 30 });
                            break;
                        default:
                            AvailableElevationMasks = IsAdasUnit ?
                                new ReadOnlyCollection<ushort>(new List<ushort> { 5, 10, 15, 20, 25 }) : new ReadOnlyCollection<ushort>(new List<ushort> { 5, 10, 15, 20, 30 });
                            break;
                    }
                    break;
                case "Optimisation":
                    // Stores the engine's numeric dynamics value for the chosen level. An
                    // optimisation outside these three cases leaves the EEPROM value unchanged,
                    // but the robot check still runs.
                    switch (gps.Optimisation)
                    {
                        case GpsOptimisation.High:
                            _model.eeprom.GnssSettings.DynamicMode = Convert.ToSingle(gps.HighDynamics);
                            break;
                        case GpsOptimisation.Medium:
                            _model.eeprom.GnssSettings.DynamicMode = Convert.ToSingle(gps.MediumDynamics);
                            break;
                        case GpsOptimisation.Low:
                            _model.eeprom.GnssSettings.DynamicMode = Convert.ToSingle(gps.LowDynamics);
                            break;
                    }
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.GpsOptions);
                    break;
            }
        }

        /// <summary>
        /// True when dual antenna is enabled or the Kalman filter is using the IMU; a missing
        /// object counts as false.
        /// </summary>
        private bool ShowCanTxId313
        {
            get
            {
                return DualAntenna?.IsEnabled == true || KalmanFilter?.IsImuInUse == true;
            }
        }

        bool IGpsEngineAlwaysRunning.KeepGpsEngineRunning { get { return true; } }

        #region IImu members
        public bool IsInitialized { get; private set; }

        public bool IsImuCanSupported => (ushort)_model.eeprom.EepromLayout >= 0;

        /// <summary>
        /// This must run before ImuCanOutput or either command is used. Until then allImuCanOutput
        /// is null, and ImuCanOutput fails whenever IMU CAN is supported.
        /// </summary>
        void IImu.Initialize()
        {
            allImuCanOutput = new ObservableCollection<StandardCanOutputChannel>(CreateImuCanChannels());
            SelectAllImuCan = new Melmevo.Core.Win.MelmevoCommand(ExecuteSelectAllImuCan, CanSelectAllImuCan);
            DeSelectAllImuCan = new Melmevo.Core.Win.MelmevoCommand(ExecuteDeSelectAllImuCan, CanDeSelectAllImuCan);
            IsInitialized = true;
        }

        /// <summary>
        /// Priority order: a serial IMU05 module, then a serial IMU module, then a CAN-attached
        /// IMU. Zero means no IMU was found.
        /// </summary>
        public RecordId ImuId
        {
            get
            {
                bool IsSerialImu05Connected() => Modules?.Count > 0 && Modules.FirstOrDefault(m => m.VbbId == RecordId.Imu05) != null;
                bool IsSerialImu04Connected() => Modules?.Count > 0 && Modules.FirstOrDefault(m => m.VbbId == RecordId.Imu) != null;

                RecordId CanImuId()
                {
                    var imuId = CanImu05Id();
                    if (imuId != 0)
                    {
                        return imuId;
                    }
                    return CanImu04Id();
                }

                // A CAN IMU05 is an external module of unit type 23 whose UnitType has both bits
                // of 48 set. For example, 49 & 48 = 48 qualifies, while 33 & 48 = 32 does not.
                RecordId CanImu05Id() => Modules?.Count > 0 && Modules.FirstOrDefault(m => m.VbbId.IsExternalModule(m.UnitType, 23) && (m.UnitType & 48) == 48) != null
                    ? Modules.FirstOrDefault(m => m.VbbId.IsExternalModule(m.UnitType, 23) && (m.UnitType & 48) == 48).VbbId
                    : 0;

                // Falls back to any external module of unit type 23, regardless of those bits.
                RecordId CanImu04Id() => Modules?.Count > 0 && Modules.FirstOrDefault(m => m.VbbId.IsExternalModule(m.UnitType, 23)) != null
                    ? Modules.FirstOrDefault(m => m.VbbId.IsExternalModule(m.UnitType, 23)).VbbId
                    : 0;

                if (IsSerialImu05Connected())
                {
                    return RecordId.Imu05;
                }
                else if (IsSerialImu04Connected())
                {
                    return RecordId.Imu;
                }
                else
                {
                    return CanImuId();
                }
            }
        }

        /// <summary>
        /// Reads ImuId, which rescans the module list on each access.
        /// </summary>
        public bool IsSerialImuConnected => ImuId == RecordId.Imu || ImuId == RecordId.Imu05;

        public bool IsImuValid
        {
            get
            {
                // Serial IMUs are always valid. A CAN IMU is valid only when its channels still
                // fit within the channel-pair limit checked by CanLogAllImuChannels.
                if (ImuId != 0 && (ImuId == RecordId.Imu || ImuId == RecordId.Imu05 || CanLogAllImuChannels))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool ImuOk(bool serialImuOnly)
        {
            return (serialImuOnly && IsSerialImuConnected) || IsImuValid;
        }

        /// <summary>
        /// Returns null when IMU CAN is unsupported. If any channel is already in use, the full
        /// list is returned so it can still be edited; otherwise AvailableImuCanOutput decides.
        /// </summary>
        public ObservableCollection<StandardCanOutputChannel> ImuCanOutput
        {
            get
            {
                if (!IsImuCanSupported)
                {
                    return null;
                }

                if (!allImuCanOutput.Any(c => c.IsInUse))
                {
                    return AvailableImuCanOutput();
                }

                return allImuCanOutput;
            }
        }

        public ICommand SelectAllImuCan
        {
            get; private set;
        }

        public ICommand DeSelectAllImuCan
        {
            get; private set;
        }

        /// <summary>
        /// A serial IMU always gets the list. A CAN IMU gets it only when its module is present and
        /// at least one of its paired channels is already sent over CAN; every other case returns
        /// null.
        /// </summary>
        private ObservableCollection<StandardCanOutputChannel> AvailableImuCanOutput()
        {
            if (IsSerialImuConnected)
            {
                return allImuCanOutput;
            }
            else if (modules != null)
            {
                if (ImuId == 0 || modules == null || !modules.Any(m => m.VbbId == ImuId))
                {
                    return null;
                }
                var module = modules.First(m => m.VbbId == ImuId);
                if (module?.VbbId == ImuId)
                {
                    if (!module.PairedChannels.Any(pc => pc.IsBeingSentOverCan))
                    {
                        return null;
                    }
                    return allImuCanOutput;
                }
            }
            return null;
        }

        private ObservableCollection<StandardCanOutputChannel> allImuCanOutput { get; set; }

        /// <summary>
        /// Pairs already sent, plus pairs this IMU still needs, must stay strictly below the
        /// maximum. For example, 10 sent plus 4 needed is 14, which is below a limit of 16 (true)
        /// but not below a limit of 14 (false). Serial IMUs and no IMU give false.
        /// </summary>
        private bool CanLogAllImuChannels
        {
            get
            {
                if (ImuId != 0 && ImuId != RecordId.Imu && ImuId != RecordId.Imu05)
                {
                    return GetNumberOfChannelPairsBeingSentToDsp03(Modules)  // Number of pairs already being sent over the CAN bus
                           + Modules.First(m => m.VbbId == ImuId).PairedChannels.Sum(pc => pc.IsBeingSentOverCan ? 0 : 1) // Number of pairs that IMU modules needs
                           < (this as IVBoxApi).MaximumNumberOfChannelPairsThatCanBeSentToDsp03; // Maximum no. of pairs allowed to be sent
                }
                return false;
            }
        }

        /// <summary>
        /// Counts paired channels marked as sent over CAN across all modules. A null module list
        /// gives 0, and a module whose PairedChannels is null adds nothing.
        /// </summary>
        private static int GetNumberOfChannelPairsBeingSentToDsp03(IList<IVBoxApiModule> modules) => modules?.Sum(m => m.PairedChannels?.Sum(pc => pc.IsBeingSentOverCan == true ? 1 : 0)) ?? 0;

        /// <summary>
        /// Enabled only when at least one editable channel is not yet in use; the deselect check
        /// below is the mirror case.
        /// </summary>
        private bool CanSelectAllImuCan(object param) => ImuCanOutput?.Any(m => m.IsInUseEnabled && !m.IsInUse) == true;

        private bool CanDeSelectAllImuCan(object param) => ImuCanOutput?.Any(m => m.IsInUseEnabled && m.IsInUse) == true;

        /// <summary>
        /// Only channels whose in-use flag is editable are changed, and each one raises its own
        /// change handler.
        /// </summary>
        private void ExecuteSelectAllImuCan(object param)
        {
            ImuCanOutput?.ForEach(m =>
            {
                if (m.IsInUseEnabled && !m.IsInUse)
                {
                    m.IsInUse = true;
                }
            });
        }

        private void ExecuteDeSelectAllImuCan(object param)
        {
            // The flag stays raised for the whole loop, so the robot logic can tell a bulk
            // deselection from single edits. It is cleared afterwards.
            if (Robot != null)
                Robot.IsDeselectingAllImuCanTxIdentifiers = true;

            ImuCanOutput?.ForEach(m =>
            {
                if (m.IsInUseEnabled && m.IsInUse)
                {
                    m.IsInUse = false;
                }
            });

            if (Robot != null)
                Robot.IsDeselectingAllImuCanTxIdentifiers = false;
        }
        #endregion

        #region Private members

        /// <summary>
        /// Each of the four VCI-bus channels carries two 32-bit big-endian signals. Its identifier
        /// and enabled state come from the matching CanId600 to CanId603 EEPROM records. The second
        /// slot of 0x603 is marked unused.
        /// </summary>
        private List<StandardCanOutputChannel> CreateImuCanChannels()
        {
            var channels = new List<StandardCanOutputChannel>();

            channels.Add(new StandardCanOutputChannel(UnitType, Version, 0x600u,
               _model.eeprom.CanId600.IdIncludingXtd, _model.eeprom.CanId600.Enabled,
               IsVciCanUseEnabled, CanBusType.Vci,
               new ChannelNameAndLength[] {new ChannelNameAndLength(CanChannelDisplayNames.YawRate_DegPerSec, 32, Properties.VBoxCan.YawRateDegPerSec),
                   new ChannelNameAndLength(CanChannelDisplayNames.XAcceleration, 32, Properties.VBoxCan.XAccel)}, ByteOrder.BigEndian) );

            channels.Add(new StandardCanOutputChannel(UnitType, Version, 0x601u,
                _model.eeprom.CanId601.IdIncludingXtd, _model.eeprom.CanId601.Enabled,
                IsVciCanUseEnabled, CanBusType.Vci,
                 new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.YAcceleration, 32, Properties.VBoxCan.YAccel),
                     new ChannelNameAndLength(CanChannelDisplayNames.Height, 32, Properties.VBoxCan.Height)},ByteOrder.BigEndian));

            channels.Add(new StandardCanOutputChannel(UnitType, Version, 0x602u,
                _model.eeprom.CanId602.IdIncludingXtd, _model.eeprom.CanId602.Enabled,
                 IsVciCanUseEnabled, CanBusType.Vci,
                 new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.PitchRate, 32, Properties.VBoxCan.PitchRate),
                  new ChannelNameAndLength(CanChannelDisplayNames.RollRate, 32, Properties.VBoxCan.RollRate)}, ByteOrder.BigEndian));

            channels.Add(new StandardCanOutputChannel(UnitType, Version, 0x603u,
                _model.eeprom.CanId603.IdIncludingXtd, _model.eeprom.CanId603.Enabled,
                 IsVciCanUseEnabled, CanBusType.Vci,
                 new ChannelNameAndLength[] { new ChannelNameAndLength(CanChannelDisplayNames.ZAcceleration, 32, Properties.VBoxCan.ZAccel),
                     new ChannelNameAndLength(CanChannelDisplayNames.Unused, 32, Properties.VBoxCan.Unused)},
                 ByteOrder.BigEndian));

            foreach (var item in channels)
            {
                // Any channel edit is written back to the EEPROM record picked by the channel's
                // default identifier, passed by reference, and then the IMU robot settings are
                // rechecked.
                item.PropertyChanged += (s, e) =>
                {
                    CanId_t_PropertyChanged(s, e, ref GetCanid_t((int)item.DefaultIdentifier));
                    AreRobotModeSettingsStillOk(RobotSettingToCheck.Imu);
                };
            }
            return channels;
        }

        #endregion
    }
}
