using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    public abstract partial class VBoxApiModuleBase
    {
        /// <summary>
        /// The serial number a CAN hub's second VCI reports (the first of the two that
        /// <see cref="RcfFile.IsCanHubVci2"/> takes as a VCI 2).
        /// </summary>
        public const int CanHubVci2SerialNumber = 99991;

        private ObservableCollection<VBoxApiChannelPair> pairedChannels;

        /// <summary>The channels two by two (the DSP03 display takes channels in pairs).</summary>
        public ObservableCollection<VBoxApiChannelPair> PairedChannels
        {
            get => pairedChannels;
            protected set
            {
                pairedChannels = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The module's channels as the unit describes them (name, units, scale, offset, status and
        /// extra information). A channel on the external CAN bus is a CAN input channel
        /// (<see cref="VBoxApiCan02Channel"/>), whose extra information holds its CAN signal.
        /// </summary>
        protected IEnumerable<VBoxApiChannelBase> CreateChannels(RecordId id, byte unitCode, bool isReadOnly)
        {
            var channels = VBoxApi?.ApiModuleChannels(id);
            if (channels == null)
            {
                yield break;
            }

            for (int i = 0; i < channels.Count; i++)
            {
                var c = channels[i];
                var description = (c.Name, c.Unit, c.Scale, c.Offset, c.ChannelStatus, c.Data);
                yield return !c.ChannelStatus.HasFlag(ChannelStatusBits.ExternalCanBus)
                    ? new VBoxApiChannelBase(id, (byte)i, description)
                    : id == RecordId.CAN3_FD || id == RecordId.CAN3_FD_ECM
                        ? new VBoxApiCanFDChannel(id, (byte)i, description)
                        : new VBoxApiCan02Channel(id, (byte)i, description);
            }
        }

        /// <summary>
        /// The channels two by two, in order (a last channel on its own makes a pair alone).
        /// </summary>
        protected IEnumerable<VBoxApiChannelPair> CreatePairedChannels(VBoxApiChannelBase[] channels, bool isReadOnly)
        {
            for (int i = 0; i < channels.Length; i += 2)
            {
                yield return new VBoxApiChannelPair(channels[i], i + 1 < channels.Length ? channels[i + 1] : null, (byte)(i / 2), isReadOnly);
            }
        }
    }
}
