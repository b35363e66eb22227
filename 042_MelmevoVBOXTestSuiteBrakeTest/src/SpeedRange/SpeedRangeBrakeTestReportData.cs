/*
 * Report data for speed-range brake runs. It adds the AMS distance value and its captions to the
 * shared brake report fields.
 */
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;


namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    public class SpeedRangeBrakeTestReportData : BrakeTestReportDataBase
    {
        #region Constructor

        public SpeedRangeBrakeTestReportData(SpeedRangeBrakeTestReportHeader header, SpeedRangeTestResult test, SpeedRangeLineResult line) : base(header, test, line)
        {
        }

        #endregion

        #region Properties
        /// <summary>
        /// Speed-range runs compute no corrected distance, so this always reports 0.
        /// </summary>
        public double CorrectedDistance => 0.0;

        public string Caption_AMSDistanceColumn => ((SpeedRangeTestResult)this.TestResult).GetColumnCaptionWithUnit(nameof(SpeedRangeTestResult.AMSDistance));
        public string Caption_InterimResult_CentreLineDeviationColumn => ((SpeedRangeLineResult)this.LineResult)?.GetColumnCaptionWithUnit(nameof(SpeedRangeLineResult.CentreLineDeviation));

        /// <summary>
        /// Casts the base TestResult to SpeedRangeTestResult and converts the value to the display
        /// distance unit. A missing AMS distance shows as 0.
        /// </summary>
        public double AMSDistance => ((SpeedRangeTestResult)this.TestResult).AMSDistance.HasValue ? (double)distanceConverter.Convert(System.Convert.ToDouble(((SpeedRangeTestResult)this.TestResult).AMSDistance.Value), null, null, null) : 0d;
        public string Caption_AMSDistance => Resources.amsDistance;
        #endregion
    }
}
