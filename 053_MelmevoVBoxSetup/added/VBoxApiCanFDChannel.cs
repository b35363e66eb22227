using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel of a CAN FD input module (the modules the CAN input set-up lets take FD signals):
    /// the CAN input channel's layout and signal.
    /// </summary>
    public class VBoxApiCanFDChannel : VBoxApiCan02Channel
    {
        public VBoxApiCanFDChannel(RecordId id, byte channelIndex, (string name, string units, float scale, float offset, ChannelStatusBits status, byte[] extraInfo) channel)
            : base(id, channelIndex, channel)
        {
        }
    }
}
