/*
 * Friction-run line result row; it declares nothing beyond the shared multiple-runs base row.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    public class FrictionLineResult : TestRunLineResultBase
    {
    }
}
