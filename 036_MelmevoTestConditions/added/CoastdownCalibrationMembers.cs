using Melmevo.FileRoutines;

namespace Melmevo.TestConditions
{
    public partial class CoastdownSaeJ2263WindSpeedCalibration
    {
        /// <summary>
        /// The inner collector writes no channels of its own; its channels carry the outer calibration's postfix.
        /// </summary>
        internal partial class CoastDownCalibration
        {
            public override string ChannelPostFix => "_wscal";
        }
    }

    public partial class CoastdownWLTPWindSpeedAndDirectionCalibration
    {
        /// <summary>
        /// The samples go to the inner collector in <see cref="ProcessData"/>, which takes its status from
        /// there; a sample passed here leaves the status as it is.
        /// </summary>
        protected override TestStatus PerformCalibration(string sessionkey, Sample sample, params object[] data)
        {
            return status;
        }

        /// <inheritdoc cref="CoastdownSaeJ2263WindSpeedCalibration.CoastDownCalibration"/>
        internal partial class CoastDownCalibration
        {
            public override string ChannelPostFix => "_wltpcal";
        }
    }
}
