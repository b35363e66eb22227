/*
 * Holds an optional start and end time for a calibration part; either may be null, and both are
 * set only by the constructor.
 */
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase.DataCalibration
{
    public class CalibrationPart
    {
        private TimeSeconds? startTime;
        private TimeSeconds? endTime;

        public CalibrationPart(TimeSeconds? startTime, TimeSeconds? endTime)
        {
            this.startTime = startTime;
            this.endTime = endTime;
        }

        public TimeSeconds? StartTime => startTime;
        public TimeSeconds? EndTime => endTime;
    }
}
