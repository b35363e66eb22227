using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.ParkAssistTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.PluginBaseResults
{
    /// <summary>
    /// A run's lowest and highest value of a channel, as the test plug-ins' results take them from
    /// the run's start (a temperature's range, a handle's minimum, a speed's range).
    /// </summary>
    public class RunExtremesTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "run-extremes-" + Guid.NewGuid().ToString("N"));

        public RunExtremesTests() => Directory.CreateDirectory(folder);

        public void Dispose() => Directory.Delete(folder, true);

        // A run of a session: the plug-in is not needed for a channel already found in the
        // session (and its view model holds WPF types, which Mono lacks).
        private sealed class Run : IResultRegion
        {
            public SessionBase Session { get; set; }
            public TimeSeconds StartTime { get; set; }
            public TimeSeconds EndTime { get; set; }
            public MultipleRunsTestViewModel Plugin { get; set; }
            public ITestResult TestConditionResult { get; set; }
            public ChannelInfoOnLine GetStartOfTestChannelInfo(MelmevoChannel chnl) => throw new NotSupportedException();
            public ChannelInfoOnLine GetEndOfTestChannelInfo(MelmevoChannel chnl) => throw new NotSupportedException();
            public SpeedKilometresPerHour GetStartSpeed() => throw new NotSupportedException();
            public SpeedKilometresPerHour GetEndSpeed() => throw new NotSupportedException();
        }

        [Fact]
        public async Task RangeOfAChannelIsNamedMaximumThenMinimum()
        {
            string path = Path.Combine(folder, "run.vbo");
            File.WriteAllText(path,
                "File created on 13/12/2026 @ 10:15:00\r\n\r\n[header]\r\nsatellites\r\ntime\r\nlatitude\r\nlongitude\r\nvelocity kmh\r\ntemperature\r\n\r\n" +
                "[channel units]\r\n\r\n\r\n\r\n\r\n\r\nC\r\n\r\n" +
                "[column names]\r\nsats time lat long velocity temperature\r\n\r\n[data]\r\n" +
                "008 101530.00 +03119.09973 +00058.49637 036.000 21.0\r\n" +
                "008 101531.00 +03119.09980 +00058.49600 036.000 24.5\r\n" +
                "008 101532.00 +03119.09990 +00058.49500 036.000 19.5\r\n" +
                "008 101533.00 +03119.10000 +00058.49400 036.000 22.0\r\n");
            var session = (InMemorySessionBase)await new FileLoadService().OpenFileSessionAsync("host", path, null, new CancellationTokenSource(30000).Token, false);
            await session.ScanAsync();
            var run = new Run { Session = session, StartTime = (TimeSeconds)36930.0, EndTime = (TimeSeconds)36933.0 };
            var temperature = session.GetSessionChannelInfo(new MelmevoChannel("temperature", 0));

            // By hand: from 10:15:30 to 10:15:33 the samples are 21, 24.5, 19.5 and 22 C.
            var range = run.GetMinMaxValueFromStartOfTest(temperature);

            Assert.Equal(24.5, range?.max);
            Assert.Equal(19.5, range?.min);
        }

        [Fact]
        public async Task GnssRecordsOfARunLeaveTheCallersChannelListAsItWas()
        {
            string path = Path.Combine(folder, "run.vbo");
            VboRun.WriteVbo(path, new[] { 36.0, 36.0, 36.0, 36.0 });
            var session = await VboRun.OpenAsync(path);
            var line = new LineResult(36000.3, null, 0, 0, null, 36, null, null);
            var run = new Run { Session = session, StartTime = (TimeSeconds)36000.0, EndTime = (TimeSeconds)36001.0, Plugin = new ParkAssistTestViewModel(), TestConditionResult = new TestResult(line, line, new List<LineResult>(), TestStatus.None) };
            var channels = new List<MelmevoChannel> { new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed) };

            Assert.Equal(4, run.GetGNSSRecordsInTestRange(channels).Count);
            Assert.Single(channels);
        }

        [Fact]
        public void ASessionsInformationWithNoChannelListsIsCloned()
        {
            var info = new SampleInfo("session", true);

            Assert.Equal("session", info.Clone().SessionName);
        }
    }
}
