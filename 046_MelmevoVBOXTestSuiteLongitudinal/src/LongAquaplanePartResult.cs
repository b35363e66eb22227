/*
 * Declares a subclass of TestPartResultBase that adds no state or behavior of its own.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    public class LongAquaplanePartResult : TestPartResultBase
    {
        public LongAquaplanePartResult()
        {
        }
    }
}
