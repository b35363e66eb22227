using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Members of the view model that the module's files call and that none of them holds. The VBOX 4
    /// module (091) is the same class of this generation and holds them: they are written after it,
    /// on the VBOX 3i v3 layout.
    /// </summary>
    public partial class ViewModel
    {
        private GpsEngine gps;
        private DualAntennaSettings dualAntenna;
        private CalibrationType calibrationMode;
        private InternalAnalogueToDigitalCalibrationBase internalAnalogueToDigitalCalibration;

        public override GpsEngine Gps
        {
            get
            {
                if (gps == null)
                {
                    var dgpsBaudRates = new List<DgpsBaudRate> { DgpsBaudRate.Baud9600, DgpsBaudRate.Baud19200, DgpsBaudRate.Baud38400, DgpsBaudRate.Baud115200 };

                    // Any stored dynamic mode that is neither Low nor High falls back to Medium.
                    byte dynamicMode = (byte)GpsOptimisation.Medium;
                    if ((float)_model.eeprom.GnssSettings.DynamicMode == (float)GpsOptimisation.Low)
                    {
                        dynamicMode = (byte)GpsOptimisation.Low;
                    }
                    else if ((float)_model.eeprom.GnssSettings.DynamicMode == (float)GpsOptimisation.High)
                    {
                        dynamicMode = (byte)GpsOptimisation.High;
                    }

                    gps = new GpsEngine(this, GetGpsRevisionCallBack,
                        dynamicMode, (byte)GpsOptimisation.Low, (byte)GpsOptimisation.Medium, (byte)GpsOptimisation.High, (float)_model.eeprom.DantConfig.Enabled != 0f,
                        1376, Convert.ToSByte(GetDgpsMode()), Convert.ToUInt32((float)_model.eeprom.GnssSettings.DgnssBaudRate),
                        dgpsBaudRates, _model.eeprom.DantConfig.Enabled.GetType(), IsDualAntenna)
                    {
                        IsImuIntegrationEnabled = () => kalmanFilter != null && kalmanFilter.IsImuInUse,
                    };

                    if (IsDualAntenna.Value)
                    {
                        dualAntenna = new DualAntennaSettings((float)_model.eeprom.DantConfig.Enabled != 0f, _model.eeprom.DantConfig.Orientation == 0, _model.eeprom.DantConfig.Separation,
                            _model.eeprom.DantConfig.COG_Slip_Lng, _model.eeprom.DantConfig.COG_Slip_Lat,
                            _model.eeprom.DantConfig.FL_Slip_Lng, _model.eeprom.DantConfig.FL_Slip_Lat,
                            _model.eeprom.DantConfig.FR_Slip_Lng, _model.eeprom.DantConfig.FR_Slip_Lat,
                            _model.eeprom.DantConfig.RL_Slip_Lng, _model.eeprom.DantConfig.RL_Slip_Lat,
                            _model.eeprom.DantConfig.RR_Slip_Lng, _model.eeprom.DantConfig.RR_Slip_Lat)
                        {
                            Port = Port,
                            TrueHeadingAlignment = _model.eeprom.DantConfig.Alignment,
                            PitchRollLevel = _model.eeprom.DantConfig.Level,
                        };

                        dualAntenna.PropertyChanged += (s, e) => DualAntennaPropertyHasChanged(s, e);
                    }

                    gps.PropertyChanged += (s, e) => GpsPropertyHasChanged(s, e);
                    RaisePropertyChanged(nameof(Gps));
                }

                return gps;
            }

            set
            {
                gps = value;
                RaisePropertyChanged(nameof(Gps));
            }
        }

        public DualAntennaSettingsBase DualAntenna => dualAntenna;

        /// <summary>
        /// The calibration running on the unit; live preview is paused while one runs.
        /// </summary>
        public CalibrationType CalibrationMode
        {
            get => calibrationMode;
            private set
            {
                if (value != calibrationMode)
                {
                    calibrationMode = value;
                    if (value == CalibrationType.None)
                    {
                        ((IVBoxApi)this).ResumeLivePreview();
                    }
                    else
                    {
                        ((IVBoxApi)this).SuspendLivePreview();
                    }

                    RaisePropertyChanged(nameof(CalibrationMode));
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        public Adas Adas
        {
            get
            {
                if (adas == null)
                {
                    adas = CreateAdas();
                    adas.UpdateAdasCan();
                }

                return adas;
            }

            set
            {
                adas = value;
                RaisePropertyChanged(nameof(Adas));
            }
        }

        public AdasMode_t.Modes AdasV2Mode => Adas?.V2Mode ?? AdasMode_t.Modes.None;

        public int? CurrentUniversalLeapSecond
        {
            get => (int)_model.eeprom.Dtls;
            set
            {
                // A null leap second count is stored as 0.
                _model.eeprom.Dtls = value ?? 0;
                RaisePropertyChanged(nameof(CurrentUniversalLeapSecond));
            }
        }

        public ushort? ElevationMask
        {
            get => Convert.ToUInt16((float)_model.eeprom.GnssSettings.ElevationMask);
            set
            {
                // A null value is ignored.
                if (value != null)
                {
                    _model.eeprom.GnssSettings.ElevationMask = Convert.ToSingle((ushort)value);
                    RaisePropertyChanged(nameof(ElevationMask));
                }
            }
        }

        /// <summary>
        /// The CAN usage of the output CAN channels in percent (UpdateCanBusUsage sets it).
        /// </summary>
        public double CanBusUsage { get; private set; }

        public double CanBusUsageMaximumPercentage { get; } = 70;

        public int MaximumNumberOfChannelsThatCanBeSentOverSerial { get; } = 32;

        public bool IsUpdatingChannels { get; set; }

        RecordId IVBoxApi.LocalPositionId => RecordId.LocalPosition;

        public ICommand ClearWheelSpeedInput { get; private set; }

        bool IRobotSetup.IsAdasLowDynamicsMode => Robot_IsAdasLowDynamicsMode;

        /// <summary>
        /// The unit's hardware code: its information line that starts with the hardware code text
        /// (as the VBOX 4's takes its main board line).
        /// </summary>
        private string HardwardCode => Information.First(i => i.StartsWith(Melmevo.Comms.Serial.Properties.Resources.HardwareCode));

        public InternalAnalogueToDigitalCalibrationBase InternalAnalogueToDigitalCalibration =>
            internalAnalogueToDigitalCalibration ??
            (internalAnalogueToDigitalCalibration = new Vb3iv3InternalA2DCalibration(Port.IsInternalAnalogueToDigitalCalibrationEnabled(), Port, HardwardCode, 3924, 43));

        public CanHub CanHub
        {
            get
            {
                if (canHub == null)
                {
                    // The hub's CAN in is the unit's CAN 1 and its CAN out the VCI bus; bit 0 of the
                    // active termination is VCI 1's and bit 1 VCI 2's (CanHubPropertyChanged).
                    var activeTermination = (byte)((_model.eeprom.CanBusSettings.Vci1Settings.TerminationEnabled ? 0x01 : 0x00) |
                                                   (_model.eeprom.CanBusSettings.Vci2Settings.TerminationEnabled ? 0x02 : 0x00));
                    canHub = new CanHub(
                        this,
                        CanChipType.DeviceNET,
                        16,
                        _model.eeprom.CanBusSettings.Can1BaudRate.Btr0,
                        _model.eeprom.CanBusSettings.Can1BaudRate.Btr1,
                        _model.eeprom.CanBusSettings.Vci1BaudRate.Btr0,
                        _model.eeprom.CanBusSettings.Vci1BaudRate.Btr1,
                        NumberOfSamples.OneSample,
                        activeTermination,
                        CanHubPropertyChanged);
                }

                return canHub;
            }
        }

        public CanPassThrough CanPassThrough
        {
            get
            {
                if (canPassThrough == null)
                {
                    canPassThrough = new CanPassThrough(this, CheckLogEnabledStatus, IsVBoxCanEnabled, _model.eeprom.CanPassThrough.Select(GetPassThroughCanSetting).ToArray());
                    canPassThrough.Channels.ForEach(InitialiseCanPassThroughChannel);
                    canPassThrough.Robot = Robot;
                }

                return canPassThrough;
            }

            set
            {
                canPassThrough = value;
                RaisePropertyChanged(nameof(CanPassThrough));
            }
        }

        bool IRobotSetup.IsDeselectingAllImuCanTxIdentifiers { get; set; }

        /// <summary>
        /// The IMU integration may change freely unless a robot mode is set up, which then asks
        /// first (as the other robot settings do).
        /// </summary>
        public bool CanModifyImuIntegrationStatus(bool value) =>
            value == KalmanFilter.IsImuInUse || Robot.Mode == RobotMode.Disabled ||
            RobotConfigContinueWithNewSettingsConfirmation(RobotSettingToCheck.ImuIntegration.LocalisedString());

        /// <summary>
        /// The v3 layout holds no CAN module table (the unit's modules are read through the API,
        /// <c>Modules</c>), so the module has no table of CAN modules, as the VBOX 4's.
        /// </summary>
        public override MelmevoCanModules CanModules
        {
            get { return null; }
            set => throw new NotImplementedException();
        }

        public override MelmevoCanModules CreateCanModules()
        {
            throw new NotImplementedException();
        }

        public override void DestroyCanModules()
        {
            throw new NotImplementedException();
        }

        public override CanModuleConfigurationDefinition[] GetCanModuleConfiguration()
        {
            throw new NotImplementedException();
        }

        public override void GetCanModuleEepromInformation(out byte[] eepromData, out int canModuleCountAddress, out int canModulesSize, out int canModulesAddress, out int canModuleConfigurationSize, out int canModuleConfigurationAddress)
        {
            throw new NotImplementedException();
        }

        public override void GetCanLogTelemAddresses(out uint logChannels2, out uint telemetryChannels2)
        {
            throw new NotImplementedException();
        }

        public override List<Tuple<uint, uint, uint, uint>> GetLogTelemEepromInformation()
        {
            throw new NotImplementedException();
        }
    }
}
