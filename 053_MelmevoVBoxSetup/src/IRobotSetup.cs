using Melmevo.VBox.Setup.Eeprom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Robot mode, sub-mode and vehicle type selection, plus settings transfer for the eeprom and
    /// setup files.
    /// </summary>
    public interface IRobotSetup
    {
        /// <summary>
        /// Set when robot settings differ from those last loaded.
        /// </summary>
        bool HasChanged { get; }

        RobotMode Mode { get; set; }

        RobotSubMode SubMode { get; set; }

        RobotVehicleType VehicleType { get; set; }

        /// <summary>
        /// Available sub-modes and vehicle types are enumerables and may depend on the mode chosen.
        /// </summary>
        ReadOnlyCollection<RobotMode> AvailableModes { get; }

        IEnumerable<RobotSubMode> AvailableSubModes { get; }

        IEnumerable<RobotVehicleType> AvailableVehicleTypes { get; }

        /// <summary>
        /// Used to disbale the robot in firmware, due to a known hardware issue.
        /// </summary>
        ICommand Disable { get; }

        /// <summary>
        /// Returns whether to go on when the selection is not complete.
        /// </summary>
        bool ContinueWhenSelectionIncomplete();

        /// <summary>
        /// These flags mark that a bulk deselection of each kind of CAN transmit identifier is
        /// under way.
        /// </summary>
        bool IsDeselectingAllCanTxIdentifiers { get; set; }

        bool IsDeselectingAllCanPassThroughTxIdentifiers { get; set; }

        bool IsDeselectingAllImuCanTxIdentifiers { get; set; }

        /// <summary>
        /// Will be null when the command is not to be shown.
        /// </summary>
        ICommand LoadSetupForAbdPedestrianTarget { get; }

        /// <summary>
        /// Will be null when the command is not to be shown.
        /// </summary>
        ICommand SaveSetupForAbdPedestrianTarget { get; }

        /// <summary>
        /// Will be null when the command is not to be shown or the adaptive target has not been loaded (M44).
        /// </summary>
        ICommand SendSetupToAbdPedestrianTarget { get; }

        /// <summary>
        /// Only used when an Adaptive Target is being used.
        /// </summary>
        AdasPoint AbdPedestrianCollisionPoint { get; set; }

        /// <summary>
        /// True when the ADAS low dynamics mode is in use.
        /// </summary>
        bool IsAdasLowDynamicsMode { get; }

        /// <summary>
        /// Initialises the robot setup state.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Applies settings read from a loaded file; the flags pass the noisy IMU state and whether
        /// to set the robot node.
        /// </summary>
        void OnRcfFileLoaded(RobotConfig_t settings, bool isNoisyImu, bool setRobotNode);

        /// <summary>
        /// Updates the available modes that are supported. Should check <see cref="VBoxApiChannelBase.CanPassThroughUsage"/> on <see cref="IVBoxApiModule.Channels"/>.
        /// </summary>
        void UpdateAvailableModes();

        (RobotConfig_t settings, bool isNoisyImu) GetRcfSettings();

        /// <summary>
        /// Updates the firmwares version of the settings for the robot.
        /// </summary>
        /// <param name="writeSettingToEeprom">Whether the settings should be written</param>
        /// <param name="localDatumSurveyRequired">Whether the local datum settings should be written</param>
        /// <param name="userHasCancelledChanges">Whether the user has cancelled over writing any of the existing settings</param>
        /// <returns></returns>
        bool UpdateModeSettings(bool writeSettingToEeprom, bool localDatumSurveyRequired, bool userHasCancelledChanges);

        /// <summary>
        /// Returns whether the IMU integration status may be changed to the given value.
        /// </summary>
        bool CanModifyImuIntegrationStatus(bool value);
    }
}
