using System.ComponentModel;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Shared base for calibration settings; implementers raise change notifications.
    /// </summary>
    public interface ICalibrationSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// True if the calibration was invoked in upgrade mode, false for a new calibration.
        /// </summary>
        bool CallUpgrade { get; }

        /// <summary>
        /// Save any changes to the settings object.
        /// </summary>
        void Save();
    }
}
