namespace Melmevo.VBox.Setup
{
    using Core;

    /// <summary>
    /// Determines the current calibration status to display on the UI.
    /// </summary>
    public enum CalibrationStatusType
    {
        /// <summary>
        /// The system is not performing any calibration. Either no calibration has been done or the calibration has been aborted.
        /// </summary>
        [LocalizableDescription("CalibrationStatusType_Ready", typeof(Properties.BaseModulesResources))]
        Ready,

        /// <summary>
        /// The system is performing a calibration or the logger is initialising.
        /// </summary>
        [LocalizableDescription("CalibrationStatusType_Running", typeof(Properties.BaseModulesResources))]
        Running,

        /// <summary>
        /// The system has completed a calibration. Either the logger is initialised or a manual calibration was performed.
        /// </summary>
        [LocalizableDescription("CalibrationStatusType_Complete", typeof(Properties.BaseModulesResources))]
        Complete,

        /// <summary>
        /// The calibration was performed, but was cancelled. Typically this is because the logger was not stationary for the initial calibration.
        /// </summary>
        [LocalizableDescription("CalibrationStatusType_Cancelled", typeof(Properties.BaseModulesResources))]
        Cancelled,

        /// <summary>
        /// The logger has failed to initialise and apply the calibration values.
        /// Typically this is because other settings in the logger were incorrect, or performing an initialisation with other variables was not possible. 
        /// The most likely cause is that the "Use IMU" was not enabled.
        /// </summary>
        [LocalizableDescription("CalibrationStatusType_NotInitialised", typeof(Properties.BaseModulesResources))]
        NotInitialised,

        /// <summary>
        /// The logger is applying new IMU calibration settings, but is not initialising.
        /// </summary>
        [LocalizableDescription("CalibrationStatusType_UpdatingImuSettings", typeof(Properties.BaseModulesResources))]
        UpdatingImuSettings,

        /// <summary>
        /// The logger is applying new dual antenna settings.
        /// </summary>
        UpdatingDualAntennaSettings,

        /// <summary>
        /// The logger is waiting for the speed to increase to perform the calibration.
        /// </summary>
        [LocalizableDescription("CalibrationStatusType_WaitingForInitialisation", typeof(Properties.BaseModulesResources))]
        WaitingForInitialisation,

        /// <summary>
        /// The data exists but the logger does not settings to be initialised. Therefore we won't know if it was calibrated or not.
        /// </summary>
        [LocalizableDescription("CalibrationStatusType_NotApplicable", typeof(Properties.BaseModulesResources))]
        NotApplicable,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        CalibrationCompleteNotSaved,

        // the VBOX 4 module's (091) names: writing the dual antenna settings, and no calibration known (README)
        Writing = UpdatingDualAntennaSettings,
        Unknown = -1,
        // the VBOX 3i v2 setup UI's (052) names: the same values as above where they mean the same, new ones otherwise (README)
        Calibrated = Complete,
        Calibrating = Running,
        NoCalibration = NotInitialised,
        Pass = Complete,
    };
}
