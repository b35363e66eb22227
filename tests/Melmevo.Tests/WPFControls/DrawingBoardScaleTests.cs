using System.Reflection;
using Melmevo.WPF.Controls;
using Xunit;

namespace Melmevo.Tests.WPFControls
{
    public class DrawingBoardScaleTests
    {
        // The board's ruler step (an internal extension of the controls library).
        private static double GridUnit(double span) => (double)typeof(CursorDimension).Assembly
            .GetType("Melmevo.WPF.Controls.PointExtensions")
            .GetMethod("GetNearestGridUnit", BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, new object[] { span });

        [Fact]
        public void RulerUnitIsTheNearestGridStep()
        {
            // A fifth of a 35 m view is 7 m, ruled every 5 m; a fifth of 1.5 m is 0.3 m, ruled every 0.25 m.
            Assert.Equal(5, GridUnit(7), 9);
            Assert.Equal(0.25, GridUnit(0.3), 9);
        }
    }
}
