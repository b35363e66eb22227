using System;
using System.Collections.ObjectModel;
using System.IO;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.BrakeTest.Trigger;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.BrakeTest
{
    /// <summary>
    /// A brake trigger run as a user sets one up: the trigger brake test composed by the host from
    /// its Plugins folder (exported as "BAH"), a new test made of it with the settings the plug-in
    /// base gives it (a minimum trigger speed of 100 km/h, started by the brake trigger, the MFDD
    /// between 80 % and 10 % of the start speed), its end speed set; the run found by the test
    /// setup of the plug-in's own service (with the plug-in's session data) and read by its run
    /// result's fixed columns as the grid's GotResult has it do. The run result's own columns (start
    /// speed, MFDD, corrected distance) are worked out after it reads the centre-line deviation
    /// through the run's session information, which is made on WPF's dispatcher; so under Mono the
    /// MFDD is read from the setup's result.
    /// </summary>
    public class TriggerBrakeRunTests : IDisposable
    {
        private const double StartTime = 36000.0;

        private readonly string folder = Path.Combine(Path.GetTempPath(), "TriggerBrakeRun_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(this.folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static Sample MakeSample(double time, double speedKmh, bool brake)
        {
            var standard = new StandardChannels();
            standard.Channels.Add(new MelmevoChannel("time", time, VBoxChannel.Time));
            standard.Channels.Add(new MelmevoChannel("velocity kmh", speedKmh, VBoxChannel.Speed));
            standard.Channels.Add(new MelmevoChannel("latitude", 0, VBoxChannel.Latitude));
            standard.Channels.Add(new MelmevoChannel("longitude", 0, VBoxChannel.Longitude));
            standard.Channels.Add(new MelmevoChannel("brake trigger", brake ? 1 : 0, VBoxChannel.BrakeTrigger));
            return new Sample(standard, new CalculatedChannels(), new CanChannels());
        }

        [Fact]
        public void BrakingFrom108KmhAt7Point5MetresPerSecondSquaredGivesItsStoppingDistanceAndDeceleration()
        {
            var plugin = VboRun.NewTest((TriggerBrakeTestViewModel)VboRun.Compose(this.folder, "Melmevo.VBOXTestSuite.BrakeTest.dll", "BAH"));

            // The end speed goes in through the settings' setter, which stores it and then checks
            // the MFDD range; under Mono the check stops at the MFDD warning's text (its unit text is
            // made on WPF's dispatcher: Mono's WindowsBase lacks Dispatcher.Invoke(Action)).
            var stop = Record.Exception(() => VboRun.Settings<TriggerBrakeTestSettings>(plugin).EndSpeed = 5);
            Assert.True(stop == null || stop is MissingMethodException, stop?.ToString());

            // 10 Hz: 108 km/h (30 m/s) for 1 s, the brake trigger on from sample 10 and the speed
            // falling 2.7 km/h (0.75 m/s) a sample, 7.5 m/s2, to a stop at sample 50.
            var samples = new Collection<Sample>();
            for (int i = 0; i < 55; i++)
            {
                double speed = i <= 10 ? 108 : Math.Max(0, 108 - (2.7 * (i - 10)));
                samples.Add(MakeSample(StartTime + (0.1 * i), speed, i >= 10));
            }

            var setup = (TestSetup)Assert.Single(VboRun.Setups(plugin, new TriggerBrakeTestSessionData()));
            VboRun.Feed(new[] { setup }, samples);

            ITestResult result = Assert.Single(setup.Results);
            var run = new TriggerTestResult();
            run.SetResultContentColumns(result);

            // The run starts at the trigger (108 km/h, 30 m/s) and ends at the first sample under 5
            // km/h: 2.7 km/h (0.75 m/s) at sample 49, 3.9 s later, over (30^2 - 0.75^2) / (2 x 7.5)
            // = 59.96 m, at a mean 7.5 m/s2 (0.7648 g). The MFDD, from 86.4 to 10.8 km/h, is the
            // 7.5 m/s2 itself.
            Assert.Equal(StartTime + 1.0, (double)result.StartTime, 3);
            Assert.Equal(108.0, (double)result.StartOfTest.SpeedKmh, 2);
            Assert.Equal(3.9, (double)run.Time.Value, 3);
            Assert.Equal(59.96, (double)run.Distance.Value, 2);
            Assert.Equal(0.7648, Math.Abs((double)run.AvgAccel.Value), 4);
            Assert.Equal(7.5, ((TestResult)result).Mfdd.Result.Value, 2);
        }
    }
}
