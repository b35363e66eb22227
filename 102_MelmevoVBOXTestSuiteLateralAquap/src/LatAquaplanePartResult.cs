/*
 * Declares a part-result subclass of TestPartResultBase that adds no members.
 */
namespace Melmevo.VBOXTestSuite.LateralAquaplaneTest
{
    public class LatAquaplanePartResult : PluginBase.MultipleRunsTest.TestPartResultBase
    {
        public LatAquaplanePartResult() { }
    }
}
