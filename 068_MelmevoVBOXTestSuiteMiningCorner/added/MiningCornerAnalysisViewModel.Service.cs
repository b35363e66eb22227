using System;
using System.Collections.Generic;
using Melmevo.Core.Filters;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// The view model's state that MiningCornerAnalysisService reads and sets (the service does the
    /// work of the view model's hooks of the earlier generation): the run in progress and its start
    /// heading, the heading change so far, the channels it reads and smooths, and the report data.
    /// </summary>
    public partial class MiningCornerAnalysisViewModel
    {
        internal bool TestStarted { get => testStarted; set => testStarted = value; }

        internal double? StartHeading { get => startHeading; set => startHeading = value; }

        internal double HeadingChange { get => headingChange; set => headingChange = value; }

        internal MelmevoChannel VehicleWeightChannel { get => vehicleWeightChannel; set => vehicleWeightChannel = value; }

        /// <summary>The radius of turn of the record being processed (none when the record has no such channel).</summary>
        internal double? RadiusOfTurnChannel { get; set; }

        /// <summary>The lateral acceleration of the record being processed (none when the record has no such channel).</summary>
        internal double? LateralAccelerationChannel { get; set; }

        internal static WindowsmoothFilter RadiusOfTurnSmoother { get => radiusOfTurnSmoother; set => radiusOfTurnSmoother = value; }

        internal static WindowsmoothFilter LateralAccelerationSmoother { get => lateralAccelerationSmoother; set => lateralAccelerationSmoother = value; }

        internal List<MiningCornerAnalysisReportData> ReportDataSet { get => reportDataSet; set => reportDataSet = value; }

        internal List<MiningCornerAnalysisCustomReportData> CustomReportData { get => customReportData; set => customReportData = value; }

        /// <summary>
        /// The session data made for each session: the corner analysis condition takes the settings
        /// only (TestConditionBase&lt;Settings&gt;), so the session data class is named here.
        /// </summary>
        public override Type SessionDataType => typeof(MiningCornerAnalysisSessionData);
    }
}
