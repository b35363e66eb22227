using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Xunit;

namespace Melmevo.Tests.TestSuitePlugins.CoastdownUSTest
{
    /// <summary>
    /// The US (077) and WLTP (159) coastdown plug-ins reduce each run to one point a second
    /// through the SAE J2263 solver before fitting the road load: the speed lost over each second
    /// is what the force is worked out from.
    /// </summary>
    public class CoastdownRunReductionTests
    {
        [Fact]
        public void RunIsReducedToTheSpeedLostEachSecond()
        {
            // 5 Hz for 6 s, the speed falling steadily from 100 km/h by 0.4 km/h a sample: 2 km/h a second.
            var windSpeed = new MelmevoChannel("Relative_WindSpeed", 0, "kmh");
            var windDirection = new MelmevoChannel("Relative_WindDirection", 0, "Degree");
            var run = new List<Sample>();
            for (int i = 0; i <= 30; i++)
            {
                var standard = new StandardChannels();
                standard.Channels.Add(new MelmevoChannel("time", 36000 + (0.2 * i), VBoxChannel.Time));
                standard.Channels.Add(new MelmevoChannel("velocity kmh", 100 - (0.4 * i), VBoxChannel.Speed));
                var can = new CanChannels();
                can.Channels.Add(new MelmevoChannel(windSpeed.Name, 0, windSpeed.Units));
                can.Channels.Add(new MelmevoChannel(windDirection.Name, 0, windDirection.Units));
                run.Add(new Sample(standard, new CalculatedChannels(), can));
            }

            var deltas = CoastdownSaeJ2263.ReduceRunData(run, windSpeed, windDirection)
                .Select(p => p.CanChannels.Channels.Find(c => c.Name == "Speed_delta").Value).ToList();

            // By hand: the trapezoid means of two neighbouring seconds of a steady fall differ by the
            // fall of one second, 5 x 0.4 = 2 km/h. The down-sampling gives the first sample as it is
            // and each later one as its window's mean, half a sample's fall (0.2 km/h) lower, so the
            // first point's half-weighted first sample adds 0.5 x 0.2 / 5: 2 - 0.02 = 1.98.
            Assert.Equal(5, deltas.Count);
            Assert.Equal(1.98, deltas[0], 6);
            Assert.All(deltas.Skip(1), d => Assert.Equal(2.0, d, 6));
        }
    }
}
