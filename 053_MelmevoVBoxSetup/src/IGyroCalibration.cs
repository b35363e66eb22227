/*
 * Describes a gyro calibration: its identifying record, description, information and status, and
 * the resulting roll, pitch and yaw values. It also reports time remaining and the current speed
 * alongside its minimum and maximum. Commands start, cancel and reset the calibration.
 * PerformCalibration runs it asynchronously and returns a success flag paired with a message.
 */
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    public interface IGyroCalibration
    {
        RecordId CalibrationIdentifier { get; }

        string CalibrationDescription { get; }

        string CalibrationInformation { get; }

        CalibrationStatusType CalibrationStatus { get; }

        bool CalibrationAvailable { get; }

        float RollCalibrationValue { get; }

        float PitchCalibrationValue { get; }

        float YawCalibrationValue { get; }

        float TimeRemainingSeconds { get; }

        float CurrentSpeedKmh { get; }

        float MaximumSpeedKmh { get; }

        float MinimumSpeedKmh { get; }

        void GetCalibrationValues();

        void SetCalibrationComplete(float pitch, float roll, float yaw);

        ICommand Calibrate { get; }

        ICommand CancelCalibration { get; }

        ICommand ResetCalibration { get; }

        Task<(bool, string)> PerformCalibration(bool zeroingAllGyros);
    }
}
