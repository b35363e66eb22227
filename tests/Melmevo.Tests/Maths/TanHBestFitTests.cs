using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Maths;
using Xunit;

namespace Melmevo.Tests.Maths
{
    public class TanHBestFitTests
    {
        // Stopping distance falling over the stops towards a settled value.
        private static double Curve(double x) => 45 - 3 * Math.Tanh(-1.5 + 0.25 * x);

        [Fact]
        public void FitFollowsTheStopDistances()
        {
            var points = Enumerable.Range(1, 12).Select(x => new Point(x, Curve(x))).ToList();
            var fit = new TanHBestFit(points);
            fit.Solve();

            List<Point> curve = fit.GetCurveOfBestFit(1, 13, 0.1);
            Assert.Equal(121, curve.Count);
            Assert.Equal(13, curve.Last().X, 9);
            foreach (Point p in points)
            {
                Assert.Equal(p.Y, fit.GetY(p.X), 2);
            }
        }

        [Fact]
        public void RunsWithTheSameNumberCannotBeFitted()
        {
            var fit = new TanHBestFit(new List<Point> { new Point(1, 20), new Point(1, 21), new Point(2, 25) });
            Assert.Throws<InvalidOperationException>(() => fit.Solve());

            // The shared solver context is cleared, so a later fit still solves.
            var next = new TanHBestFit(Enumerable.Range(1, 8).Select(x => new Point(x, Curve(x))).ToList());
            next.Solve();
            Assert.Equal(Curve(4), next.GetY(4), 1);
        }
    }
}
