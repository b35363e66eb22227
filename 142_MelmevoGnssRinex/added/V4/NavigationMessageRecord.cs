namespace Melmevo.Gnss.Rinex.V4;

/// <summary>
/// Fields shared by the version 4 navigation records: record kind, satellite and clock terms.
/// </summary>
public class NavigationMessageRecord
{
    public NavigationDataRecordType NavigationDataRecordType;
    public SatelliteSystem SatelliteSystem;
    public int SatellitePRN;
    public NavigationMessageType NavigationMessageType;
    public DateTime TimeOfClock;
    public double SvClockBias;
    public double SvClockDrift;
    public double SvClockDriftRate;
}
