/*
 * Line result type for this test; it adds nothing to its base.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    public class CoastdownGTR15LineResult : TestRunLineResultBase
    {
    }
}
