using Melmevo.Comms.Serial.ComPort.ApiProtocol;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel's name as the VBOX 4 module (091) lists the channels of a settings file's module
    /// that the unit lacks, and whether a channel is an output (sent over CAN or serial).
    /// </summary>
    public partial class VBoxApiChannelBase
    {
        public static string GetChannelName(IApiChannel channel) => channel.Name;

        /// <summary>The channel as the choice of a settings file's module shows it: "name (units)".</summary>
        public string GetDescription() => Name + " (" + Units + ")";
    }

    public static class ApiChannelOutputExtensions
    {
        extension(IApiChannel channel)
        {
            /// <summary>True for a channel the unit sends out, over CAN or serial.</summary>
            public bool IsOutput => channel.IsBeingSentOverCan || channel.IsBeingSentOverSerial;
        }
    }
}
