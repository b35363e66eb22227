namespace Melmevo.VBox.Setup
{
    public interface ISupportsPitchRollCalibration
    {
        /// <summary>
        /// Method to tell whether a device has stationary roll and pitch calibration collection
        /// </summary>
        bool CanPerformPitchRollCalibration();

        /// <summary>
        /// Updates settings required for the given device for the stationary pitch roll calibration process to work.
        /// </summary>
        void UpdateRequiredSettingsToEnablePitchRollCalibration();
    }
}
