namespace Melmevo.VBox.Setup
{
    using System;

    /// <summary>
    /// Determines the behaviours of the Can vehicle calibration.
    /// </summary>
    public interface ICalibration : IDisposable
    {
        /// <summary>
        /// Gets the current speed of the logger.
        /// </summary>
        float CurrentSpeed { get; }

        /// <summary>
        /// Gets the current calibration status.
        /// </summary>
        CalibrationStatusType CalibrationStatus { get; }

        /// <summary>
        /// Gets the maximum speed reached during the calibration.
        /// </summary>
        float CalibrationMaxSpeedKmh { get; }

        /// <summary>
        /// Gets the minimum speed reached during the calibration.
        /// </summary>
        float CalibrationMinSpeedKmh { get; }

        /// <summary>
        /// Gets the calibration mode currently set.
        /// </summary>
        CalibrationType CalibrationMode { get; }

        /// <summary>
        /// Gets the calibration length.
        /// </summary>
        float CalibrationTestTime { get; }

        /// <summary>
        /// Gets the calibration time remaining out of the total calibration time.
        /// </summary>
        float CalibrationTimeRemaining { get; }

        /// <summary>
        /// Gets a value indicating whether the calibration has finished.
        /// </summary>
        bool CalibrationHasFinished { get; }

        /// <summary>
        /// Auto calibrates vehicle.
        /// </summary>
        void CalibrationStart();

        /// <summary>
        /// Stops the calibration routine.
        /// </summary>
        void CalibrationStop();
    }
}
