using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions.Mining;
using Point = System.Windows.Point;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.TxPHTest
{
    /// <summary>
    /// One haul cycle found by the TxPH test's cycle finder as the plug-in's service builds it
    /// (TxPHGetCycles with the load and dump areas as sites, the session's weights and axles, the
    /// settings' minimum stop times and speeds): loaded from leaving the load site to moving off
    /// after the dump, empty from there to leaving the load site again; the front axle's TxPH is
    /// the one the plug-in shows (TxPHTestResult takes FrontAxle.TimeWeighted).
    /// </summary>
    public class TxPHCycleTests
    {
        private const double StartTime = 36000.0;

        // One degree of longitude on the equator, in metres.
        private const double MetresPerDegree = 111319.49;

        private static Sample MakeSample(double time, double speedKmh, double eastMetres)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", eastMetres / MetresPerDegree * 60, VBoxChannel.Longitude));
            return new Sample(standard, new CalculatedChannels(), new CanChannels());
        }

        private static SiteList Square(double eastCentre, string name) => new SiteList(new IRegion[]
        {
            new Site(new[] { new Point(eastCentre - 55, -55), new Point(eastCentre + 55, -55), new Point(eastCentre + 55, 55), new Point(eastCentre - 55, 55) }, name)
        });

        [Fact]
        public void OneCycleGivesTheFrontAxleTimeWeightedTxPH()
        {
            // 200 t empty, 300 t payload; the front axle (2 tyres) carries 50 % empty and 40 % loaded.
            var weights = new WeightDistribution(200, 500, new Axle(50, 40, 2), new Axle(50, 60, 4));
            var cycles = new TxPHGetCycles(Geodetic.FromDegrees(0, 0, 0).ToEcef2(), Square(0, "Load"), Square(1000, "Dump"), null, weights,
                new AmbientTemperature(), new TxPHDefaultTimerConfiguration(500, 20000, 5), new TxPHDefaultMinimumSpeedConfiguration(0, 5, 5), null, false);

            // 1 Hz: 25 s stopped in the load site, 36 km/h east to the dump site 1 km away, 10 s
            // stopped there, 36 km/h back, 25 s stopped in the load site, then off again.
            var samples = new Collection<Sample>();
            double east = 0;
            for (int t = 0; t <= 280; t++)
            {
                bool stopped = t < 25 || (t >= 125 && t < 135) || (t >= 235 && t < 260);
                if (!stopped)
                {
                    east += (t < 125 || t >= 260) ? 10 : -10;
                }

                samples.Add(MakeSample(StartTime + t, stopped ? 0 : 36, east));
            }

            for (int i = 0; i < samples.Count; i++)
            {
                cycles.ProcessData(VBoxType.VBox3i, 0, samples, 1, i, out _);
            }

            // Loaded from moving off in the load site (25 s) to moving off after the dump (135 s):
            // 110 s, 100 samples at 36 km/h and 10 stopped, 32.73 km/h; empty from there to moving
            // off in the load site again (260 s): 125 s, 100 samples at 36 km/h and 25 stopped,
            // 28.8 km/h. Front tyre load loaded 500 t x 40 % / 2 = 100 t, empty 200 t x 50 % / 2 =
            // 50 t; time weighted (100 x 32.73 x 110 + 50 x 28.8 x 125) / 235 = 540000 / 235 =
            // 2297.87 tkm/h.
            CycleResult cycle = Assert.Single(cycles.Results);
            Assert.Equal(110, (double)cycle.TimeLoaded, 6);
            Assert.Equal(125, (double)cycle.TimeEmpty, 6);
            Assert.Equal(3600.0 / 110, (double)cycle.LoadedAverageSpeedKmh, 6);
            Assert.Equal(28.8, (double)cycle.EmptyAverageSpeedKmh, 6);
            Assert.Equal(2297.87, cycle.TxPH.FrontAxle.TimeWeighted, 2);
        }
    }
}
