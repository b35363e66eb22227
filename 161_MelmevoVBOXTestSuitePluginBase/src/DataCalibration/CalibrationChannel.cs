/*
 * Wraps a data source channel for calibration and adds a group number that only this assembly can
 * set.
 */
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase.DataCalibration
{
    public class CalibrationChannel
    {
        public CalibrationChannel(MelmevoChannel channel)
        {
            this.Channel = channel;
        }

        public MelmevoChannel Channel { get; private set; }

        internal int GroupId { get; set; }
    }
}
