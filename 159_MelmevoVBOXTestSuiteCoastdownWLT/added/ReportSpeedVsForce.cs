using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
    /// <summary>One row of the report's table of the road load force at each speed (N at km/h).</summary>
    public class ReportSpeedVsForce : ReportDataBase
    {
        public ReportSpeedVsForce(double speed, double force) : base(null)
        {
            Speed = speed;
            Force = force;
        }

        /// <summary>The speed at which the force is worked out.</summary>
        public double Speed { get; }

        /// <summary>The road load force at that speed.</summary>
        public double Force { get; }
    }
}
