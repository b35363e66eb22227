using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Create must run before any other member, and Destroy ends the session, after which the API
    /// is inactive.
    /// </summary>
    public interface IVBoxApi
    {
        /// <summary>
        /// This method creates and opens the vbox api and registers to VBoxApi events. This method must be called before using
        /// the api.
        /// </summary>
        void Create();

        /// <summary>
        /// De-initializes the VBox api. This is so the VBoxApi can be destroyed. After calling this method, the VBox api will not be
        /// active.
        /// </summary>
        void Destroy();

        /// <summary>
        /// Requests VBox api to refresh available api module list. <see cref="VBoxApi.AvailableApiModules"/> and its own
        /// list <see cref="VBoxApiModules"/> will be updated. The <see cref="VBoxApi.AvailableApiModulesChanged"/> event
        /// will be raised when the module list has changed.
        /// </summary>
        void RefreshAvailableApiModules();

        /// <summary>
        /// These flags are raised while module information or channels are being updated, so other
        /// refreshes can wait until they finish.
        /// </summary>
        bool IsUpdatingModuleInformation { get; set; }

        bool IsUpdatingChannels { get; set; }

        /// <summary>
        /// This method allows setup code to determine what channels a module has.
        /// </summary>
        /// <param name="moduleId">Used to identify the module</param>
        /// <returns>List of string pairs, providing the channel Name and units. Null if the module id requested can't be found.</returns>
        IList<(string Name, string Unit, float Scale, float Offset, ChannelStatusBits ChannelStatus, byte[] Data)> ApiModuleChannels(RecordId moduleId);

        /// <summary>
        /// Limits on channel pairs sent to the DSP03 and channels sent over serial; the "being
        /// sent" counts are checked against them.
        /// </summary>
        int MaximumNumberOfChannelPairsThatCanBeSentToDsp03 { get; }

        int MaximumNumberOfChannelsThatCanBeSentOverSerial { get; }

        /// <summary>
        /// Compared against the DSP03 maximum above.
        /// </summary>
        int NumberOfChannelPairsBeingSentToDsp03 { get; }

        /// <summary>
        /// The channels sent to the DSP03 (a pair counts two), against twice the pairs' maximum.
        /// </summary>
        int NumberOfChannelsBeingSentToDsp03 { get; }

        /// <summary>
        /// Compared against the serial channel maximum above.
        /// </summary>
        int NumberOfChannelsBeingSentInNewCanSerialMessage { get; }

        /// <summary>
        /// Updates the channel on the given module while meeting the suggested rules from a setup point of view; limit to a single channel on change
        /// </summary>
        /// <param name="moduleId">Identifier to distinguish which module must be modified</param>
        /// <param name="newData">Name, offset, scale and log channels CAN and serial status to be set accordingly</param>

        bool UpdateApiChannel(RecordId moduleId, IVBoxApiChannel newData);

        /// <summary>
        /// This method allows setup code to update channels.
        /// </summary>
        /// <param name="moduleId">Used to identify the module</param>
        /// <param name="channels">This list must adhere to the supported number of channels the api supports</param>
        /// <returns>True if successful, otherwise false</returns>
        bool UpdateChannels(RecordId moduleId, IList<IApiChannel> channels);

        /// <summary>
        /// Sets the module eeprom location
        /// </summary>
        bool SetModuleEeprom(RecordId moduleId, int address, List<byte> data, int rxTimeoutMilliseconds);

        /// <summary>
        /// Returns whether the IMU Kalman filter has finished initialising.
        /// </summary>
        bool IsImuKalmanFilterInitialised();

        /// <summary>
        /// Notifies the setup that a page with a reload Eeprom API call should estimate if the system requires a reload in order to operate effectively.
        /// After estimating if a reload is required, the value can be unset with USB units
        /// </summary>
        bool ReloadEepromRequired { get; set; }

        /// <summary>
        /// Some VBox types will restart the Kalman filter to obtain heading on request, this is to keep the end users informed before making the request
        /// </summary>
        void InformUserKalmanFilterHasBeenReset(string message = "");

        /// <summary>
        /// Suspend and resume are meant as a pair around work that must not run alongside live
        /// preview.
        /// </summary>
        void SuspendLivePreview();

        void ResumeLivePreview();

        /// <summary>
        /// Identifier of the local position record.
        /// </summary>
        RecordId LocalPositionId { get; }

        /// <summary>
        /// Command that zeroes every gyro rate at once.
        /// </summary>
        ICommand ZeroAllGyroRates { get; }

        /// <summary>
        /// Observable collection of API modules, kept up to date by RefreshAvailableApiModules.
        /// </summary>
        ObservableCollection<IVBoxApiModule> Modules { get; }

        /// <summary>
        /// Summarising information for all external (not serial IMUs) modules.
        /// </summary>
        Summary ExternalModuleSummary { get; }
    }
}
