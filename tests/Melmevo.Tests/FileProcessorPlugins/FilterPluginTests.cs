using System;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Xunit;

namespace Melmevo.Tests.FileProcessorPlugins
{
    /// <summary>
    /// The maths that the filter plug-ins run on each sample (the plug-in view models themselves need WPF).
    /// </summary>
    public class FilterPluginTests
    {
        [Fact]
        public void ButterworthPlugin_Filter_PassesSteadyLevelAndDampsNyquistRipple()
        {
            // 100 Hz log, 5 Hz cut-off, order 4: the plug-in's single-pass setting.
            var filter = new ButterworthFilter(100, 5, 4);
            double[] output = Enumerable.Range(0, 400).Select(i => filter.GetNextValue(10 + (i % 2 == 0 ? 1 : -1))).ToArray();

            Assert.All(output.Skip(300), v => Assert.InRange(v, 9.99, 10.01));
        }

        [Fact]
        public void WindowSmoothPlugin_BearingMean_AveragesAcrossNorth()
        {
            // The plug-in's true_head mode: newest value minus the mean signed difference to each value in the window.
            double newest = 10;
            double[] window = { 350, 10, 0 };
            double mean = newest - window.Select(h => AngleDegrees.DifferenceBetween(newest, h, false)).Sum() / window.Length;

            Assert.Equal(0, (mean + 360) % 360, 6);
        }
    }
}
