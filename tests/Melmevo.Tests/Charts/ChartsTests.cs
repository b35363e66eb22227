using System.Collections.Generic;
using Melmevo.Charts;
using Melmevo.DataTypes;
using Xunit;

namespace Melmevo.Tests.Charts
{
    // Axis scaling, tick spacing, zoom rules and tick labels sit in WPF elements (Scale, ZoomStage,
    // LabelInfo hold WPF types), which do not load under Mono; the subsample levels' step finding runs without them.
    public class ChartsTests
    {
        [Fact]
        public void SampleStepIsFoundPastAGapInTheData()
        {
            var data = new List<KeyValuePair<double, double>>();
            foreach (double x in new[] { 0.0, 0.1, 0.2, 0.3, 0.5, 0.6, 0.7 })
            {
                data.Add(new KeyValuePair<double, double>(x, x * 2));
            }

            var info = new SubsampledDataInfoKeyValuePair(null, data, new Range<double>(0, 1.4), data.Count, data.Count, null);

            Assert.Equal(0.1, info.Step, 9);
        }

        [Fact]
        public void SamplesAtOneTimeGiveNoStep()
        {
            var data = new List<KeyValuePair<double, double>> { new KeyValuePair<double, double>(5, 1), new KeyValuePair<double, double>(5, 2) };

            var info = new SubsampledDataInfoKeyValuePair(null, data, new Range<double>(1, 2), 2, 2, null);

            Assert.Equal(double.Epsilon, info.Step);
        }

        [Fact]
        public void SingleSampleGivesNoStep()
        {
            var data = new List<KeyValuePair<double, double>> { new KeyValuePair<double, double>(5, 1) };

            var info = new SubsampledDataInfoKeyValuePair(null, data, new Range<double>(1, 1), 1, 1, null);

            Assert.Equal(double.Epsilon, info.Step);
        }
    }
}
