/*
 * Exposes R78 run results to the report as captions and unit-converted values. Column captions
 * come from the test or line result with the unit appended. The fixed captions join localized
 * resource text with Newtons or the current acceleration units. Numeric values pass through the
 * base class's distance and acceleration converters and show 0 when the result is missing, while
 * brake-force values show "--". The Has... flags read the force channels from the R78 header's
 * settings, so the header must be an R78BrakeTestReportHeader, as the constructor requires.
 */
using Melmevo.VBOXTestSuite.BrakeTest.Properties;

using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.BrakeTest.R78
{
    public class R78BrakeTestReportData : BrakeTestReportDataBase
    {
        #region Fields

        /// <summary>
        /// A typed copy of the R78 result, so R78-only properties can be read without casting the
        /// base TestResult.
        /// </summary>
        private R78TestResult test;
        #endregion
        #region Constructor

        public R78BrakeTestReportData(R78BrakeTestReportHeader header, R78TestResult test, R78LineResult line) : base(header, test, line)
        {
            this.test = test;
        }

        #endregion

        #region  Other Properties
        /// <summary>
        /// The null-conditional returns null when no line result was supplied.
        /// </summary>
        public string Caption_InterimResult_CentreLineDeviationColumn => ((R78LineResult)this.LineResult)?.GetColumnCaptionWithUnit(nameof(R78LineResult.CentreLineDeviation));
        /// <summary>
        /// The force captions use literal property names, which GetColumnCaptionWithUnit resolves
        /// when it is called.
        /// </summary>
        public string Caption_CorrectedDistanceColumn => this.test.GetColumnCaptionWithUnit($"CorrectedDistance");

        public string Caption_HandBrakeForceMaxColumn => this.test.GetColumnCaptionWithUnit($"HandBrakeForceMax");

        public string Caption_HandBrakeForceAvgColumn => this.test.GetColumnCaptionWithUnit($"HandBrakeForceAverage");

        public string Caption_FootBrakeForceMaxColumn => this.test.GetColumnCaptionWithUnit($"FootBrakeForceMax");

        public string Caption_FootBrakeForceAvgColumn => this.test.GetColumnCaptionWithUnit($"FootBrakeForceAverage");

        public string Caption_AvgDecelBetweenPoint5To1SecColumn => this.test.GetColumnCaptionWithUnit(nameof(R78TestResult.AvgDecelBetweenPoint5To1Sec));

        public string Caption_MaximumVehicleDecelExceptLastPoint5SecColumn => this.test.GetColumnCaptionWithUnit(nameof(R78TestResult.MaximumVehicleDecelExceptLastPoint5Sec));

        /// <summary>
        /// Converted with distanceConverter into the display unit. A missing corrected distance
        /// shows as 0 rather than blank.
        /// </summary>
        public double CorrectedDistance => this.test.CorrectedDistance.HasValue ? (double)distanceConverter.Convert(
            System.Convert.ToDouble(this.test.CorrectedDistance.Value), null, null, null) : 0d;

        /// <summary>
        /// Both deceleration values go through accelConverter, and a null result becomes 0.
        /// </summary>
        public double AvgDecelBetweenPoint5To1Sec => this.test.AvgDecelBetweenPoint5To1Sec.HasValue ? (double)accelConverter.Convert(
            System.Convert.ToDouble(this.test.AvgDecelBetweenPoint5To1Sec.Value), null, null, null) : 0d;

        public double MaximumVehicleDecelExceptLastPoint5Sec => this.test.MaximumVehicleDecelExceptLastPoint5Sec.HasValue ? (double)accelConverter.Convert(
            System.Convert.ToDouble(this.test.MaximumVehicleDecelExceptLastPoint5Sec.Value), null, null, null) : 0d;

        /// <summary>
        /// Force values are looked up by column name, and a missing value is shown as "--".
        /// </summary>
        public string HandBrakeForceAverageValue => this.test.GetPropertyValueForDynamicColumn($"HandBrakeForceAverage")?.ToString() ?? "--";
        public string FootBrakeForceAverageValue => this.test.GetPropertyValueForDynamicColumn($"FootBrakeForceAverage")?.ToString() ?? "--";
        public string MaxHandBrakeForceValue => this.test.GetPropertyValueForDynamicColumn($"HandBrakeForceMax")?.ToString() ?? "--";
        public string MaxFootBrakeForceValue => this.test.GetPropertyValueForDynamicColumn($"FootBrakeForceMax")?.ToString() ?? "--";
        #endregion
        /// <summary>
        /// True only when the hand force channel is set and not empty. The next flag does the same
        /// for the foot channel.
        /// </summary>
        public bool HasHandBrakeForceValue => ((R78BrakeTestReportHeader)this.Header).Settings.HandControlBrakeForceChannel != null && !((R78BrakeTestReportHeader)this.Header).Settings.HandControlBrakeForceChannel.IsEmpty;
        public bool HasFootBrakeForceValue => ((R78BrakeTestReportHeader)this.Header).Settings.FootControlBrakeForceChannel != null && !((R78BrakeTestReportHeader)this.Header).Settings.FootControlBrakeForceChannel.IsEmpty;
        /// <summary>
        /// The force captions always name Newtons; they are not converted to another unit.
        /// </summary>
        public string Caption_HandBrakeForceMax => $"{Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.HandBrakeForceMax} ({DataSource.Resources.MassUnit_Newton})";
        public string Caption_FootBrakeForceMax => $"{Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.FootBrakeForceMax} ({DataSource.Resources.MassUnit_Newton})";
        public string Caption_AvgDecelPoint5To1 => $"{Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.avgDecelBetweenPoint5To1Sec} ({this.AccelUnits})";
        public string Caption_MaxDecelExclLastPoint5 => $"{Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.MaxDecel} ({this.AccelUnits})";
        public string Caption_AvgHandControlForce => $"{Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.AvgHandControlForce} ({DataSource.Resources.MassUnit_Newton})";
        public string Caption_AvgFootControlForce => $"{Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources.AvgFootControlForce} ({DataSource.Resources.MassUnit_Newton})";
    }
}
