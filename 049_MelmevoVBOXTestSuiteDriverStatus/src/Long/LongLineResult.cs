/*
 * Line result for this test, adding nothing to TestRunLineResultBase.
 */
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Long
{
    public class LongLineResult : TestRunLineResultBase
    {
    }
}
