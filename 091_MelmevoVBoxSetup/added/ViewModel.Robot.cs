using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.Core.Windows;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The robot set-up of the VBOX 4 (IRobotSetup), which none of the module's files holds: written
    /// after the VBOX 3i module's copy (050, ViewModel.RobotSetup.cs and ViewModel.cs) for the modes the
    /// VBOX 4 files name. The mode is kept in the image's RobotConfig.Mode as the RobotMode value
    /// (the files compare it so, ViewModel.VBoxCan.cs); an ABD pedestrian active collision set-up runs
    /// on a dual vehicle and a pedestrian target set-up on the target (ViewModel.SurveyAndSettingsLoad.cs,
    /// ViewModel.KalmanFilter.cs).
    /// </summary>
    public partial class ViewModel
    {
        private ICommand DisableRobotModeCommand { get; set; }

        private ICommand SaveSetupForAbdPedestrianTargetCommand { get; set; }

        private ICommand SendSetupToAbdPedestrianTargetCommand { get; set; }

        private ICommand LoadSetupForAbdPedestrianTargetCommand { get; set; }

        RobotMode IRobotSetup.Mode
        {
            get => this.robotMode;
            set
            {
                this.robotMode = value;
                this.RaisePropertyChanged(nameof(IRobotSetup.Mode));
                this.RaisePropertyChanged(nameof(IRobotSetup.AvailableSubModes));
                this.RaisePropertyChanged(nameof(IRobotSetup.AvailableVehicleTypes));
                // A mode change resets the sub-mode and vehicle type, so no combination left over
                // from the previous mode survives.
                this.Robot.SubMode = RobotSubMode.StandardRobot;
            }
        }

        RobotSubMode IRobotSetup.SubMode
        {
            get => this.robotSubMode;
            set
            {
                this.robotSubMode = value;
                this.RaisePropertyChanged(nameof(IRobotSetup.SubMode));
                this.RaisePropertyChanged(nameof(IRobotSetup.AvailableVehicleTypes));
                this.Robot.VehicleType = this.Robot.AvailableVehicleTypes?.FirstOrDefault() ?? RobotVehicleType.RobotAttachedToVBox;
            }
        }

        RobotVehicleType IRobotSetup.VehicleType
        {
            get => this.vehicleType;
            set
            {
                if (value != this.vehicleType)
                {
                    this.vehicleType = value;
                    this.RaisePropertyChanged(nameof(IRobotSetup.VehicleType));
                }
            }
        }

        ReadOnlyCollection<RobotMode> IRobotSetup.AvailableModes
        {
            get
            {
                var modes = new List<RobotMode> { RobotMode.Disabled, RobotMode.Manual, RobotMode.Nav, RobotMode.Target, RobotMode.VDOC, RobotMode.ABD };

                // A mode no longer offered is disabled, as the VBOX 3i's list does.
                if (!modes.Contains(this.Robot.Mode))
                {
                    this.Robot.Mode = RobotMode.Disabled;
                }

                return new ReadOnlyCollection<RobotMode>(modes);
            }
        }

        IEnumerable<RobotSubMode> IRobotSetup.AvailableSubModes
        {
            get
            {
                switch (this.Robot.Mode)
                {
                    case RobotMode.ABD:
                        return new[] { RobotSubMode.StandardRobot, RobotSubMode.PedestrianActiveCollision };
                    case RobotMode.Target:
                        return new[] { RobotSubMode.StandardRobot, RobotSubMode.Pedestrian };
                    default:
                        // Modes without sub-modes give null, as the VBOX 3i's list does.
                        return null;
                }
            }
        }

        IEnumerable<RobotVehicleType> IRobotSetup.AvailableVehicleTypes
        {
            get
            {
                var robot = this.Robot;
                if (robot.Mode == RobotMode.ABD && robot.SubMode == RobotSubMode.PedestrianActiveCollision)
                {
                    return new[] { RobotVehicleType.Dual, RobotVehicleType.RobotAttachedToVBox };
                }

                if (robot.Mode == RobotMode.Target && robot.SubMode == RobotSubMode.Pedestrian)
                {
                    return new[] { RobotVehicleType.Target };
                }

                return null;
            }
        }

        AdasPoint IRobotSetup.AbdPedestrianCollisionPoint
        {
            get => this.abdPedestrianCollisionPoint;
            set
            {
                this.abdPedestrianCollisionPoint = value;
                this.RaisePropertyChanged(nameof(IRobotSetup.AbdPedestrianCollisionPoint));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        bool IRobotSetup.HasChanged => RobotSetup.HasChanged(this.Robot, this.OldRobotSettings);

        bool IRobotSetup.IsDeselectingAllCanTxIdentifiers { get; set; }

        bool IRobotSetup.IsDeselectingAllCanPassThroughTxIdentifiers { get; set; }

        bool IRobotSetup.IsDeselectingAllImuCanTxIdentifiers { get; set; }

        ICommand IRobotSetup.LoadSetupForAbdPedestrianTarget => this.LoadSetupForAbdPedestrianTargetCommand;

        ICommand IRobotSetup.SendSetupToAbdPedestrianTarget => this.SendSetupToAbdPedestrianTargetCommand;

        void IRobotSetup.Initialize()
        {
            this.DisableRobotModeCommand = new MelmevoCommand(p => RobotSetup.ExecuteDisableRobotMode(this.Robot), p => this.Robot.Mode != RobotMode.Disabled);
            this.SaveSetupForAbdPedestrianTargetCommand = new MelmevoCommand(p => { }, p => false);
            this.SendSetupToAbdPedestrianTargetCommand = new MelmevoCommand(p => { }, p => false);
            this.LoadSetupForAbdPedestrianTargetCommand = new MelmevoCommand(p => { }, p => false);
            this.CheckInitalRobotSettings();
        }

        bool IRobotSetup.ContinueWhenSelectionIncomplete()
        {
            var response = this.ShowMessageBoxAlwaysOnTop(BaseModulesResources.RobotSelectionIncomplete + Environment.NewLine + Environment.NewLine +
                BaseModulesResources.ContinueQuery, BaseModulesResources.Information, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (response == MessageBoxResult.Yes)
            {
                // Each earlier selection is restored if it is still offered; the order matters,
                // because setting the mode resets the sub-mode and the sub-mode the vehicle type.
                var old = this.OldRobotSettings;
                this.Robot.Mode = this.Robot.AvailableModes.Contains(old.Mode) ? old.Mode : RobotMode.Disabled;
                this.Robot.SubMode = this.Robot.AvailableSubModes?.Contains(old.SubMode) == true ? old.SubMode : RobotSubMode.StandardRobot;
                this.Robot.VehicleType = this.Robot.AvailableVehicleTypes?.Contains(old.VehicleType) == true ? old.VehicleType : RobotVehicleType.RobotAttachedToVBox;
                RobotSetup.UpdateSummary(this.Robot, this.RobotSummary);
                return true;
            }

            return false;
        }

        (RobotConfig_t settings, bool isNoisyImu) IRobotSetup.GetRcfSettings() => (this._model.eeprom.RobotConfig, ((int)this._model.eeprom.ImuIntegrationSettings.StatusBits & 2) == 2);

        void IRobotSetup.OnRcfFileLoaded(RobotConfig_t settings, bool isNoisyImu, bool setRobotNode)
        {
            if (!setRobotNode)
            {
                this._model.eeprom.RobotConfig.Mode = settings.Mode;
            }

            this._model.eeprom.RobotConfig.TrackPt1 = settings.TrackPt1;
            this._model.eeprom.RobotConfig.TrackPt2 = settings.TrackPt2;

            // Status bit value 2 marks the noisy IMU option.
            this._model.eeprom.ImuIntegrationSettings.StatusBits = isNoisyImu ?
                (DataTypes.ByteSwapped.Int32)((int)this._model.eeprom.ImuIntegrationSettings.StatusBits | 2) :
                (DataTypes.ByteSwapped.Int32)((int)this._model.eeprom.ImuIntegrationSettings.StatusBits & ~2);

            this.CheckInitalRobotSettings();
        }

        void IRobotSetup.UpdateAvailableModes() => this.RaisePropertyChanged(nameof(IRobotSetup.AvailableModes));

        bool IRobotSetup.UpdateModeSettings(bool writeSettingToEeprom, bool localDatumSurveyRequired, bool userHasCancelledChanges) =>
            this.UpdateRobotModeSettings(writeSettingToEeprom, localDatumSurveyRequired, true, userHasCancelledChanges);

        bool IRobotSetup.CanModifyImuIntegrationStatus(bool value)
        {
            // The robot modes that run on the local datum need the IMU integration; leaving it is
            // confirmed by the user.
            return value || this.Robot.Mode == RobotMode.Disabled || this.RobotConfigContinueWithNewSettingsConfirmation(RobotSettingToCheck.ImuInUse.LocalisedString());
        }

        /// <summary>
        /// Reads the robot mode from the image (its RobotMode value) and takes the read state as
        /// the baseline that later changes are compared against.
        /// </summary>
        private void CheckInitalRobotSettings()
        {
            var stored = (RobotMode)(int)(float)this._model.eeprom.RobotConfig.Mode;
            this.robotMode = this.Robot.AvailableModes.Contains(stored) ? stored : RobotMode.Disabled;
            this.robotSubMode = RobotSubMode.StandardRobot;
            this.vehicleType = RobotVehicleType.RobotAttachedToVBox;
            this.RaisePropertyChanged(nameof(IRobotSetup.Mode));

            this.Robot.AbdPedestrianCollisionPoint = (float)this._model.eeprom.RobotConfig.PedestrianOffset.xLng != ENUpoint_t.NotSet ?
                new AdasPoint((float)this._model.eeprom.RobotConfig.PedestrianOffset.xLng, (float)this._model.eeprom.RobotConfig.PedestrianOffset.yLat, (float)this._model.eeprom.RobotConfig.PedestrianOffset.zUp) :
                AdasPoint.PointNotSet;

            RobotSetup.UpdateSummary(this.Robot, this.RobotSummary);
            this.OldRobotSettings.Update(this.Robot, ref this.RobotSettingsToCheck);
        }

        /// <summary>
        /// Writes the chosen mode to the image and, when asked, the image to the unit
        /// (CompleteRobotSetupUpdate); returns whether the settings changed.
        /// </summary>
        private bool UpdateRobotModeSettings(bool writeToEeprom, bool localDatumSurveyRequired, bool onNewThread, bool userHasCancelledChanges)
        {
            this.PreventAutoUpdateOfSettingsToUnit = true;
            var robot = this.Robot;
            var updateRequired = !userHasCancelledChanges && (float)this._model.eeprom.RobotConfig.Mode != (float)(int)robot.Mode;

            this._model.eeprom.RobotConfig.Mode = (DataTypes.ByteSwapped.Single)(float)(int)robot.Mode;
            this._model.eeprom.RobotConfig.PedestrianOffset = robot.AbdPedestrianCollisionPoint.X == AdasPoint.PointNotSet.X && robot.AbdPedestrianCollisionPoint.Y == AdasPoint.PointNotSet.Y ?
                ENUpoint_t.PointNotSet :
                new ENUpoint_t { xLng = (float)robot.AbdPedestrianCollisionPoint.X, yLat = (float)robot.AbdPedestrianCollisionPoint.Y, zUp = (float)robot.AbdPedestrianCollisionPoint.Z };
            updateRequired |= robot.HasChanged;

            if (updateRequired)
            {
                RobotSetup.UpdateSummary(robot, this.RobotSummary);
            }

            if (updateRequired && writeToEeprom)
            {
                if (onNewThread)
                {
                    Task.Factory.StartNew(() => this.CompleteRobotSetupUpdate(true, localDatumSurveyRequired)).ContinueWith(t => this.PreventAutoUpdateOfSettingsToUnit = false);
                }
                else
                {
                    this.CompleteRobotSetupUpdate(true, localDatumSurveyRequired);
                    this.PreventAutoUpdateOfSettingsToUnit = false;
                }
            }
            else
            {
                this.PreventAutoUpdateOfSettingsToUnit = false;
            }

            return updateRequired;
        }

        /// <summary>
        /// Asks the user to confirm a change that affects the robot mode, as the VBOX 3i does: on
        /// Yes the setting is no longer checked, on No the baseline is taken again (all settings
        /// checked).
        /// </summary>
        private void AreRobotModeSettingsStillOk(RobotSettingToCheck setting)
        {
            if (!this.PreventAutoUpdateOfSettingsToUnit && !this.IsLoadingSettings && this.RobotSettingsToCheck.HasFlag(setting) && this.Robot.Mode != RobotMode.Disabled && !this.IsSurveyingLocalDatum)
            {
                if (RobotSetup.ConfirmUserWantsToContinueWithChangesThatAffectRobotMode(this, this.Robot, setting))
                {
                    this.RobotSettingsToCheck &= ~setting;
                }
                else
                {
                    this.OldRobotSettings.Update(this.Robot, ref this.RobotSettingsToCheck);
                }
            }
        }
    }
}
