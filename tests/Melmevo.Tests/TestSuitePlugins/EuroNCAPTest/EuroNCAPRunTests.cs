using System.Collections.ObjectModel;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.EuroNCAPTest.CCRs;
using Melmevo.VBOXTestSuite.PluginBase;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.EuroNCAPTest
{
    /// <summary>
    /// A Euro NCAP car-to-car rear stationary run as a user runs one: a new CCRs test (its settings
    /// made by the plug-in base), the run found by the test setups of the plug-in's own service for
    /// the session's data (its conditions take the plug-in's session data, which the session's
    /// grid gives them): armed with the time to collision over the start
    /// time to collision and the speed at least the minimum start speed, started as the time to
    /// collision falls through the start time to collision, ended as the range to the target falls
    /// through zero. TimeToCollision, SourceTargetRange and sv-tg1-SpeedDiff are the channels the
    /// test service writes, each in the units its condition names (a run gives a condition's
    /// channel the units of the session's channel). The settings are the defaults (4 s, 5 km/h).
    /// The plug-in's result reads its time and range columns from the run's lines through its
    /// view model, so the test setup's result is read.
    /// </summary>
    public class EuroNCAPRunTests
    {
        private const double StartTime = 36000.0;

        private static Sample MakeSample(double time, double speedKmh, double range)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            var can = new CanChannels();
            can.Channels.Add(new MelmevoChannel("TimeToCollision", range / (speedKmh / 3.6), "s"));
            can.Channels.Add(new MelmevoChannel("SourceTargetRange", range, "m"));
            can.Channels.Add(new MelmevoChannel("sv-tg1-SpeedDiff", speedKmh, "kmh"));
            return new Sample(standard, new CalculatedChannels(), can);
        }

        [Fact]
        public void ApproachAt36KmhRunsFromTheStartTimeToCollisionToTheTarget()
        {
            var plugin = VboRun.NewTest(new EuroNCAPCCRsTestViewModel());
            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin, new EuroNCAPCCRsSessionData()));

            // 10 Hz at 36 km/h (10 m/s) towards a standing target 49.5 m ahead at 0 s: 1 m a sample.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 55; i++)
            {
                samples.Add(MakeSample(StartTime + (0.1 * i), 36, 49.5 - i));
            }

            VboRun.Feed(new[] { setup }, samples);

            ITestResult run = Assert.Single(setup.Results);

            // Start: the time to collision is 4.05 s at 0.9 s and 3.95 s at 1.0 s, 4 s at 0.95 s.
            // End: the range is 0.5 m at 4.9 s and -0.5 m at 5.0 s, zero at 4.95 s. Run 4.0 s over
            // 40 m.
            Assert.Equal(StartTime + 0.95, (double)run.StartTime, 3);
            Assert.Equal(4.0, (double)run.TestTime, 3);
            Assert.Equal(40, (double)run.DistanceTravelled, 2);
        }
    }
}
