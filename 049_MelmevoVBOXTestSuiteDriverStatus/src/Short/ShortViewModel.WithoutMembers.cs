using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    /// <summary>
    /// Represents the view model
    /// </summary>
    public class ShortViewModel : BaseViewModel<ShortTestResult, ShortLineResult>
    {
    }
}
