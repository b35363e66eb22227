using Melmevo.Gnss.LabSat2RT;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// The LabSat 2 RT's band of a channel's frequency band.
    /// </summary>
    public partial class LabSat2Output
    {
        private protected static ChannelBand ConvertChannelBand(FrequencyBand band) => band switch
        {
            FrequencyBand.L1 => ChannelBand.L1,
            FrequencyBand.L2 => ChannelBand.L2,
            FrequencyBand.E6 => ChannelBand.E6,
            _ => ChannelBand.None,
        };
    }
}
