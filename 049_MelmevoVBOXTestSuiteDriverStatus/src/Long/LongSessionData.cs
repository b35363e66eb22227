/*
 * Session data for this test, adding nothing to BaseSessionData.
 */
using Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Base;

namespace Melmevo.VBOXTestSuite.DriverStatusMonitoringTest.Long
{
    public class LongSessionData : BaseSessionData
    {
    }
}
