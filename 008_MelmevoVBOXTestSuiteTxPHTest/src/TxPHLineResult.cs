/*
 * Per-line result type for this test that adds nothing to TestRunLineResultBase.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    public class TxPHLineResult : TestRunLineResultBase
    {
    }
}
