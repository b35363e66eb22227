using Melmevo.Gnss.SatGen;

/// <summary>
/// The satellite whose signal a constellation builds: the satellite, its index among the simulated
/// satellites (the channel its chips go to) and its slot in the signal's code table.
/// </summary>
internal sealed class SatelliteContext
{
    internal SatelliteContext(Satellite satellite, int index, ChannelSlot? channelSlot)
    {
        Satellite = satellite;
        SatIndex = index;
        ChannelSlot = channelSlot;
    }

    internal Satellite Satellite { get; }

    internal int SatIndex { get; }

    internal ChannelSlot? ChannelSlot { get; }
}
