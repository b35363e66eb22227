using System;

namespace Melmevo.Gnss.SatGen;

public sealed partial class ChannelPlan
{
    /// <summary>The plan of an output with no RF channels (NMEA, KML, CSV, TunnelSat streams).</summary>
    public static ChannelPlan None { get; } = new ChannelPlan(Array.Empty<Channel>(), 0);
}
