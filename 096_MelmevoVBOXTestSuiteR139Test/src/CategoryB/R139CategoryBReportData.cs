/*
 * Category B report row that passes header, test result and line result to R139ReportDataBase and
 * adds one flag for reference-test rows.
 */
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.VBOXTestSuite.PluginBase;

    public class R139CategoryBReportData : R139ReportDataBase
    {
        public R139CategoryBReportData(R139CategoryBReportHeader header, R139CategoryBTestResult test, R139CategoryBLineResult line)
            : base(header, test, line)
        {
        }

        /// <summary>
        /// True only when the category exactly equals "ReferenceTest" (ordinal, case-sensitive), so
        /// "AssesmentTest" or any other value gives false.
        /// </summary>
        public bool IsReferenceCategory => this.TestResult.Category == "ReferenceTest";
    }
}
