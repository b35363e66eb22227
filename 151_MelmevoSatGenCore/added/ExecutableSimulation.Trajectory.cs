using Melmevo.Geodetics;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core;

internal sealed partial class ExecutableSimulation
{
    /// <summary>Ends the run after the slice in hand and keeps what was made (the output is flushed).</summary>
    private void CreateThreadSafeSave()
    {
        using (SimulationSyncLock.Lock())
        {
            simulation?.Stop();
        }
    }

    /// <summary>
    /// The trajectory the scenario's receiver follows from the start time: the imported trajectory where one is
    /// loaded; with two or more locations the route through them, sampled at the route interval; else the
    /// first location (a default position when there is none) held for the simulation length.
    /// </summary>
    private Trajectory CreateTrajectory(Scenario scenario, BaseOutput outputModel)
    {
        _ = outputModel;
        LeapSeconds leapSeconds = LeapSecondsHelper.GetLeapSeconds();
        GnssTime start = GnssTime.FromUtc(scenario.SimulationTime, leapSeconds);

        if (scenario.ImportedTrajectoryData is { } imported && imported.HasTrajectory())
        {
            return imported.ToTrajectory(start, new GnssTimeSpan(scenario.SimulationLength));
        }

        var trajectoryService = ViewModelLocator.Get<TrajectoryService>();
        if (scenario.Locations.Count > 1 && trajectoryService.GetRoute(scenario) is { } route && route.Time > 0)
        {
            const int sampleRate = 10;
            int count = (int)Math.Ceiling(route.Time * sampleRate) + 1;
            double[] times = Enumerable.Range(0, count).Select(i => Math.Min(route.Time, (double)i / sampleRate)).ToArray();
            List<Ecef> ecefs = route.LocationsAtTimes(times).Select(g => g.ToEcef(scenario.AltitudeDatum)).ToList();
            return new EcefTrajectory(start, sampleRate, ecefs);
        }

        Geodetic location = scenario.Locations.Count > 0 ? scenario.Locations[0].Location : default;
        return new StaticTrajectory(start, new GnssTimeSpan(scenario.SimulationLength), location, scenario.AltitudeDatum);
    }
}
