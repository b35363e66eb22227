namespace Melmevo.TestConditions
{
    using System.Configuration;

    /// <summary>
    /// Settings for Constant Speed Offset Average Calibration
    /// </summary>
    public class CoastdownWindSpeedCalibrationSettings : ConstantSpeedCalibrationBaseSettings
    {
        /// <summary>
        /// Singleton so can only create one instance
        /// </summary>
        private static CalibrationSettings instance = new CoastdownWindSpeedCalibrationSettings();

        /// <summary>
        /// Prevents a default instance of the <see cref="CoastdownWindSpeedCalibrationSettings"/> class from being created.
        /// </summary>
        private CoastdownWindSpeedCalibrationSettings()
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
        [DefaultSettingValue("80.4672")]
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
        [DefaultSettingValue("2.0")]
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

        /// <summary>
        /// Changing this clears any coastdown calibration in progress, through the handler in that
        /// calibration's constructor.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("2")]
        public int NumberOfRuns
        {
            get
            {
                return (int)this[nameof(this.NumberOfRuns)];
            }

            set
            {
                this[nameof(this.NumberOfRuns)] = value;
            }
        }

        /// <summary>
        /// When true, channel averages are taken with the CoastdownSaeJ2263 routine, which also
        /// uses the sample rate, instead of a plain mean.
        /// </summary>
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
