namespace Melmevo.TestConditions
{
    using System.Configuration;

    /// <summary>
    /// Settings for Continuous Accel Offset Average Calibration Settings
    /// </summary>
    public class ContinuousAccelOffsetAverageValueCalibrationSettings : AccelDecelCalibrationBaseSettings
    {
        /// <summary>
        /// Singleton so can only create one instance
        /// </summary>
        private static CalibrationSettings instance = new ContinuousAccelOffsetAverageValueCalibrationSettings();

        /// <summary>
        /// Prevents a default instance of the <see cref="ContinuousAccelOffsetAverageValueCalibrationSettings"/> class from being created.
        /// </summary>
        private ContinuousAccelOffsetAverageValueCalibrationSettings()
        {
        }

        /// <summary>
        /// Gets or sets the time required before starting to calibrate.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("2.0")]
        public override double DurationTimeSeconds
        {
            get
            {
                return (double)this["DurationTimeSeconds"];
            }

            set
            {
                this["DurationTimeSeconds"] = (double)value;
            }
        }

        /// <summary>
        /// Gets an instance of the CalibrationSettings object.
        /// </summary>
        public static CalibrationSettings Instance
        {
            get
            {
                return instance;
            }
        }
    }
}
