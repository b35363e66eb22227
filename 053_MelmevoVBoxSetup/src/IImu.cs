using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    public interface IImu
    {
        /// <summary>
        /// Identifier of the IMU record.
        /// </summary>
        RecordId ImuId { get; }

        /// <summary>
        /// Determines whether an Imu is both 'connected' [is a serial port IMU] and 'valid' [has been detected and configured]
        /// </summary>
        bool IsSerialImuConnected { get; }

        /// <summary>
        /// Determines whether the Imu is 'valid', i.e. whether the eeprom has an Imu type set and that its configuration hasn't changed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is Imu valid; otherwise, <c>false</c>.
        /// </value>
        bool IsImuValid { get; }

        /// <summary>
        /// Returns the IMUs CAN output channels
        /// </summary>
        ObservableCollection<StandardCanOutputChannel> ImuCanOutput { get; }

        /// <summary>
        /// Used to perform initialization tasks for the appropriate imu type.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Allows the Imu type to be initialized with streaming to determine whether additional information about the Imu is required. Used by IUs only.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Checks that the IMU is connected to a stream. Also asks the IMU whether it has an error or not.
        /// </summary>
        /// <param name="serialImuOnly">Set this to True if you only want to check the connection. No error will be returned if there is an IMU error.</param>
        bool ImuOk(bool serialImuOnly);

        /// <summary>
        /// Tells whether the IMU supports CAN output.
        /// </summary>
        bool IsImuCanSupported { get; }

        /// <summary>
        /// Commands that select or deselect every IMU CAN output channel at once.
        /// </summary>
        ICommand SelectAllImuCan { get; }

        ICommand DeSelectAllImuCan { get; }
    }
    /// <summary>
    /// Used to identify the IMU in the selected configuration (A = port1, B = port 2)
    /// </summary>

    public enum ImuSide
    {
        /// <summary>
        /// Minus one marks no side chosen; the letters that follow count up from zero.
        /// </summary>
        NotSet = -1,
        A,
        B,
        C,
        D,
        E,
        F
    }
}
