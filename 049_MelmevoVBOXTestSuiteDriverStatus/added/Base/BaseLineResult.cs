using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base
{
    /// <summary>
    /// The line result of the driver status monitoring tests as their base classes name it (the
    /// view model's keys and channels are read through BaseViewModel&lt;BaseTestResult, BaseLineResult&gt;).
    /// </summary>
    public class BaseLineResult : TestRunLineResultBase
    {
    }
}
