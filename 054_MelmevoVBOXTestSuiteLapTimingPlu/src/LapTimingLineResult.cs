/*
 * Lap-timing line result type that adds nothing to its base class.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    public class LapTimingLineResult : TestRunLineResultBase
    {
        public LapTimingLineResult()
        {
        }
    }
}
