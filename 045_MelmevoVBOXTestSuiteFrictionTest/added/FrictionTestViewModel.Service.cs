using System.Linq;
using Melmevo.Core.Filters;
using Melmevo.DataSource;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    /// <summary>
    /// The view model's state that FrictionTestService reads and sets (the service does the work of
    /// the view model's hooks of the earlier generation). The wheel channel lists are kept in the
    /// arrays ChannelsComputedByPlugin reads.
    /// </summary>
    public partial class FrictionTestViewModel
    {
        private ChannelsRecord oldRecord;

        internal List<MelmevoChannel> WheelSpeedChannelsForCalibration
        {
            get { return this.wheelSpeedChannelsForCalibration?.ToList(); }
            set { this.wheelSpeedChannelsForCalibration = value?.ToArray(); }
        }

        internal List<MelmevoChannel> CalibratedWheelSpeedChannels
        {
            get { return this.calibratedWheelSpeedChannels?.ToList(); }
            set { this.calibratedWheelSpeedChannels = value?.ToArray(); }
        }

        internal MelmevoChannel XAccelChannel
        {
            get { return this.xAccelChannel; }
            set { this.xAccelChannel = value; }
        }

        internal WindowsmoothFilter AccelFilter
        {
            get { return this.accelFilter; }
            set { this.accelFilter = value; }
        }

        /// <summary>
        /// The record before the current one, for the throttle rate.
        /// </summary>
        internal ChannelsRecord OldRecord
        {
            get { return this.oldRecord; }
            set { this.oldRecord = value; }
        }
    }
}
