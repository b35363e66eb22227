/*
 * Keeps the VBOX 3i local datum, the robot setup choices and the pitch/roll calibration readiness
 * for the unit types listed in the module attribute, all backed by the unit's EEPROM image in
 * _model. The local datum is TrackPt1 of the robot configuration, and the PointNotSet sentinel
 * means "no value"; the heading is never stored but comes from TrackPt1 and TrackPt2, and setting
 * it recomputes TrackPt2. Commands survey, clear, load and save the datum, and a survey runs in a
 * LocalDatumSurvey object that CancelSurveyMode tears down. Robot mode, sub-mode and vehicle-type
 * lists are filtered by RTCMv3 support, serial IMU presence and CAN hub detection, and each
 * selection change resets the ones below it. Pitch/roll calibration is allowed only while the
 * Kalman filter settings still match the snapshot taken by CreateOldKalmanFilterSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.FileRoutines.Win;
using Melmevo.Geodetics;
using Melmevo.Setup;
using Melmevo.Setup.Eeprom;
using Melmevo.Setup.ModulesContract;
using Melmevo.Utilities;
using GpsOptimisation = Melmevo.VBox.Setup.GpsOptimisation;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    [MelmevoModule(UnitType = new[]
    {
        (short)Melmevo.Core.UnitType.VBOX3iAdas, (short)Melmevo.Core.UnitType.VBOX3iDual,
        (short)Melmevo.Core.UnitType.VBOX3iDualAdas, (short)Melmevo.Core.UnitType.VBOX3iDualPPP, (short)Melmevo.Core.UnitType.VBOX3iPPP
    })]
    public partial class ViewModel : VBoxModule, ISupportsPitchRollCalibration, IRobotSetup, IVBoxApi, IKalmanFilter, IAdasV2, IAdas,
        ICanPassThrough, IRealTimeClock, IOutputConfigure, IFrontPanel, IBluetooth, IGetRevisions, IExternalBattery, IDebugMode,
        IElevationMask, ICurrentUniversalLeapSeconds, ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules, IDualAntenna,
        ISupportsInternalA2DCalibration, ICanBusUsage, IRobotBlend, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        public const ushort Can02UnitType = 0x2300;

        #region Fields
        // CancelSurveyMode uses this as the Thread.Sleep interval, in milliseconds, while it waits
        // for IsBusy to clear.
        private const int PreviewTimerUpdate = 100;
        
        private System.Timers.Timer PreviewTimer;

        // Holds the EEPROM image; every local datum and robot property in this file reads and
        // writes _model.eeprom directly, so changes stay local until uploaded.
        private Model _model;
        private Model _backupModel;

        private Adas adas;
        private CanHub canHub;
        private CanPassThrough canPassThrough;
        private KalmanFilter kalmanFilter;
        private RealTimeClock realTimeClock;
        private VehicleEcuDataBase vehicleDataBase;
        
        private VehicleEcuDataBase vehicleEcuDataBaseInUse;

        private CanModuleChannel[] wheelSpeedInputs;

        private Melmevo.VBox.Setup.Eeprom.ChannelInfo_t[] wheelSpeedModuleChannels;
        private VehicleEcuDataBase wheelSpeedVehicleDataBase;

        #endregion Fields

        // Maps the PointNotSet latitude sentinel to null in both directions. Assigning the
        // sentinel value itself also reads back as null, and ExecuteClearLocalDatum relies on
        // that.
        public double? LocalDatumLatitudeRadians
        {
            get { return _model.eeprom.RobotConfig.TrackPt1.LatRad != GEODETICpoint_t.PointNotSet.LatRad ? _model.eeprom.RobotConfig.TrackPt1.LatRad : (double?)null; }
            set
            {
                if (value != null)
                {
                    _model.eeprom.RobotConfig.TrackPt1.LatRad = value.Value; 
                }
                else
                {
                    _model.eeprom.RobotConfig.TrackPt1.LatRad = GEODETICpoint_t.PointNotSet.LatRad;
                }
                // While ExecuteClearLocalDatum runs, notifications are held back and raised once
                // after all fields are reset.
                if (!isClearingLocalDatum)
                {
                    RaisePropertyChanged("LocalDatumLatitudeRadians");
                    // LocalDatum and LocalDatumHeading are derived from TrackPt1, so they are
                    // raised together with the coordinate.
                    RaisePropertyChanged("LocalDatum");
                    RaisePropertyChanged("LocalDatumHeading");
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        // Same sentinel mapping as LocalDatumLatitudeRadians, applied to the longitude.
        public double? LocalDatumLongitudeRadians
        {
            get { return _model.eeprom.RobotConfig.TrackPt1.LngRad != GEODETICpoint_t.PointNotSet.LngRad ? _model.eeprom.RobotConfig.TrackPt1.LngRad : (double?)null; }
            set
            {
                if (value != null)
                {
                    _model.eeprom.RobotConfig.TrackPt1.LngRad = value.Value;
                }
                else
                {
                    _model.eeprom.RobotConfig.TrackPt1.LngRad =  GEODETICpoint_t.PointNotSet.LngRad;
                }
                if (!isClearingLocalDatum)
                {
                    RaisePropertyChanged("LocalDatumLongitudeRadians");
                    RaisePropertyChanged("LocalDatum");
                    RaisePropertyChanged("LocalDatumHeading");
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        // Same sentinel mapping as LocalDatumLatitudeRadians, applied to the altitude.
        public double? LocalDatumAltitude
        {
            get { return _model.eeprom.RobotConfig.TrackPt1.Alt != GEODETICpoint_t.PointNotSet.Alt ? _model.eeprom.RobotConfig.TrackPt1.Alt : (double?)null; }
            set
            {
                if (value != null)
                {
                    _model.eeprom.RobotConfig.TrackPt1.Alt = value.Value;
                }
                else
                {
                    _model.eeprom.RobotConfig.TrackPt1.Alt = GEODETICpoint_t.PointNotSet.Alt;
                }
                if (!isClearingLocalDatum)
                {
                    RaisePropertyChanged("LocalDatumAltitude");
                    RaisePropertyChanged("LocalDatum");
                    RaisePropertyChanged("LocalDatumHeading");
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }

        // The heading is not stored. The getter derives it from TrackPt1 and TrackPt2, and the
        // setter turns it back into TrackPt2 so that the pair encodes the angle.
        public double LocalDatumHeading
        {
            get
            {
                return StaticTargetSurvey.GetReferenceHeading(_model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), _model.eeprom.RobotConfig.TrackPt2.ToGeodetic(), 180);
            }

            set
            {
                // A heading cannot be placed without an origin, so when TrackPt1 is unset TrackPt2
                // is reset to the sentinel as well.
                if (PointSet(_model.eeprom.RobotConfig.TrackPt1))
                {
                    var trackPt2 = GetLocalDatumHeadingReferenceFromAngle(_model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), value);
                    _model.eeprom.RobotConfig.TrackPt2.LatRad = trackPt2.Latitude;
                    _model.eeprom.RobotConfig.TrackPt2.LngRad = trackPt2.Longitude;
                    _model.eeprom.RobotConfig.TrackPt2.Alt = trackPt2.Altitude;
                }
                else
                {
                    _model.eeprom.RobotConfig.TrackPt2.LatRad = GEODETICpoint_t.PointNotSet.LatRad;
                    _model.eeprom.RobotConfig.TrackPt2.LngRad = GEODETICpoint_t.PointNotSet.LngRad;
                    _model.eeprom.RobotConfig.TrackPt2.Alt = GEODETICpoint_t.PointNotSet.Alt;
                }

                // Unlike the coordinate setters, this one does not check isClearingLocalDatum, so
                // it notifies even during a clear.
                RaisePropertyChanged("LocalDatumHeading");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        // Projects a point from the origin along angleDegrees minus 180. For example, 90 degrees
        // becomes -90 degrees, about -1.571 radians, before SurfaceTravel is applied.
        internal static Geodetic GetLocalDatumHeadingReferenceFromAngle(Geodetic origin, double angleDegrees)
        {
            return origin.SurfaceTravel((angleDegrees - 180).ToRadians(), 20);  // 20 metres keeps the point close to the origin; the distance does not affect the heading
        }

        private bool PointSet(GEODETICpoint_t pt)
        {
            // Compares the whole point with the sentinel, so a point counts as set when any of its
            // fields differs from PointNotSet.
            return pt != GEODETICpoint_t.PointNotSet;

        }

        // Non-null only when latitude, longitude and altitude all hold values; if one is still the
        // sentinel, the result is null.
        public Geodetic? LocalDatum
        {
            get
            {
                return LocalDatumLatitudeRadians.HasValue && LocalDatumLongitudeRadians.HasValue && LocalDatumAltitude.HasValue
                    ? (Geodetic?) new Geodetic(LocalDatumLatitudeRadians.Value, LocalDatumLongitudeRadians.Value,
                        LocalDatumAltitude.Value)
                    : null;
            }

        }

        // The private setter raises no notification, so the execute and cancel methods raise
        // IsSurveyingLocalDatum themselves.
        public bool IsSurveyingLocalDatum { get; private set; }

        #region Local Datum Commands

        // The command is created on first access and cached, and the same pattern is used for the
        // three commands below.
        public ICommand LocalDatumSurvey
        {
            get
            {
                return localDatumSurvey ?? (localDatumSurvey = new Melmevo.Core.Win.MelmevoCommand(ExecuteLocalDatumSurvey,
                    CanExecuteLocalDatumSurvey));
            }
        }

        public ICommand ClearLocalDatum
        {
            get
            {
                return clearLocalDatum ?? (clearLocalDatum = new Melmevo.Core.Win.MelmevoCommand(ExecuteClearLocalDatum,
                    CanClearLocalDatum));
            }
        }

        public ICommand LoadLocalDatum
        {
            get
            {
                return loadLocalDatum ?? (loadLocalDatum = new Melmevo.Core.Win.MelmevoCommand(ExecuteLoadLocalDatum,
                    CanLoadLocalDatum));
            }
       }

        public ICommand SaveLocalDatum
        {
            get
            {
                return saveLocalDatum ?? (saveLocalDatum = new Melmevo.Core.Win.MelmevoCommand(ExecuteSaveLocalDatum,
                    CanSaveLocalDatum));
            }
        }

        // Clearing is blocked during a survey and offered when any coordinate is set or the
        // derived heading is non-zero.
        private bool CanClearLocalDatum(object param)
        {
            return !IsSurveyingLocalDatum &&
                (LocalDatumLatitudeRadians.HasValue ||
                    LocalDatumLongitudeRadians.HasValue ||
                    LocalDatumAltitude.HasValue ||
                    LocalDatumHeading != 0);
        }

        private bool CanExecuteLocalDatumSurvey(object param)
        {
            // The command parameter chooses the survey kind; a null or unrecognised parameter
            // falls to the default case and disables the command.
            switch (param as string)
            {
                case "robot":  
                    // A robot survey needs the anti-lag acceleration test in robot configuration,
                    // a CAN FD vehicle, a collision point off the origin and a connection.
                    return Robot.Mode == RobotMode.RobotConfiguration && Robot.SubMode == RobotSubMode.AntiLagAccelerationTest &&
                           Robot.VehicleType == RobotVehicleType.CanFd &&
                           (Robot.AbdPedestrianCollisionPoint.X != 0 || Robot.AbdPedestrianCollisionPoint.Y != 0) &&
                           base.IsConnected;

                case "localcoordinates":
                    return IsConnected;
                default:
                    return false;
            }
        }

        private bool CanLoadLocalDatum(object param)
        {
            // Loading is always allowed; ExecuteLoadLocalDatum validates the file content instead.
            return true;
        }

        private bool CanSaveLocalDatum(object param)
        {
            // Saving needs an origin; TrackPt2 is not checked here.
            return PointSet(_model.eeprom.RobotConfig.TrackPt1);
        }

        // Order matters: TrackPt1 is reset before the heading is set, so the heading setter finds
        // the origin unset and resets TrackPt2 to the sentinel instead of projecting a point.
        private void ExecuteClearLocalDatum(object param)
        {
            isClearingLocalDatum = true;
            // Assigning the sentinel takes the non-null branch of each setter, but the getter then
            // reports null because the value equals PointNotSet.
            LocalDatumLatitudeRadians = GEODETICpoint_t.PointNotSet.LatRad;
            LocalDatumLongitudeRadians = GEODETICpoint_t.PointNotSet.LngRad;
            LocalDatumAltitude = GEODETICpoint_t.PointNotSet.Alt;
            LocalDatumHeading = 180;
            // The flag is cleared before the grouped notifications, so bindings read the final
            // state once.
            isClearingLocalDatum = false;
            RaisePropertyChanged("LocalDatum");
            RaisePropertyChanged("LocalDatumLatitudeRadians");
            RaisePropertyChanged("LocalDatumLongitudeRadians");
            RaisePropertyChanged("LocalDatumAltitude");
            RaisePropertyChanged("LocalDatumHeading");
        }

        private void ExecuteLoadLocalDatum(object param)
        {
            if (!CanLoadLocalDatum(param))
            {
                return;
            }
            // The load routine calls back with the chosen file and its parsed lanes; if the file
            // does not exist, the callback does nothing and shows no message.
            Melmevo.FileRoutines.Win.VBoxConfigurationFiles.Load(args =>
            {
                if (File.Exists(args.TheFile?.FullName))
                {
                    if (args.Lanes != null && args.Lanes.Length >= 1)
                    {
                        // Only a Track lane with exactly one raw point is accepted. Its reference
                        // becomes the origin and that single point becomes the heading point, so
                        // zero or two raw points give the error message.
                        if (args.Lanes.FirstOrDefault(lane => lane.StructureID ==
                                                              Melmevo.FileRoutines.VBoxConfigurationFiles.VbcStructureType.Track)?.RawPoints?.Count == 1)
                        {
                            LaneDefinition ld = args.Lanes.FirstOrDefault(lane => lane.StructureID ==
                                                                             Melmevo.FileRoutines.VBoxConfigurationFiles.VbcStructureType.Track);
                            _model.eeprom.RobotConfig.TrackPt1 = new GEODETICpoint_t
                                                                      {
                                                                          LatRad = ld.Reference.Latitude,
                                                                          LngRad = ld.Reference.Longitude,
                                                                          Alt = ld.Reference.Altitude
                                                                      };
                            _model.eeprom.RobotConfig.TrackPt2 = new GEODETICpoint_t
                                                                      {
                                                                          LatRad = ld.RawPoints[0].Latitude,
                                                                          LngRad = ld.RawPoints[0].Longitude,
                                                                          Alt = ld.RawPoints[0].Altitude
                                                                      };

                            
                            RaisePropertyChanged("LocalDatumLatitudeRadians");
                            RaisePropertyChanged("LocalDatumLongitudeRadians");
                            RaisePropertyChanged("LocalDatumAltitude");
                            RaisePropertyChanged("LocalDatumHeading");
                            // Re-queries command state so that Save, Clear and survey availability
                            // follow the new points.
                            CommandManager.InvalidateRequerySuggested();
                        }

                        else
                        {
                            ShowNoValidDataMessage();
                        }
                    }
                    else
                    {
                        ShowNoValidDataMessage();
                    }
                }
            });
        }

        private void ExecuteSaveLocalDatum(object param)
        {
            // The command can also be executed without its CanExecute check, so the guard is
            // repeated here.
            if (!CanSaveLocalDatum(param))
            {
                return;
            }

            var suggestedFilename = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Properties.Resources.VbcFilter);
            // A blank or whitespace name is treated as no file chosen, and nothing is written.
            if (!string.IsNullOrWhiteSpace(suggestedFilename))
            {
                Melmevo.FileRoutines.VBoxConfigurationFiles.SaveReferenceHeading(suggestedFilename, _model.eeprom.RobotConfig.TrackPt1.ToGeodetic(), GetSecondTrackPoint());
            }
        }

        private void ExecuteLocalDatumSurvey(object param)
        {
            switch (param as string)
            {
                case "robot":
                case "localcoordinates":
                    IsSurveyingLocalDatum = true;
                    // Switches the preview to plotter mode with no record, and CancelSurveyMode
                    // sends the reverse message.
                    Messenger.Default.Send((RecordId.Null, ApiPreviewMode.ApiPlotter));
                    // The survey gets a title resource, the cancel callback, the port, this
                    // view-model, and a flag that is true for robot surveys or when the IMU is in
                    // use. It also gets the survey type and the current heading as a starting
                    // value.
                    LocalDatumSurveyData = new LocalDatumSurvey(
                        (string)param == "robot" ? Properties.VBox3iResources.AbdPedestrianTarget : Properties.VBox3iResources.LocalCoordinateFrame,
                        CancelSurveyMode,
                        Port,
                        this,
                        (string)param == "robot" || KalmanFilter.IsImuInUse,
                        (string)param == "robot" ? LocalDatumSurveyType.Robot : LocalDatumSurveyType.LocalCoordinates,
                        LocalDatumHeading);
                    RaisePropertyChanged("LocalDatumSurveyData");
                    RaisePropertyChanged("IsSurveyingLocalDatum");
                    break;
                default:
                    // Unknown parameters leave the survey state untouched.
                    return;
            }
        }

        private void CancelSurveyMode()
        {
            // The survey object is disposed and dropped before waiting, so bindings see no survey
            // while the unit finishes.
            LocalDatumSurveyData.Dispose();
            LocalDatumSurveyData = null;
            // Blocks the calling thread, checking every PreviewTimerUpdate milliseconds, until
            // IsBusy is false; only then is survey mode left and the preview restored.
            while (IsBusy)
            {
                Thread.Sleep(PreviewTimerUpdate);
            }
            IsSurveyingLocalDatum = false;
            Messenger.Default.Send((RecordId.Plot, ApiPreviewMode.PlotterOnly));
            RaisePropertyChanged("LocalDatumSurveyData");
            RaisePropertyChanged("IsSurveyingLocalDatum");
        }

        #endregion Local Datum Commands

        private void OnCalibrationModeChanged((CalibrationType to, CalibrationType from) mode)
        {
            // Only the target mode is kept; the previous mode in the tuple is ignored.
            CalibrationMode = mode.to;
        }

        private void OnDatumSet((Geodetic oldPoint, Geodetic? newPoint, Type constraint) obj)
        {
            // Only datums tagged with the LocalDatumSurvey type are applied; others are ignored.
            if (obj.constraint == typeof(LocalDatumSurvey))
            {
                // The tuple's oldPoint becomes TrackPt1 through the coordinate setters, so each
                // one raises its own notifications.
                LocalDatumLatitudeRadians = obj.oldPoint.Latitude;
                LocalDatumLongitudeRadians = obj.oldPoint.Longitude;
                LocalDatumAltitude = obj.oldPoint.Altitude;
                // With no newPoint, TrackPt2 keeps its previous value, and the heading is still
                // re-raised against the new origin.
                if (obj.newPoint != null)
                {
                    _model.eeprom.RobotConfig.TrackPt2.LatRad = obj.newPoint.Value.Latitude;
                    _model.eeprom.RobotConfig.TrackPt2.LngRad = obj.newPoint.Value.Longitude;
                    _model.eeprom.RobotConfig.TrackPt2.Alt = obj.newPoint.Value.Altitude;
                }
                RaisePropertyChanged("LocalDatumHeading");
            }
        }

        #region ISupportsPitchRollCalibration Members

        // Snapshot of the Kalman filter alignment settings that CanPerformPitchRollCalibration
        // compares against.
        private KalmanFilterAlignSettings OldKalmanFilterSettings { get; set; }

        bool ISupportsPitchRollCalibration.CanPerformPitchRollCalibration()
        {
            // Returns true only when none of the lever arms, roof-mount use, robot blend or ADAS
            // low-dynamics mode differ from the snapshot. The ADAS comparison is skipped on VBOX3i
            // ADAS units.
            return !(LeverArmOffsetsChanged(OldKalmanFilterSettings.ImuLeverArmOffset,
                         KalmanFilter.ImuLeverArmCorrection) ||
                     LeverArmOffsetsChanged(OldKalmanFilterSettings.RoofMountLeverArmOffset,
                         KalmanFilter.RoofMountOptions.LeverArmOffset) ||
                     OldKalmanFilterSettings.RoofMountEnabled != KalmanFilter.RoofMountOptions.IsInUse ||
                     OldKalmanFilterSettings.RobotBlendEnabled != RobotBlend ||
                     (!IsVBox3iAdas &&
                      OldKalmanFilterSettings.AdasModeEnabled != KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode));
        }

        void ISupportsPitchRollCalibration.UpdateRequiredSettingsToEnablePitchRollCalibration()
        {
            List<(int, List<byte>)> dataToUpload = new List<(int, List<byte>)>();
            // Serialises the IMU integration settings struct and queues it at a fixed EEPROM
            // address for upload.
            dataToUpload.Add((4144,
                StructureFunctions.StructureToByteArray(_model.eeprom.ImuIntegrationSettings).ToList()));
            // The snapshot is refreshed only after a successful upload, so the calibration check
            // then compares against what the unit holds.
            if (UpdateEeprom(dataToUpload))
            {
                CreateOldKalmanFilterSettings();
            }
        }

        #endregion

        private void CreateOldKalmanFilterSettings()
        {
            // Roof mount and ABD smoothing count as enabled when they are non-zero, and the third
            // flag is bit 0 of StatusBits. For example, StatusBits 5 (binary 101) gives true, and
            // 4 gives false.
            OldKalmanFilterSettings = new KalmanFilterAlignSettings((float)_model.eeprom.ImuIntegrationSettings.RoofMount != 0f,
                (float)_model.eeprom.ImuIntegrationSettings.AbdSmoothing != 0f,
                ((int)_model.eeprom.ImuIntegrationSettings.StatusBits & 1) == 1,
                this.KalmanFilter.ImuLeverArmCorrection,
                this.KalmanFilter.RoofMountOptions.LeverArmOffset);
        }

        // True when any of the three signed offset components differ, compared by exact equality.
        private bool LeverArmOffsetsChanged(ImuLeverArmOffsets value1, ImuLeverArmOffsets value2)
        {
            return
                !(value1.SignedAboveBelowValue == value2.SignedAboveBelowValue &&
                  value1.SignedAheadBehindValue == value2.SignedAheadBehindValue) ||
                !(value1.SignedRightLeftValue == value2.SignedRightLeftValue);
        }

        private RobotSettingToCheck RobotSettingsToCheck { get; set; }

        private bool Robot_IsAdasLowDynamicsMode
        {
            // ADAS units always report low-dynamics mode, whatever the roof-mount option says.
            get { return IsVBox3iAdas || KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode; }
        }

        private GpsOptimisation Robot_GPSOptimisation
        {
            // ADAS units are forced to the Robot optimisation; other units use the configured GPS
            // setting.
            get { return IsVBox3iAdas ? GpsOptimisation.Robot : Gps.Optimisation; }
        }

        private string RobotModeDescription
        {
            get
            {
                // Built as mode plus sub-mode plus vehicle type. The sub-mode is left out for
                // WaypointSurvey and Disabled, and the vehicle type is left out when it is
                // NonInstrumented.
                return
                    Robot.Mode.LocalisedString() +
                    (Robot.Mode != RobotMode.WaypointSurvey && Robot.Mode != RobotMode.Disabled
                        ? " " + Robot.SubMode.LocalisedString()
                        : "") +
                    (Robot.VehicleType == RobotVehicleType.NonInstrumented ? "" : " " + Robot.VehicleType.LocalisedString());
            }
        }

        private bool RobotConfigContinueWithNewSettingsConfirmation(string setting)
        {
            // The default button is No, so the method returns true only on an explicit Yes.
            return ShowMessageBoxAlwaysOnTop(
                       string.Format(Properties.VBox3iResources.RobotModeSettingsChangedWarning, RobotModeDescription, setting), Properties.BaseModulesResources.Warning, 
                       MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                   MessageBoxResult.Yes;
        }

        public bool IsRtcmv3Supported
        {
            // Any null along the GPS, DGPS or available-modes chain yields false.
            get { return Gps?.Dgps?.AvailableModes?.Contains(DgpsMode.Rtcmv3) == true; }
        }

        public bool IsSerialImuConnected
        {
            get
            {
                return ImuId == RecordId.SerialImu;
            }
        }

        private bool IsImuValid
        {
            get
            {
                // A serial IMU is always valid; a raw IMU source is valid only when all of its
                // channels still fit in the DSP03 channel budget.
                return ImuId != RecordId.Null && (ImuId == RecordId.SerialImu || CanLogAllImuChannels);
            }
        }

        private bool CanLogAllImuChannels
        {
            get
            {
                // Channel pairs already sent, plus this IMU module's pairs that are not sent over
                // CAN, must stay strictly below the maximum. For example, 10 sent plus 3 of 4
                // pairs not on CAN gives 13, which passes with a maximum of 14 but fails with 13.
                return ImuId != RecordId.Null && ImuId != RecordId.SerialImu &&
                       NumberOfChannelPairsBeingSentToDsp03 +
                       Modules.First(m => m.VbbId == ImuId).PairedChannels.Sum(pc => pc.IsBeingSentOverCan ? 0 : 1) <
                       (Robot as IVBoxApi).MaximumNumberOfChannelPairsThatCanBeSentToDsp03;
            }
        }

        public RecordId ImuId
        {
            get
            {
                // When the Kalman filter reports the IMU in use, the serial IMU takes priority
                // over any aiding source.
                if (KalmanFilter.IsImuInUse)
                {
                    return RecordId.SerialImu;
                }

                // Otherwise the aiding source type counts as the IMU only if it is one of the raw
                // IMU sources; any other source yields RecordId.Null.
                return ImuSource.RawImuSources.Contains((RecordId) KalmanFilter.CurrentAidingOptions.SourceType.Value)
                    ? (RecordId) KalmanFilter.CurrentAidingOptions.SourceType.Value
                    : RecordId.Null;
            }
        }

        public bool CanHubDetected
        {
            // A CAN hub counts as detected once it reports a serial number.
            get { return CanHub?.SerialNumber != null; }
        }

        ICommand IRobotSetup.Disable { get { return DisableRobotModeCommand; } }
        ICommand IRobotSetup.SaveSetupForAbdPedestrianTarget { get { return SaveSetupForAbdPedestrianTargetCommand; } }
        ICommand IRobotSetup.SendSetupToAbdPedestrianTarget { get { return SendSetupToAbdPedestrianTargetCommand; } }
        ICommand IRobotSetup.LoadSetupForAbdPedestrianTarget { get { return LoadSetupForAbdPedestrianTargetCommand; } }

        ReadOnlyCollection<RobotMode> IRobotSetup.AvailableModes
        {
            get
            {
                // Disabled and RobotConfiguration are always offered; the survey modes also need
                // RTCMv3 support and a serial IMU.
                List<RobotMode> modes = new List<RobotMode> { RobotMode.Disabled, RobotMode.RobotConfiguration };

                if (IsRtcmv3Supported && IsSerialImuConnected)
                {
                    modes.Add(RobotMode.LocationSurvey);
                    modes.Add(RobotMode.WaypointSurvey);
                }

                // This getter has a side effect: a current mode that is no longer offered is
                // forced to Disabled and the robot settings are disabled.
                if (!modes.Contains(Robot.Mode))
                {
                    Robot.Mode = RobotMode.Disabled;
                    DisableRobotModeSettings();
                }

                return new ReadOnlyCollection<RobotMode>(modes);
            }
        }

        IEnumerable<RobotSubMode> IRobotSetup.AvailableSubModes
        {
            get
            {
                switch (Robot.Mode)
                {
                    case RobotMode.RobotConfiguration:
                        // && binds tighter than ||, so each condition applies only to the sub-mode
                        // it sits next to. Anti-lag is offered with RTCMv3 and a serial IMU, or
                        // when no CAN hub is detected.
                        return Enum.GetValues(typeof (RobotSubMode)).Cast<RobotSubMode>()
                            .Where(i => i == RobotSubMode.ItoBlackBox ||
                                        i == RobotSubMode.RelativeDistance && IsRtcmv3Supported && IsSerialImuConnected ||
                                        i == RobotSubMode.AbdPedestrian ||
                                        i == RobotSubMode.AntiLagAccelerationTest && (IsRtcmv3Supported && IsSerialImuConnected || !CanHubDetected));
                    case RobotMode.LocationSurvey:
                        return Enum.GetValues(typeof (RobotSubMode)).Cast<RobotSubMode>()
                            .Where(i => i == RobotSubMode.ItoBlackBox ||
                                        i == RobotSubMode.GpsAbdOwn ||
                                        i == RobotSubMode.Igps);
                    default:
                        // Modes without sub-modes yield null rather than an empty list, so callers
                        // use null-conditional checks.
                        return null;
                }
            }
        }

        IEnumerable<RobotVehicleType> IRobotSetup.AvailableVehicleTypes
        {
            get
            {
                var r = Robot;
                // Vehicle types apply only to the anti-lag test in robot configuration. CAN FD
                // needs RTCMv3 and a serial IMU, plain CAN needs no CAN hub, and other cases yield
                // null.
                return r != null && r.Mode == RobotMode.RobotConfiguration && r.SubMode == RobotSubMode.AntiLagAccelerationTest
                    ? Enum.GetValues(typeof (RobotVehicleType)).Cast<RobotVehicleType>()
                        .Where(i => i == RobotVehicleType.NonInstrumented ||
                                    i == RobotVehicleType.CanFd && IsRtcmv3Supported && IsSerialImuConnected ||
                                    i == RobotVehicleType.Can && !CanHubDetected)
                    : (IEnumerable<RobotVehicleType>) null;
            }
        }

        #region IRobotSetup Members

        AdasPoint IRobotSetup.AbdPedestrianCollisionPoint
        {
            get { return abdPedestrianCollisionPoint; }
            set
            {
                abdPedestrianCollisionPoint = value;
                RaisePropertyChanged("AbdPedestrianCollisionPoint");
                // Re-query is needed because the robot survey command depends on the collision
                // point being non-zero.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        bool IRobotSetup.HasChanged
        {
            get
            {
                // The collision point counts as changed only for CAN FD vehicles; for other types
                // it is ignored.
                return Robot.Mode != OldRobotMode || Robot.SubMode != OldRobotSubMode ||
                       Robot.VehicleType != OldRobotVehicleType ||
                       Robot.VehicleType == RobotVehicleType.CanFd && (Robot.AbdPedestrianCollisionPoint.X != OldRobotAdbPedestrianCollisionPoint.X || !(Robot.AbdPedestrianCollisionPoint.Y == OldRobotAdbPedestrianCollisionPoint.Y));
            }
        }

        bool IRobotSetup.ContinueWhenSelectionIncomplete()
        {
            // The default button is Yes, so accepting restores the earlier selection.
            var response = ShowMessageBoxAlwaysOnTop(Properties.BaseModulesResources.RobotSelectionIncomplete + Environment.NewLine + Environment.NewLine +
                Properties.BaseModulesResources.ContinueQuery, Properties.BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (response == MessageBoxResult.Yes)
            {
                // Restored in the order mode, sub-mode, vehicle type because the IRobotSetup
                // setters below reset the later fields on each change. A saved value that is no
                // longer available falls back to its default.
                Robot.Mode = Robot.AvailableModes.Contains(OldRobotMode) ? OldRobotMode : RobotMode.Disabled;
                Robot.SubMode = Robot.AvailableSubModes?.Contains(OldRobotSubMode) == true ? OldRobotSubMode : RobotSubMode.ItoBlackBox;
                Robot.VehicleType = Robot.AvailableVehicleTypes?.Contains(OldRobotVehicleType) == true ? OldRobotVehicleType : RobotVehicleType.NonInstrumented;
                UpdateRobotSummary();
                return true;
            }

            return false;
        }

        bool IRobotSetup.IsDeselectingAllCanTxIdentifiers { get; set; }
        bool IRobotSetup.IsDeselectingAllCanPassThroughTxIdentifiers { get; set; }

        #region Enumerations

        RobotMode IRobotSetup.Mode
        {
            get { return robotMode; }
            set
            {
                // Changing the mode resets the sub-mode and the vehicle type, and the dependent
                // lists are re-raised first so bindings refresh.
                robotMode = value;
                RaisePropertyChanged("Mode");
                RaisePropertyChanged("AvailableSubModes");
                RaisePropertyChanged("AvailableVehicleTypes");
                Robot.SubMode = RobotSubMode.ItoBlackBox;
                Robot.VehicleType = RobotVehicleType.NonInstrumented;
            }
        }

        RobotSubMode IRobotSetup.SubMode
        {
            get { return robotSubMode; }
            set
            {
                robotSubMode = value;
                RaisePropertyChanged("SubMode");
                RaisePropertyChanged("AvailableVehicleTypes");
                // Any sub-mode change resets the vehicle type, because the vehicle-type list
                // depends on the sub-mode.
                Robot.VehicleType = RobotVehicleType.NonInstrumented;

                // Check if abdollison prevention open loop settings are available
                if(value == RobotSubMode.AbdPedestrian)
                {
                    // Warns only when a raw IMU source is present but its channels cannot all be
                    // logged; a serial IMU never triggers it.
                    if (ImuId != RecordId.Null && !IsImuValid)
                    {
                        // The message box runs on a background task. Robot mode is disabled on the
                        // dispatcher thread only after the user closes it.
                        Task.Factory.StartNew(() =>
                        {
                            ShowMessageBoxAlwaysOnTop(Properties.VBox3iResources.PreventAbdOpenLoopWarning,
                                Properties.Resources.Information,
                                MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                            dispatcher.Invoke(() => Robot.Mode = RobotMode.Disabled);
                        });
                    }
                }
            }
        }

        #endregion Enumerations

        #endregion IRobotSetup Members
    }
}
