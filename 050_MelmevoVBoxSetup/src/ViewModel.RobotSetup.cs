/*
 * Handles robot-test setup for the unit. It turns the stored numeric robot mode in the EEPROM
 * image into a mode, sub-mode and vehicle type, by checking that the GPS, logging, Kalman filter
 * and CAN settings match what each robot needs, and it writes mode-specific settings back.
 * Initialize must run first: it subscribes to RobotMode messages, builds the commands, derives the
 * starting state and takes a snapshot through UpdateOldRobotMode. Later edits to single setting
 * groups call AreRobotModeSettingsStillOk, which derives the mode again and warns when an edit
 * breaks it. Loading an RCF file copies track points and the noisy-IMU bit into the EEPROM image,
 * then derives the state again on a background task.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Melmevo.VBox.Setup.Properties;
using Melmevo.VBox.Setup.Settings;
using Melmevo.Core;
using Melmevo.Mvvm;
using Melmevo.Utilities.UnitConversion;
using static Melmevo.VBox.Setup.DataTypes.ByteSwapped;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Models;
using Melmevo.VBox.Setup.PasswordManagement;
using Melmevo.VBox.Setup.Views.Windows;
using Strings = Melmevo.VBox.Setup.Properties.BaseModulesResources;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
using Melmevo.VBox.Setup.Internal;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.Geodetics;
using Melmevo.VBox.Setup.DataTypes.Standard;
using Melmevo.VBox.Setup.Constants;
using Melmevo.Libraries.Adas;
using Melmevo.VBox.Setup.Meta;
using Melmevo.VBox.Setup.RPCs.BluetoothConfigCommand;
using Melmevo.VBox.Setup.RPCs.CanHubRidbe;
using Melmevo.VBox.Setup.RPCs.SetAdasPedestrianOffsetModuleRidbe;
using Melmevo.VBox.Setup.RPCs.WriteAdasTrackAndCalibrationsModuleRidbe;
using Melmevo.VBox.Setup.RPCs.CornerInfoModuleRidbe;
using Melmevo.VBox.Setup.RPCs.SensorRegister_Ridbe;
using System.Threading.Tasks;
using Melmevo.Setup.ModulesBase;
using Melmevo.Setup.Eeprom;
using Melmevo.VBox.Setup.Models.Adas;
using Melmevo.Comms;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, ISupportsPitchRollCalibration, IRobotSetup, IVBoxApi, IKalmanFilter, IAdasV2, IAdas, ICanPassThrough, IRealTimeClock, IOutputConfigure, IFrontPanel, IBluetooth, IGetRevisions, IExternalBattery, IDebugMode, IElevationMask, ICurrentUniversalLeapSeconds, ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules, IDualAntenna, ISupportsInternalA2DCalibration, ICanBusUsage, IRobotBlend, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region Properties

        #region IRobotSetup Implementation

        RobotVehicleType IRobotSetup.VehicleType
        {
            get => vehicleType;
            set
            {
                if (value != vehicleType)
                {
                    vehicleType = value;
                    RaisePropertyChanged(nameof(IRobotSetup.VehicleType));
                    // A point counts as unset when both its X and Y equal the PointNotSet
                    // sentinel, and Z is not compared. Switching to Pedestrian then gives the
                    // target a fresh AdasPoint, while a point that was already set is kept.
                    if (vehicleType == RobotVehicleType.Pedestrian && Robot.AbdPedestrianCollisionPoint.X == AdasPoint.PointNotSet.X && Robot.AbdPedestrianCollisionPoint.Y == AdasPoint.PointNotSet.Y)
                    {
                        Robot.AbdPedestrianCollisionPoint = new AdasPoint();
                    }
                }
            }
        }
        /// <summary>
        /// Explicit interface members can only be reached through an interface-typed reference, so
        /// this cast of this lets the class read and write its own IRobotSetup members.
        /// </summary>
        private IRobotSetup Robot => this; 
        #endregion

        private ICommand DisableRobotModeCommand { get; set; }

        private ICommand SaveSetupForAbdPedestrianTargetCommand { get; set; }
        private ICommand SendSetupToAbdPedestrianTargetCommand { get; set; }
        private ICommand LoadSetupForAbdPedestrianTargetCommand { get; set; }
        #endregion Properties

        #region Methods

        #region IRobotSetup Implementation
        void IRobotSetup.Initialize()
        {
            // Any RobotMode sent on the default messenger now sets Robot.Mode through
            // OnRobotModeSet.
            Messenger.Default.Register<RobotMode>(this, OnRobotModeSet);
            DisableRobotModeCommand = new MelmevoCommand(ExecuteDisableRobotMode, CanDisableRobotMode);
            SaveSetupForAbdPedestrianTargetCommand = new MelmevoCommand(ExecuteSaveSetupForAbdPedestrianTarget, CanSaveSetupForAbdPedestrianTarget);
            LoadSetupForAbdPedestrianTargetCommand = new MelmevoCommand(ExecuteLoadSetupForAbdPedestrianTarget, CanLoadSetupForAbdPedestrianTarget);
            SendSetupToAbdPedestrianTargetCommand = new MelmevoCommand(ExecuteSendSetupToAbdPedestrianTarget, CanSendSetupToAbdPedestrianTarget);
            // CheckInitalSettings assigns Robot.AbdPedestrianCollisionPoint, so the handler on the
            // next line attaches to the point object that call leaves in place.
            CheckInitalSettings();
            (Robot.AbdPedestrianCollisionPoint as BasePropertyChanged).PropertyChanged += AbdPedestrianCollisionPoint_PropertyChanged;
        }

        /// <summary>
        /// Edits to the point's own coordinates are reported as a change of the whole
        /// AbdPedestrianCollisionPoint property, so bindings to that property refresh.
        /// </summary>
        private void AbdPedestrianCollisionPoint_PropertyChanged(object sender, PropertyChangedEventArgs e) => RaisePropertyChanged(nameof(IRobotSetup.AbdPedestrianCollisionPoint));

        /// <summary>
        /// Records the current selection as the baseline for later comparisons. The collision point
        /// is copied into a new AdasPoint so that edits to the live point leave the snapshot
        /// unchanged. RobotSettingsToCheck is reset to All so that every setting group is watched
        /// again.
        /// </summary>
        private void UpdateOldRobotMode()
        {
            OldRobotMode = Robot.Mode;
            OldRobotSubMode = Robot.SubMode;
            OldRobotVehicleType = Robot.VehicleType;
            OldRobotAdbPedestrianCollisionPoint = new AdasPoint(Robot.AbdPedestrianCollisionPoint.X, Robot.AbdPedestrianCollisionPoint.Y, Robot.AbdPedestrianCollisionPoint.Z);
            RobotSettingsToCheck = RobotSettingToCheck.All;
        }

        bool CanTransmittedIdentifierWarningShown { get; set; }
        bool CanPassThroughWarningShown { get; set; } 

        /// <summary>
        /// Checks are skipped while auto-update is suppressed, while loading, writing or surveying
        /// the local datum, when the mode is Disabled, or when this setting group's flag has
        /// already been cleared.
        /// </summary>
        private void AreRobotModeSettingsStillOk(RobotSettingToCheck setting)
        {
            if (!PreventAutoUpdateOfSettingsToUnit && !IsLoadingSettings && !IsWritingToUnit && RobotSettingsToCheck.HasFlag(setting) && Robot.Mode != RobotMode.Disabled && !IsSurveyingLocalDatum)
            {
                // This all-Disabled default cannot match the selection, because Disabled is
                // excluded above. A mode without a check branch is therefore always reported as
                // broken.
                var result = (RobotMode.Disabled, RobotSubMode.Disabled, RobotVehicleType.Disabled);
                if (Robot.Mode == RobotMode.Humanetics)
                {
                    result = CheckForHumanetics();
                }
                else if (Robot.Mode == RobotMode.Elririx)
                {
                    result = CheckForElririx();
                }
                else if (Robot.Mode == RobotMode.Abd)
                {
                    // Abd covers the stored values 4, 5 and 6, so the stored number is passed on
                    // to tell the variants apart.
                    result = CheckForAbd(_model.eeprom.RobotConfig.Mode);
                }
                if (Robot.Mode != result.Item1 || Robot.SubMode != result.Item2 || Robot.VehicleType != result.Item3)
                {
                    // When the edit deselects every CAN transmit or pass-through identifier and
                    // that warning has already been shown once, the prompt is skipped so the user
                    // is not asked again for the same action.
                    if ((setting == RobotSettingToCheck.CanTransmittedIdentifiers && Robot.IsDeselectingAllCanTxIdentifiers && CanTransmittedIdentifierWarningShown) ||
                        (setting == RobotSettingToCheck.CanPassThrough && Robot.IsDeselectingAllCanPassThroughTxIdentifiers && CanPassThroughWarningShown))
                    {
                        UpdateOldRobotMode(true);
                    }
                    else if (ShowMessageBoxAlwaysOnTop(string.Format(VBox3iResources.RobotModeSettingsChangedWarning, RobotModeDescription, RobotSettings.GetRobotSettingToCheckDescription(setting)) + Environment.NewLine + Environment.NewLine + Strings.ContinueQuery,
                        Strings.Warning,
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // Answering Yes clears only this group's flag, so further edits in that
                        // group go unchecked until UpdateOldRobotMode sets the flags back to All.
                        RobotSettingsToCheck &= ~setting;
                    }
                    else
                    {
                        // Answering No for a deselect-all edit marks that warning as shown, so the
                        // branch above handles the next such edit without a prompt.
                        if (setting == RobotSettingToCheck.CanTransmittedIdentifiers && Robot.IsDeselectingAllCanTxIdentifiers)
                            CanTransmittedIdentifierWarningShown = true;
                        else if (setting == RobotSettingToCheck.CanPassThrough && Robot.IsDeselectingAllCanPassThroughTxIdentifiers)
                            CanPassThroughWarningShown = true;
                        UpdateOldRobotMode(true);
                    }
                }
            }
        }

        (RobotConfig_t settings, bool isNoisyImu) IRobotSetup.GetRcfSettings() => (_model.eeprom.RobotConfig, ((int)_model.eeprom.ImuIntegrationSettings.StatusBits & 2) == 2);

        /// <summary>
        /// The mode is copied only when loadTargetSettings is false; the load command passes true,
        /// which keeps the current mode. Track point 1 goes to the local datum properties, and
        /// track point 2 is written straight into the EEPROM image.
        /// </summary>
        void IRobotSetup.OnRcfFileLoaded(RobotConfig_t settings, bool isNoisyImu, bool loadTargetSettings)
        {
            if (!loadTargetSettings)
                _model.eeprom.RobotConfig.Mode = settings.Mode;

            LocalDatumLatitudeRadians = settings.TrackPt1.LatRad;
            LocalDatumLongitudeRadians = settings.TrackPt1.LngRad;
            LocalDatumAltitude = settings.TrackPt1.Alt;

            _model.eeprom.RobotConfig.TrackPt2.LatRad = settings.TrackPt2.LatRad;
            _model.eeprom.RobotConfig.TrackPt2.LngRad = settings.TrackPt2.LngRad;
            _model.eeprom.RobotConfig.TrackPt2.Alt = settings.TrackPt2.Alt;

            // LocalDatumHeading is notified explicitly after TrackPt2 has been written directly
            // into the EEPROM image.
            RaisePropertyChanged(nameof(LocalDatumHeading));

            // Bit value 2 of StatusBits is the same noisy-IMU bit that GetRcfSettings and
            // CheckForHumanetics read. For example, StatusBits 5 becomes 7 when the bit is set,
            // and 7 becomes 5 when it is cleared.
            if(isNoisyImu)
            {
                _model.eeprom.ImuIntegrationSettings.StatusBits = (DataTypes.ByteSwapped.Int32)((int)_model.eeprom.ImuIntegrationSettings.StatusBits | 2);
            }
            else
            {
                _model.eeprom.ImuIntegrationSettings.StatusBits = (DataTypes.ByteSwapped.Int32)((int)_model.eeprom.ImuIntegrationSettings.StatusBits & ~2);
            }
            // The task sleeps PreviewTimerUpdate between checks until RefreshingModules is false,
            // so the state is derived from the settings as they stand once the refresh ends. The
            // caller returns before this completes.
            Task.Factory.StartNew(() =>
            {
                while (RefreshingModules)
                    System.Threading.Thread.Sleep(PreviewTimerUpdate);
                CheckInitalSettings();
            });
        }

        /// <summary>
        /// Maps the stored numeric mode to a robot mode: 2 or 3 are checked as Humanetics, 1 as
        /// Elririx, and 4, 5 or 6 as Abd. Zero means disabled and leaves the mode unchanged.
        /// </summary>
        private void CheckInitalSettings()
        {
            var robot = Robot;
            // The mode is stored as a byte-swapped single and compared as a float against whole
            // numbers. Only the Abd branch sets VehicleType. When a check fails, its all-Disabled
            // result sets the mode to Disabled even though a nonzero value is stored.
            if ((float)_model.eeprom.RobotConfig.Mode != 0f)
            {
                if ((float)_model.eeprom.RobotConfig.Mode == Convert.ToSingle(3) || (float)_model.eeprom.RobotConfig.Mode == Convert.ToSingle(2))
                {
                    var result = CheckForHumanetics();
                    robot.Mode = result.Item1;
                    robot.SubMode = result.Item2;
                }
                else if ((float)_model.eeprom.RobotConfig.Mode == Convert.ToSingle(1))
                {
                    var result = CheckForElririx();
                    robot.Mode = result.Item1;
                    robot.SubMode = result.Item2;
                }
                else if ((float)_model.eeprom.RobotConfig.Mode == Convert.ToSingle(5) || (float)_model.eeprom.RobotConfig.Mode == Convert.ToSingle(4)
                            || (float)_model.eeprom.RobotConfig.Mode == Convert.ToSingle(6))
                {
                    var result = CheckForAbd(_model.eeprom.RobotConfig.Mode);
                    robot.Mode = result.Item1;
                    robot.SubMode = result.Item2;
                    robot.VehicleType = result.Item3;
                }
            }
            // Any vehicle other than Pedestrian gets the PointNotSet sentinel. A pedestrian gets
            // its point from the stored offset, with xLng, yLat and zUp mapped to X, Y and Z.
            Robot.AbdPedestrianCollisionPoint = Robot.VehicleType != RobotVehicleType.Pedestrian ? AdasPoint.PointNotSet :
                new AdasPoint((float)_model.eeprom.RobotConfig.PedestrianOffset.xLng,
                                 (float)_model.eeprom.RobotConfig.PedestrianOffset.yLat,
                                 (float)_model.eeprom.RobotConfig.PedestrianOffset.zUp);

            // The snapshot is taken last, so it holds the derived state that later edits are
            // compared against.
            UpdateRobotSummary();
            UpdateOldRobotMode();
        }

        /// <summary>
        /// Settings are first reset by DisableRobotModeSettings and then reapplied by the Set
        /// method for the selected mode, which reports whether an update is needed; Disabled always
        /// needs one. PreventAutoUpdateOfSettingsToUnit is set first so that these writes do not
        /// trigger AreRobotModeSettingsStillOk. This method clears it again only when no EEPROM
        /// write follows.
        /// </summary>
        private bool UpdateRobotModeSettings(bool writeToEeprom, bool localDatumSurveyRequired, bool onNewThread, bool userHasCancelledChanges)
        {
            PreventAutoUpdateOfSettingsToUnit = true;
            var updateRequired = false;
            DisableRobotModeSettings();
            var robot = Robot;
            switch (robot.Mode)
            {
                case RobotMode.Abd:
                    updateRequired = SetAbd(robot.SubMode, robot.VehicleType, userHasCancelledChanges);
                    break;

                case RobotMode.Humanetics:
                    updateRequired = SetHumanetics(robot.SubMode, userHasCancelledChanges);
                    break;

                case RobotMode.Elririx:
                    updateRequired = SetElririx(userHasCancelledChanges);
                    break;

                case RobotMode.Disabled:
                    updateRequired = true;
                    break;
            }
            if (updateRequired)
            {
                UpdateRobotSummary();
            }
            if (updateRequired & writeToEeprom)
            {
                // With onNewThread true, the write is started and not awaited, so the returned
                // value does not mean the write has finished.
                if (onNewThread)
                {
                    Task.Factory.StartNew(
                () => UpdateEepromTask(IsContinuousOutput, localDatumSurveyRequired));
                }
                else
                    UpdateEepromTask(IsContinuousOutput, localDatumSurveyRequired);
            }
            else
            {
                PreventAutoUpdateOfSettingsToUnit = false;
            }
            return updateRequired;
        }

        /// <summary>
        /// Interface callers always get the threaded write path.
        /// </summary>
        bool IRobotSetup.UpdateModeSettings(bool writeToEeprom, bool localDatumSurveyRequired, bool userHasCancelledChanges) => UpdateRobotModeSettings(writeToEeprom, localDatumSurveyRequired, true, userHasCancelledChanges);

        void IRobotSetup.UpdateAvailableModes() => RaisePropertyChanged(nameof(IRobotSetup.AvailableModes));

        /// <summary>
        /// Disabling is offered only for Abd sled with sub-mode Off, or for Humanetics
        /// ROBOST_D_Noisy.
        /// </summary>
        private bool CanDisableRobotMode(object param)
            => (Robot.Mode == RobotMode.Abd && Robot.SubMode == RobotSubMode.Off && Robot.VehicleType == RobotVehicleType.Sled)
            || (Robot.Mode == RobotMode.Humanetics && Robot.SubMode == RobotSubMode.ROBOST_D_Noisy);
        private bool CanSaveSetupForAbdPedestrianTarget(object param) => Robot.Mode == RobotMode.Abd && Robot.SubMode == RobotSubMode.Off && Robot.VehicleType == RobotVehicleType.Pedestrian;
        private bool CanSendSetupToAbdPedestrianTarget(object param) => Robot.Mode == RobotMode.Abd && Robot.SubMode == RobotSubMode.Off && Robot.VehicleType == RobotVehicleType.Pedestrian;
        private bool CanLoadSetupForAbdPedestrianTarget(object param) => Robot.Mode == RobotMode.Abd && Robot.SubMode == RobotSubMode.Off && Robot.VehicleType == RobotVehicleType.Sled;

        private void DisableRobotModeSettings()
        {
            // This clears the noisy-IMU bit, zeroes the stored mode and sets the pedestrian offset
            // back to its sentinel, giving a clean baseline before a Set method applies
            // mode-specific values.
            _model.eeprom.ImuIntegrationSettings.StatusBits = (DataTypes.ByteSwapped.Int32)((int)_model.eeprom.ImuIntegrationSettings.StatusBits & ~2);

            _model.eeprom.RobotConfig.Mode = (DataTypes.ByteSwapped.Single)0f;
            _model.eeprom.RobotConfig.PedestrianOffset = ENUpoint_t.PointNotSet;
        }
        #endregion IRobotSetup Implementation

        private void ExecuteDisableRobotMode(object param) => Robot.Mode = RobotMode.Disabled;

        /// <summary>
        /// The can-execute rule is checked again here. Unsaved changes are first written on a
        /// worker thread with onNewThread false, so the write finishes inside the awaited call. The
        /// setup is sent only if HasChanged is false afterwards; otherwise the user is asked to try
        /// again.
        /// </summary>
        private async void ExecuteSendSetupToAbdPedestrianTarget(object param)
        {
            if (CanSendSetupToAbdPedestrianTarget(param))
            {
                IsBusy = true;
                if (Robot.HasChanged)
                {
                    var updated = await Task.Run(() => UpdateRobotModeSettings(true, false, false, false));
                    IsBusy = true;
                }
                var result = false;
                if (!Robot.HasChanged)
                {
                    // A false result shows a message that points the user to radio-communication
                    // troubleshooting.
                    result = await Port.SendSetupToAbdPedestrianTarget();
                    IsBusy = false;
                    if (result)
                    {
                        Messenger.Default.Send(
                            new InformationMessage(
                                        BaseModulesResources.SetupSentToAbdPedestrianTarget,
                                        BaseModulesResources.Information), "SlidingInformationMessage");
                    }
                    else
                    {
                        MessageBoxMessage message = new MessageBoxMessage(null)
                        {
                            Buttons = MessageBoxButton.OK,
                            Title = BaseModulesResources.Information,
                            Text = BaseModulesResources.ErrorSendingABDPedestrianSetupToTarget,
                            Hyperlink = ("https://help.example/adas-troubleshooting/common-issues", BaseModulesResources.ErrorSendingAdasSetupToTargetsCheckRadioCommunications),
                            CloseButtonVisibility = Visibility.Collapsed
                        };

                        Messenger.Default.Send(
                            message,
                            "SlidingMessageBoxMessage");
                    }
                }
                else
                {
                    IsBusy = false;
                    MessageBoxMessage message = new MessageBoxMessage(null)
                    {
                        Buttons = MessageBoxButton.OK,
                        Title = BaseModulesResources.Information,
                        Text = BaseModulesResources.ErrorWritingToUnitTryAgain,
                        CloseButtonVisibility = Visibility.Collapsed
                    };

                    Messenger.Default.Send(
                        message,
                        "SlidingMessageBoxMessage");

                }
            }
        }

        private void ExecuteLoadSetupForAbdPedestrianTarget(object param)
        {
            // Passing true as loadTargetSettings makes OnRcfFileLoaded keep the current mode and
            // load only the track and IMU values.
            new RcfFile().LoadAdasSettings(this, true);
        }
        /// <summary>
        /// Stored values map as follows: 4 goes to VehiclePedestrianConfiguration, 5 to CheckAbd
        /// and 6 to PedestrianTargetConfiguration. Any other value yields all Disabled.
        /// </summary>
        private (RobotMode robotMode, RobotSubMode subMode, RobotVehicleType vehicleType) CheckForAbd(DataTypes.ByteSwapped.Single mode)
        {
            if ((float)mode == Convert.ToSingle(4))
            {
                return VehiclePedestrianConfiguration();
            }
            else if ((float)mode == Convert.ToSingle(5))
            {
                return CheckAbd();
            }
            else if ((float)mode == Convert.ToSingle(6))
            {
                return PedestrianTargetConfiguration();
            }
            return (RobotMode.Disabled, RobotSubMode.Disabled, RobotVehicleType.Disabled);
        }

        /// <summary>
        /// Humanetics first needs Rabbit GPS optimisation and DGPS at 9600 baud, a log rate equal
        /// to PreviewTimerUpdate, IMU use, low-dynamics mode, and CAN identifiers 0x308, 0x309 and
        /// 0x314.
        /// </summary>
        private (RobotMode, RobotSubMode, RobotVehicleType) CheckForHumanetics()
        {
            if (Robot_GPSOptimisation == GpsOptimisation.UsingRabbit
            && LogOptions.LogRate == (LogRate)PreviewTimerUpdate
            && Gps.Dgps.Mode == DgpsMode.Rabbit
            && Gps.Dgps.BaudRate == DgpsBaudRate.Bps9600
            && KalmanFilter.IsImuInUse
            && Robot_IsAdasLowDynamicsMode
            && AreCanOptionsCorrect(true, new List<uint> { 0x308, 0x309, 0x314 }))
            {
                // The noisy-IMU bit picks the sub-mode. With the bit set, roof mount and blend
                // must both be off, giving ROBOST_D_Noisy. With the bit clear, both must be on,
                // giving ROBOST_ND_Noisy. Mixed combinations fall through to Disabled.
                if (((int)_model.eeprom.ImuIntegrationSettings.StatusBits & 2) == 2)
                {
                    if (!KalmanFilter.RoofMountOptions.IsInUse && !RobotBlend)
                    {
                        return new ValueTuple<RobotMode, RobotSubMode, RobotVehicleType>(RobotMode.Humanetics, RobotSubMode.ROBOST_D_Noisy, RobotVehicleType.Disabled);
                    }
                }
                else
                {
                    if (KalmanFilter.RoofMountOptions.IsInUse && RobotBlend)
                    {
                        return new ValueTuple<RobotMode, RobotSubMode, RobotVehicleType>(RobotMode.Humanetics, RobotSubMode.ROBOST_ND_Noisy, RobotVehicleType.Disabled);
                    }
                }
            }

            return (RobotMode.Disabled, RobotSubMode.Disabled, RobotVehicleType.Disabled);
        }

        /// <summary>
        /// Elririx needs Rabbit DGPS, IMU use, blend, low-dynamics mode, CAN identifiers 0x314,
        /// 0x329 and 0x32A, and pass-through of identifier 0x600 carrying record 13 with value 1.
        /// </summary>
        private (RobotMode, RobotSubMode, RobotVehicleType) CheckForElririx()
        {
            // Unlike Humanetics, this check does not require a DGPS baud rate, and it requires
            // blend instead of testing the noisy-IMU bit.
            if (Robot_GPSOptimisation == GpsOptimisation.UsingRabbit
            && LogOptions.LogRate == (LogRate)PreviewTimerUpdate
            && Gps.Dgps.Mode == DgpsMode.Rabbit
            && KalmanFilter.IsImuInUse
            && RobotBlend
            && Robot_IsAdasLowDynamicsMode
            && AreCanOptionsCorrect(true, new List<uint> { 0x314, 0x329, 0x32A })
            && IsImuAndCanPassThroughCorrect(true, true, new List<(uint, bool, List<(VbbFile.RecordId, byte)>)>
            { (0x600, false, new List<(VbbFile.RecordId, byte) >{ ((VbbFile.RecordId)13, (byte)1)}) })
            )
            {
                return new ValueTuple<RobotMode, RobotSubMode, RobotVehicleType>(RobotMode.Elririx, RobotSubMode.Disabled, RobotVehicleType.Disabled);
            }
            return (RobotMode.Disabled, RobotSubMode.Disabled, RobotVehicleType.Disabled);
        }

        /// <summary>
        /// Handler for RobotMode messages registered in Initialize; it goes through the interface
        /// setter like a user selection does.
        /// </summary>
        private void OnRobotModeSet(RobotMode newMode) => Robot.Mode = newMode;
        #endregion Methods
    }
}
