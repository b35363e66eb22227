namespace Melmevo.TestConditions
{
    using System.Configuration;

    /// <summary>
    /// Settings for Constant Speed Offset Average Calibration
    /// </summary>
    public class ConstantSpeedOffsetAverageValueCalibrationSettings : ConstantSpeedCalibrationBaseSettings
    {
        /// <summary>
        /// Singleton so can only create one instance
        /// </summary>
        private static CalibrationSettings instance = new ConstantSpeedOffsetAverageValueCalibrationSettings();

        /// <summary>
        /// Prevents a default instance of the <see cref="ConstantSpeedOffsetAverageValueCalibrationSettings"/> class from being created.
        /// </summary>
        private ConstantSpeedOffsetAverageValueCalibrationSettings()
        {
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

        /// <summary>
        /// Gets or sets the speed to use for Constant Speed Offset Average Calibration
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("0.0")]
        public override double SpeedKmh
        {
            get
            {
                return (double)this["SpeedKmh"];
            }

            set
            {
                this["SpeedKmh"] = (double)value;
            }
        }

        /// <summary>
        /// Gets or sets the tolerance of the speed to use for Constant Speed Offset Average Calibration
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("1.0")]
        public override double SpeedToleranceKmh
        {
            get
            {
                return (double)this["SpeedToleranceKmh"];
            }

            set
            {
                this["SpeedToleranceKmh"] = (double)value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        public bool LegacyMode
        {
            get
            {
                return (bool)this[nameof(this.LegacyMode)];
            }

            set
            {
                this[nameof(this.LegacyMode)] = value;
            }
        }
    }
}
