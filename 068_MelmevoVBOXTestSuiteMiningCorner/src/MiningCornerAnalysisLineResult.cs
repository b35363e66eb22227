/*
 * Adds nothing to TestRunLineResultBase, and its parameterless constructor body is empty.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    public class MiningCornerAnalysisLineResult : TestRunLineResultBase
    {
        public MiningCornerAnalysisLineResult()
        {

        }
    }
}
