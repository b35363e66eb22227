/*
 * Declares the short test's session data, with no members beyond the base.
 */
namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Short
{
    public class ShortSessionData : Base.BaseSessionData
    {
    }
}
