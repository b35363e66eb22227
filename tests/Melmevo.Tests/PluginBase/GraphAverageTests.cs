using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Xunit;

namespace Melmevo.Tests.PluginBase
{
    // The graph's average of several runs (the series drawn for an average region). Not built yet:
    // the plug-in base (161) is not in the solution, so the test project leaves this folder out.
    public class GraphAverageTests
    {
        private static List<GraphDataPoint> Average(bool linear, params List<GraphDataPoint>[] runs)
        {
            MethodInfo method = typeof(GraphAreaViewModel).GetMethod("GetAverageGraph", BindingFlags.NonPublic | BindingFlags.Static);
            return (List<GraphDataPoint>)method.Invoke(null, new object[] { runs.ToList(), linear });
        }

        private static List<GraphDataPoint> Run(params (double x, double y)[] points) => points.Select(p => new GraphDataPoint(p.x, p.y)).ToList();

        [Fact]
        public void RunsAreAveragedAtTheLongestRunsPointsByInterpolation()
        {
            List<GraphDataPoint> average = Average(true, Run((0, 0), (10, 10)), Run((0, 2), (5, 2), (10, 2)));

            Assert.Equal(new[] { 0.0, 5.0, 10.0 }, average.Select(p => p.X));
            Assert.Equal(new[] { 1.0, 3.5, 6.0 }, average.Select(p => p.Y));
        }

        [Fact]
        public void ARunCountsOnlyOverTheRangeItCovers()
        {
            List<GraphDataPoint> average = Average(true, Run((0, 0), (4, 4)), Run((0, 10), (5, 10), (10, 10)));

            Assert.Equal(new[] { 5.0, 10.0, 10.0 }, average.Select(p => p.Y));
        }
    }
}
