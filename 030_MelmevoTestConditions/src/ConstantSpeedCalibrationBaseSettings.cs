namespace Melmevo.TestConditions
{
    using Melmevo.DataTypes;
    using System;
    using System.Configuration;

    /// <summary>
    /// Settings for ConstantSpeedCalibrationBaseSettings Class.
    /// </summary>
    public abstract class ConstantSpeedCalibrationBaseSettings : CalibrationSettings
    {
        /// <summary>
        /// Gets the calibration range as defined by the <see cref="SpeedKmh"/> plus or minus <see cref="SpeedToleranceKmh"/>.
        /// </summary>
        public Range<double> CalibrationRange
        {
            get
            {
                // Inclusive band of SpeedKmh ± SpeedToleranceKmh, e.g. 20.0 ± 2.0 gives 18 to 22
                // km/h.
                return new Range<double>(this.SpeedKmh - this.SpeedToleranceKmh, this.SpeedKmh + this.SpeedToleranceKmh);
            }
        }

        /// <summary>
        /// Gets or sets the speed to use for Constant Speed Offset Average Calibration.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("20.0")]
        public virtual double SpeedKmh
        {
            get
            {
                return (double)this["SpeedKmh"];
            }

            set
            {
                this["SpeedKmh"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the tolerance of the speed to use for Constant Speed Offset Average Calibration.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("2.0")]
        public virtual double SpeedToleranceKmh
        {
            get
            {
                return (double)this["SpeedToleranceKmh"];
            }

            set
            {
                this["SpeedToleranceKmh"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the time to wait before starting to calibrate.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("5.0")]
        public double SteadySpeedTimeSeconds
        {
            get
            {
                return (double)this["SteadySpeedTimeSeconds"];
            }

            set
            {
                this["SteadySpeedTimeSeconds"] = value;
            }
        }
    }
}
