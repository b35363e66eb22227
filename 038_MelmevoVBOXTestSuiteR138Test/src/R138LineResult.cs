/*
 * Line result type for R138 runs. It adds no members to its base.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R138Test
{
    public class R138LineResult : TestRunLineResultBase
    {
    }
}
