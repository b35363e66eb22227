using System.Linq;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel's name as the VBOX 4 module (091) lists the channels of a settings file's module
    /// that the unit lacks, and whether a channel is an output (sent over CAN or serial).
    /// </summary>
    public partial class VBoxApiChannelBase
    {
        /// <summary>The module the channel belongs to.</summary>
        public RecordId ModuleId { get; }

        /// <summary>A channel of a settings file's module (<see cref="FromRsfSettingsObject"/>'s layout).</summary>
        protected VBoxApiChannelBase(RecordId id, byte[] rsfChannel, int channelIndexOffset)
            : this(id, (byte)(rsfChannel[0] + channelIndexOffset), RsfChannel(rsfChannel))
        {
        }

        protected static (string name, string units, float scale, float offset, ChannelStatusBits status, byte[] extraInfo) RsfChannel(byte[] rsfChannel)
        {
            var channel = (VBoxApiChannelBase)FromRsfSettingsObject(RecordId.None, rsfChannel);
            return (channel.Name, channel.Units, (float)channel.Scale, (float)channel.Offset, (ChannelStatusBits)rsfChannel[1], channel.ExtraInformation);
        }

        public static string GetChannelName(IApiChannel channel) => channel.Name;

        /// <summary>The channel as the choice of a settings file's module shows it: "name (units)".</summary>
        public string GetDescription() => Name + " (" + Units + ")";
    }

    /// <summary>A channel of a settings file's module of the module type given (the VBOX 4 module's form, 091).</summary>
    public class VBoxApiChannel<TModule> : VBoxApiChannelBase where TModule : IVBoxApiModule
    {
        public VBoxApiChannel(RecordId id, byte[] rsfChannel, int channelIndexOffset)
            : base(id, rsfChannel, channelIndexOffset)
        {
        }
    }

    /// <summary>
    /// A standard channel of the VBOX (<see cref="RecordId.Vbox"/>) in a settings file; one saved
    /// with no name takes the standard channel's name of that index.
    /// </summary>
    public class StandardVBoxChannel : VBoxApiChannelBase
    {
        public StandardVBoxChannel(StandardVBoxChannels standardChannels, byte[] rsfChannel, int channelIndexOffset)
            : base(RecordId.Vbox, rsfChannel, channelIndexOffset)
        {
            if (string.IsNullOrEmpty(Name) && standardChannels?.Channels?.FirstOrDefault(c => c.Index == Index) is StandardChannel standard)
            {
                Name = standard.Name;
            }
        }
    }

    public partial class VBoxApiCan02Channel
    {
        /// <summary>A CAN input channel of a settings file's module.</summary>
        public VBoxApiCan02Channel(RecordId id, byte[] rsfChannel, int channelIndexOffset)
            : this(id, (byte)(rsfChannel[0] + channelIndexOffset), RsfChannel(rsfChannel))
        {
        }
    }

    public static class ApiChannelOutputExtensions
    {
        extension(IApiChannel channel)
        {
            /// <summary>True for a channel the unit sends out, over CAN or serial.</summary>
            public bool IsOutput => channel.IsBeingSentOverCan || channel.IsBeingSentOverSerial;
        }

        /// <summary>The module of the standard VBOX channels.</summary>
        public static bool IsStandardVBox(this RecordId id) => id == RecordId.Vbox;
    }

    /// <summary>
    /// The unit's API requests as objects sent later (<see cref="ComPort.SendRequest"/>), as the VBOX
    /// 4 module (091) makes them.
    /// </summary>
    public sealed class VBoxApiRequests
    {
        /// <summary>Sets every field of the channel in its module.</summary>
        public ApiRequest SetChannelInformation(IApiChannel channel) =>
            ApiPort.SetChannelInformationRequest(((VBoxApiChannelBase)channel).ModuleId, channel);
    }
}
