/*
 * Speed-range line result. It adds nothing to LineResultBase beyond its own type.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    public class SpeedRangeLineResult : LineResultBase
    {
        public SpeedRangeLineResult()
        {
        }
    }
}
