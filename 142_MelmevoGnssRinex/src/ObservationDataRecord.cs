/*
 * Holds one observation epoch: its time, clock offset, flag and satellites, plus a per-satellite
 * map of observable values that starts out empty.
 */
namespace Melmevo.Gnss.Rinex;

public class ObservationDataRecord
{
    public ObservationDataRecord()
    {
        Observables = new Dictionary<Tuple<SatelliteSystem, int>, double[]>();
    }

    public int Prn { get; set; }

    public DateTime Epoch { get; set; }

    public Dictionary<Tuple<SatelliteSystem, int>, double[]> Observables { get; set; }

    public double ClockOffset { get; set; }

    public Tuple<SatelliteSystem, int>[] Satellites { get; set; }

    public int Flag { get; set; }
}
