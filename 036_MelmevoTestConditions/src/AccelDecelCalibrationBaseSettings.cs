namespace Melmevo.TestConditions
{
    using Newtonsoft.Json;
    using Melmevo.DataSource;

    /// <summary>
    /// AccelDecelCalibrationBaseSettings class.
    /// </summary>
    public abstract class AccelDecelCalibrationBaseSettings : CalibrationSettings
    {
        /// <summary>
        /// Gets or sets duration time.
        /// </summary>
        public virtual double DurationTimeSeconds { get; set; } = 5;

        /// <summary>
        /// Gets or sets minimum speed.
        /// </summary>
        public virtual double MinimumSpeedKmh { get; set; } = 0.8;

        /// <summary>
        /// Gets or sets maximum speed.
        /// </summary>
        public virtual double MaximumSpeedKmh { get; set; } = 400;

        /// <summary>
        /// Gets or sets speed tolerance.
        /// </summary>
        public virtual double SpeedToleranceKmh { get; set; } = 0.5;
    }
}
