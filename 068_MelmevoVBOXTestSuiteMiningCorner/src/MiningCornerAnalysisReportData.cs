/*
 * Turns one corner run's result, its session and the test settings into string properties for the
 * mining corner report. Caption properties return localized resource text, while value properties
 * read TestResult, Settings or Session and format their numbers. FooterText combines the session
 * title with the test's start and end hours, taken from the parent grid's first row and last
 * non-aggregate row. RunImageDetail builds the drawing detail for the run image on first use,
 * coloured by turn direction, and keeps it for later reads.
 */
using Melmevo.VBOXTestSuite.MiningCornerAnalysis.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    public class MiningCornerAnalysisReportData : MultipleRunsReportDataBase<MiningCornerAnalysisSessionData, MiningCornerAnalysisSettings, MiningCornerAnalysisTestResult, MiningCornerAnalysisLineResult>
    {
        /// <summary>
        /// Four fixed decimal places for the acceleration properties; for example 0.123456 is shown
        /// as 0.1235.
        /// </summary>
        private const string decimalPlaceFormat = "0.0000";
        /// <summary>
        /// Cache for RunImageDetail; null until its first read, then reused for the life of this
        /// object.
        /// </summary>
        private RunDrawDetail runDrawDetail;
        /// <summary>
        /// Used for both width and height, so the run image is square, 320 by 320.
        /// </summary>
        private const int runImageSize = 320;

        /// <summary>
        /// Everything goes to the base; the TestResult, Settings and Session members read by the
        /// properties below are inherited from it.
        /// </summary>
        public MiningCornerAnalysisReportData(ReportHeaderBase<MiningCornerAnalysisSessionData, MiningCornerAnalysisSettings> header, MiningCornerAnalysisTestResult testResult, MiningCornerAnalysisLineResult lineResult)
            : base(header, testResult, lineResult)
        {
        }

        /// <summary>
        /// Each Caption_ property returns the Resources string of the same name, looked up on every
        /// read rather than stored.
        /// </summary>
        public string Caption_AtMinRoT { get { return Resources.Caption_AtMinRoT; } }
        public string Caption_AtPeakG { get { return Resources.Caption_AtPeakG; } }
        public string Caption_Avg { get { return Resources.Caption_Avg; } }
        public string Caption_BankedSpeedLimitAt { get { return Resources.Caption_BankedSpeedLimitAt; } }
        public string Caption_BasedOnMinRoT { get { return Resources.Caption_BasedOnMinRoT; } }
        public string Caption_BasedOnSpeedAtMinRoT { get { return Resources.Caption_BasedOnSpeedAtMinRoT; } }
        public string Caption_CornerG { get { return Resources.Caption_CornerG; } }
        public string Caption_CV { get { return Resources.Caption_CV; } }
        public string Caption_DeltaHeadingForTurnDetection { get { return Resources.Caption_DeltaHeadingForTurnDetection; } }
        public string Caption_EndOfTurn { get { return Resources.Caption_EndOfTurn; } }
        public string Caption_Exclusions { get { return Resources.Caption_Exclusions; } }
        public string Caption_Fleet { get { return Resources.Caption_Fleet; } }
        public string Caption_HeadingGateDifference { get { return Resources.Caption_HeadingGateDifference; } }
        public string Caption_Inclusions { get { return Resources.Caption_Inclusions; } }
        public string Caption_LateralAcceleration { get { return Resources.Caption_LateralAcceleration; } }
        public string Caption_Left { get { return Resources.Caption_Left; } }
        public string Caption_LoadedRuns { get { return Resources.Caption_LoadedRuns; } }
        public string Caption_Max { get { return Resources.Caption_Max; } }
        public string Caption_MaximumDistance { get { return Resources.Caption_MaximumDistance; } }
        public string Caption_Min { get { return Resources.Caption_Min; } }
        public string Caption_MinimumNumberOfRuns { get { return Resources.Caption_MinimumNumberOfRuns; } }
        public string Caption_MinimumSpeed { get { return Resources.Caption_MinimumSpeed; } }
        public string Caption_MinRoT { get { return Resources.Caption_MinRoT; } }
        public string Caption_PeakG { get { return Resources.Caption_PeakG; } }
        public string Caption_PercentSimulatedSuperelevation { get { return Resources.Caption_PercentSimulatedSuperelevation; } }
        public string Caption_RadiusOfTurn { get { return Resources.Caption_RadiusOfTurn; } }
        public string Caption_Recommendations { get { return Resources.Caption_Recommendations; } }
        public string Caption_RequiredSuperelevation { get { return Resources.Caption_RequiredSuperelevation; } }
        public string Caption_Right { get { return Resources.Caption_Right; } }
        public string Caption_SampleRate { get { return Resources.Caption_SampleRate; } }
        public string Caption_SimulatedSuperelevation { get { return Resources.Caption_SimulatedSuperelevation; } }
        public string Caption_StartOfTurn { get { return Resources.Caption_StartOfTurn; } }
        public string Caption_SummaryOfInputs { get { return Resources.Caption_SummaryOfInputs; } }
        public string Caption_TestConfigurationSettings { get { return Resources.Caption_TestConfigurationSettings; } }
        public string Caption_UnbankedSpeedLimit { get { return Resources.Caption_UnbankedSpeedLimit; } }
        public string Caption_UnloadedRuns { get { return Resources.Caption_UnloadedRuns; } }
        public string Caption_UserDefinedParameters { get { return Resources.Caption_UserDefinedParameters; } }
        public string Caption_VboxFile { get { return Resources.Caption_VboxFile; } }
        public string Caption_VehicleId { get { return Resources.Caption_VehicleId; } }
        public string Caption_VehicleSpecification { get { return Resources.Caption_VehicleSpecification; } }
        public string Caption_VehicleType { get { return Resources.Caption_VehicleType; } }
        public string Corner { get { return TestResult.Corner; } }
        /// <summary>
        /// Speeds and radii use the current culture's default numeric format, so the decimal
        /// separator follows the user's locale.
        /// </summary>
        public string MinimumSpeed { get { return TestResult.MinimumSpeed.ToString(CultureInfo.CurrentCulture); } }
        public string MaximumSpeed { get { return TestResult.MaximumSpeed.ToString(CultureInfo.CurrentCulture); } }
        public string ApexSpeed { get { return TestResult.MinimumRadiusOfTurnSpeed.ToString(CultureInfo.CurrentCulture); } }
        public string EntrySpeed { get { return TestResult.StartSpeed.ToString(CultureInfo.CurrentCulture); } }
        public string ExitSpeed { get { return TestResult.EndSpeed.ToString(CultureInfo.CurrentCulture); } }
        public string MinimumRadiusOfTurn { get { return TestResult.MinimumRadiusOfTurn.ToString(CultureInfo.CurrentCulture); } }
        public string AverageRadiusOfTurn { get { return TestResult.AverageRadiusOfTurn.ToString(CultureInfo.CurrentCulture); } }
        /// <summary>
        /// Lateral accelerations are converted to double with the current culture, then formatted
        /// to four decimals with decimalPlaceFormat.
        /// </summary>
        public string AverageLateralAcceleration { get { return TestResult.AverageLateralAcceleration.ToDouble(CultureInfo.CurrentCulture).ToString(decimalPlaceFormat); } }
        public string MaximumLateralAcceleration { get { return TestResult.MaximumLateralAcceleration.ToDouble(CultureInfo.CurrentCulture).ToString(decimalPlaceFormat); } }
        public string State { get { return TestResult.State; } }
        public string TurnDirection { get { return TestResult.TurnDirection; } }
        public string CalculatedSuperelevation { get { return TestResult.CalculatedSuperelevation; } }
        /// <summary>
        /// Longitudinal accelerations convert with the invariant culture instead, then get the same
        /// four-decimal format.
        /// </summary>
        public string MinimumLongitudinalAcceleration { get { return TestResult.MinimumLongitudinalAcceleration.ToDouble(CultureInfo.InvariantCulture).ToString(decimalPlaceFormat); } }
        public string MaximumLongitudinalAcceleration { get { return TestResult.MaximumLongitudinalAcceleration.ToDouble(CultureInfo.InvariantCulture).ToString(decimalPlaceFormat); } }
        public string MaximumSiteSuperelevation { get { return Settings.MaximumSiteSuperelevation.ToString(CultureInfo.CurrentCulture); } }
        /// <summary>
        /// A null or empty Corner gives the fixed key Undefined; because Corner is tested first,
        /// TestResult.GroupingKey, which splits Corner, is only read when Corner has text.
        /// </summary>
        public string GroupingKey { get { return string.IsNullOrEmpty(TestResult.Corner) ? "Undefined" : TestResult.GroupingKey; } }
        public int MinimumRunsForReporting { get { return Settings.MinimumRunsForReporting; } }
        /// <summary>
        /// This and the next three settings are shown with one decimal place, so 12.34 becomes
        /// 12.3.
        /// </summary>
        public string HeadingChangeForTurnDetection { get { return Settings.StartOfCornerDeviation.ToString("F1"); } }
        public string HeadingChangeRequired { get { return Settings.MinimumChangeOfHeading.ToString("F1"); } }
        public string MaximumDistanceBetweenGates { get { return Settings.ResetDistance.ToString("F1"); } }
        public string MinimumSpeedRequired { get { return Settings.ResetSpeed.ToString("F1"); } }
        public string VehicleId { get { return Session.VehicleId; } }
        public string VehicleSpecification { get { return Session.VehicleSpecification; } }
        public string VehicleType { get { return Session.VehicleType; } }
        public string VehicleFleet { get { return Session.Fleet; } }
        /// <summary>
        /// The only settable value here; nothing in this class assigns it.
        /// </summary>
        public string LogRate { get; set; }
        public string SpeedUnits { get { return base.SpeedUnits; } }
        public string TimeZone { get { return Session.TimeZone; } }
        public string SpeedAtMaximumLateralAcceleration { get { return TestResult.SpeedAtMaxmimumLateralAcceleration.ToString("F1"); } }
        public string FooterText
        {
            get
            {
                // The grid's session supplies the creation date, while the time zone offset below
                // comes from this report's own Session.
                var s = TestResult.ParentGrid.Session;
                // First throws on a grid with no rows and Last throws when every row is an
                // aggregate row, so the footer needs at least one non-aggregate row.
                var firstResultItem = TestResult.ParentGrid.ResultItems.First();
                var lastResultItem = TestResult.ParentGrid.ResultItems.Last(x => !x.IsAggregateRow);
                var toLocalTime = false;
                DateTime testStartTime;
                DateTime testEndTime;
                // Date drops the time of day, so each time below is counted from midnight of the
                // session's creation date.
                var originalTime = s.Session.GetCreationDateTime().Date;
                {
                    // A null offset means times are shown as recorded; any value, zero included,
                    // takes the offset branch.
                    toLocalTime = Session.TimeZoneOffSetInSeconds != null ? true : false;

                    if (toLocalTime)
                    {
                        // Example: creation midnight, StartTime 3600, StartDay 1 and an offset of
                        // 7200 give 03:00 on the following day.
                        testStartTime = originalTime.AddSeconds(firstResultItem.StartTime)
                                                    .AddDays(firstResultItem.StartDay)
                                                    .AddSeconds(Session.TimeZoneOffSetInSeconds ?? 0)
                                                    .AddDays(0);
                        // The end uses the last non-aggregate row's EndTime and EndDay, shifted by
                        // the same offset.
                        testEndTime = originalTime.AddSeconds(lastResultItem.EndTime).AddDays(lastResultItem.EndDay)
                                                    .AddSeconds(Session.TimeZoneOffSetInSeconds ?? 0).AddDays(0);
                    }
                    else
                    {
                        // Without an offset the same day and seconds arithmetic applies with no
                        // shift.
                        testStartTime = originalTime.AddSeconds(firstResultItem.StartTime).AddDays(firstResultItem.StartDay);
                        testEndTime = originalTime.AddSeconds(lastResultItem.EndTime).AddDays(lastResultItem.EndDay);
                    }
                }

                // Only the hour of each time is printed, so a test from 09:15 to 09:50 reads as
                // 09h to 09h.
                return string.Format("{0} ({1:dd MMM yyyy HH}h to {2: dd MMM yyyy HH}h)", Session.SessionTitle, testStartTime, testEndTime);
            }
        }

        /// <summary>
        /// Built on first access; later changes to TurnDirection or GroupingKey do not alter the
        /// cached detail.
        /// </summary>
        protected override RunDrawDetail RunImageDetail
        {
            get
            {
                // A TurnDirection of LEFT in any letter case gets the first colour; every other
                // value, null included, gets the second.
                return runDrawDetail ?? (runDrawDetail = new RunDrawDetail(string.Equals(TurnDirection, "LEFT", StringComparison.InvariantCultureIgnoreCase)
                                                                                ? Color.FromArgb(0xff, 0x41, 0x8c, 0xf0)
                                                                                : Color.FromArgb(0xff, 0xfc, 0xb4, 0x41),
                                                                            runImageWidth: runImageSize,
                                                                            runImageHeight: runImageSize,
                                                                            groupingKey: GroupingKey));
            }
        }
    }
}
