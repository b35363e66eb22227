/*
 * Declares the R41 per-line result type, adding nothing to TestRunLineResultBase.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R41Test
{
    public class R41LineResult : TestRunLineResultBase
    {
    }
}
