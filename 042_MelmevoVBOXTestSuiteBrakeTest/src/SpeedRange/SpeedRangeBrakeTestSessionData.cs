/*
 * Speed-range session data. It adds nothing to BrakeTestSessionData but gives the type its own
 * name.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    public class SpeedRangeBrakeTestSessionData : BrakeTestSessionData
    {
    }
}
