/*
 * Report and accuracy service for speed-range brake tests. It builds the report header from the
 * view model and computes the accuracy figure for the distance column.
 */
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

using System;
using System.Collections.Generic;
using System.Linq;


namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    public class SpeedRangeBrakeTestService : BrakeTestServiceBase<SpeedRangeBrakeTestViewModel, SpeedRangeTestResult, SpeedRangeLineResult>
    {
        protected override ReportHeaderBase FetchReportHeader(SpeedRangeBrakeTestViewModel plugin) => new SpeedRangeBrakeTestReportHeader(GetSessionDataList<SpeedRangeBrakeTestSessionData>(plugin), (SpeedRangeBrakeTestSettings)plugin.MySetting, () => plugin.HeadingWithParametersToDisplay);

        /// <summary>
        /// For the Distance column, accuracy is StdDev/mean × 100 over the selected, completed
        /// runs; for example, three runs of equal distance give 0. Every other column returns null.
        /// </summary>
        protected override double? GetAccuracyValue(SpeedRangeBrakeTestViewModel plugin, GridColumnInfo col, IEnumerable<SpeedRangeTestResult> results, string resultCategory)
        {
            if (col.PropertyName == nameof(TestResultBase.Distance))
            {
                var selectedResults = results.Where(c => c.IsSelected && c.RunComplete);

                // With two or fewer qualifying runs, no accuracy value is produced.
                if (selectedResults.Count() > 2)
                {
                    var values = selectedResults.Select(d => Convert.ToDouble(d.GetPropertyValue(col)));
                    return values.StdDev() / values.Average() * 100.0;
                }
            }
            return null;
        }
    }
}
