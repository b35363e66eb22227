using Melmevo.Core;
using Melmevo.DataSource;
using System;
using System.Text;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    /// <summary>
    /// Trigger brake test version of ReportData.
    /// </summary>
    public class TriggerBrakeTestReportData : BrakeTestReportDataBase
    {
        /// <summary>
        /// Held for the trigger-specific captions and distances. The centre-line caption is null
        /// when line is null.
        /// </summary>
        private TriggerTestResult test;
        /// <summary>
        /// Missing corrected or AMS distances are reported as 0, otherwise converted to the user's
        /// distance unit. AMS distance is read by casting TestResult to TriggerTestResult.
        /// </summary>
        private TriggerLineResult line;

        /// <summary>
        /// Initializes a new instance of the <see cref="TriggerBrakeTestReportData"/> class.
        /// </summary>
        /// <param name="header">Header of the report.</param>
        /// <param name="test">Result of the dynamic overall test.</param>
        /// <param name="line">Result of the line interim.</param>
        public TriggerBrakeTestReportData(TriggerBrakeTestReportHeader header, TriggerTestResult test, TriggerLineResult line)
            : base(header, test, line)
        {
            this.test = test;
            this.line = line;
        }

        /// <summary>
        /// Gets the corrected distance with unit string for the report.
        /// </summary>
        public string Caption_CorrectedDistanceColumn => test.GetColumnCaptionWithUnit(nameof(TriggerTestResult.CorrectedDistance));
        /// <summary>
        /// Gets the AMS distance with unit string for the report.
        /// </summary>
        public string Caption_AMSDistanceColumn => test.GetColumnCaptionWithUnit(nameof(TriggerTestResult.AMSDistance));
        /// <summary>
        /// Gets the center line deviation with unit string for the report.
        /// </summary>
        public string Caption_InterimResult_CentreLineDeviationColumn => line?.GetColumnCaptionWithUnit(nameof(TriggerLineResult.CentreLineDeviation));

        /// <summary>
        /// Gets the corrected distance with user unit conversion for the report.
        /// </summary>
        public double CorrectedDistance => this.test.CorrectedDistance == null
                    ? 0
                    : (double)distanceConverter.Convert(Convert.ToDouble((double)this.test.CorrectedDistance.Value), null, null, null);
        /// <summary>
        /// Gets the AMS distance with user unit conversion for the report.
        /// </summary>
        public double AMSDistance => ((TriggerTestResult)TestResult).AMSDistance == null
                    ? 0
                    : (double)distanceConverter.Convert(Convert.ToDouble((double)((TriggerTestResult)TestResult).AMSDistance.Value), null, null, null);

        /// <summary>
        /// Gets the AMS distance caption for the report.
        /// </summary>
        public string Caption_AMSDistance => Properties.Resources.amsDistance;
    }
}
