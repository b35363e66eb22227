using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Utilities;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A module of a unit that is set up through the unit's API: the record (module) id it has in
    /// the unit's data, its type, serial number and firmware version, the unit's answer when it
    /// was found, and its channels (what is logged and sent).
    /// </summary>
    public abstract partial class VBoxApiModuleBase : BasePropertyChanged
    {
        protected VBoxApiModuleBase(IVBoxApi vboxApi, RecordId id, ushort unitType, int serialNumber, Version version, ApiProtocol.ResponseCode code)
        {
            VBoxApi = vboxApi;
            VbbId = id;
            UnitType = unitType;
            SerialNumber = serialNumber;
            Version = version;
            ResponseCode = code;
        }

        public IVBoxApi VBoxApi { get; }

        /// <summary>The module's record id in the unit's data.</summary>
        public RecordId VbbId { get; }

        public ushort UnitType { get; }

        public int SerialNumber { get; }

        public Version Version { get; }

        /// <summary>The unit's answer when the module was looked for.</summary>
        public ApiProtocol.ResponseCode ResponseCode { get; }

        public System.Collections.ObjectModel.ObservableCollection<VBoxApiChannelBase> Channels { get; protected set; } = new System.Collections.ObjectModel.ObservableCollection<VBoxApiChannelBase>();

        /// <summary>True for modules whose channels the unit always logs.</summary>
        public virtual bool ChannelsAreAlwaysLogged => false;
    }

    /// <summary>
    /// An API module with no settings of its own beyond its channels.
    /// </summary>
    public class DefaultVBoxApiModule : VBoxApiModuleBase
    {
        public DefaultVBoxApiModule(IVBoxApi vboxApi, RecordId id, ushort unitType, int serialNumber, Version version, ApiProtocol.ResponseCode code)
            : base(vboxApi, id, unitType, serialNumber, version, code)
        {
        }
    }

    /// <summary>
    /// An API module that the user can calibrate through the unit's port.
    /// </summary>
    public class VboxApiModuleWithCalibration : VBoxApiModuleBase
    {
        public VboxApiModuleWithCalibration(ComPort port, IVBoxApi vboxApi, RecordId id, ushort unitType, int serialNumber, Version version, ApiProtocol.ResponseCode code)
            : base(vboxApi, id, unitType, serialNumber, version, code)
        {
            Port = port;
        }

        protected ComPort Port { get; }

        /// <summary>
        /// The module's gyro rate channels that are logged (the calibration needs all three; the
        /// channels whose names tell a rate, chosen).
        /// </summary>
        public int CalibrationChannelsEnabledCount =>
            Channels.Count(c => c.IsBeingLogged && (c.Name ?? string.Empty).IndexOf("rate", StringComparison.OrdinalIgnoreCase) >= 0);
    }
}
