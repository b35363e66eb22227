/*
 * Stores a satellite's PRN, week, subframe id and timestamp, fixed once by the constructor, which
 * checks none of them.
 */
using Melmevo.Geodetics;

internal sealed class SatelliteEpoch
{
    public SatelliteEpoch(int prn, int week, int subframeId, GnssTime timestamp)
    {
        Prn = prn;
        Week = week;
        SubframeId = subframeId;
        Timestamp = timestamp;
    }

    public int Prn { get; }
    public int Week { get; }
    public int SubframeId { get; }
    public GnssTime Timestamp { get; }
}
