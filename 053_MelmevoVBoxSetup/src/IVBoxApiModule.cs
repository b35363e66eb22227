using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Disposable; the owner must dispose each module when it is removed.
    /// </summary>
    public interface IVBoxApiModule : IDisposable
    {
        /// <summary>
        /// The same channels may also be reached in pairs through PairedChannels.
        /// </summary>
        ObservableCollection<VBoxApiChannelBase> Channels { get; }

        ObservableCollection<VBoxApiChannelPair> PairedChannels { get; }

        /// <summary>
        /// True when the module could not be found.
        /// </summary>
        bool NotFound { get; }

        ICommand Reset { get; }

        ICommand SendOverCan { get; }

        /// <summary>
        /// Serial number of the module.
        /// </summary>
        int SerialNumber { get; }

        /// <summary>
        /// When false, UpdatePreview has no preview to feed.
        /// </summary>
        bool SupportsPreview { get; }

        /// <summary>
        /// Produces a mask of the bit pair coded unit type [there are a total of 16 bits]
        /// </summary>
        ushort UnitType { get; }

        /// <summary>
        /// Fully qualified because a RecordId of another namespace may otherwise be picked up here.
        /// </summary>
        Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId VbbId { get; }

        IVBoxApi VBoxApi { get; }

        Version Version { get; }

        /// <summary>
        /// This method allows the last api command executed by the current module.
        /// </summary>
        /// <returns>Null if no command was executed, otherwise the api response code.</returns>
        ResponseCode ApiCode { get; }

        /// <summary>
        /// Clears the status of log channels for both CAN and serial.
        /// </summary>
        void ClearLogChannelsCanAndSerialStatus();

        /// <summary>
        /// Overloads that load settings from either an internal VCI or a module file record.
        /// </summary>
        void LoadRcfSettings(FileRoutines.RcfInternalVci settings);

        void LoadRcfSettings(FileRoutines.RcfModule settings);

        /// <summary>
        /// Converts the module into a list of byte arrays to act as VBox API messages and to be saved into the RSF file
        /// </summary>
        /// <returns></returns>
        (byte[] seedsMessage, List<byte[]> moduleMessages) ToRsfSettingsObject();

        /// <summary>
        /// The flag tells whether the subject RTK solution is fixed.
        /// </summary>
        void UpdatePreview(List<float> data, bool subjectRtkIsFixed = false);

        /// <summary>
        /// Writes the module settings.
        /// </summary>
        void WriteSettings();
    }
}
