/*
 * Per-line result type for this plugin; it adds no members to its base class.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.MiningTimeAndMotion
{
    public class MiningTimeAndMotionLineResult : TestRunLineResultBase { }
}
