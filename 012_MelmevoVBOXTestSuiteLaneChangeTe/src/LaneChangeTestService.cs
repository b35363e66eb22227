/*
 * Ties the lane change view model, run result and line result types to TestServiceBase, adding no
 * behaviour.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.LaneChangeTest
{
    public class LaneChangeTestService: TestServiceBase<LaneChangeTestViewModel, LaneChangeTestResult, LaneChangeLineResult>
    {
        public LaneChangeTestService()
        {
            
        }
    }
}
