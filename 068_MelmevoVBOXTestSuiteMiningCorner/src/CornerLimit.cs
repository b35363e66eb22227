/*
 * Holds one turn radius paired with its lateral acceleration limit.
 */
namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    internal class CornerLimit
    {
        public double LateralAcceleration { get; set; }
        public double Radius { get; set; }
    }
}
