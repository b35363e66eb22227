/*
 * Report data for one run and one of its line results; it passes the header, run and line straight
 * to the multiple-runs base and adds nothing.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.ADASGeneralTest.Properties;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    public class MainReportData : MultipleRunsReportDataBase
    {
        public MainReportData(ReportHeaderBase header, TestRunResultBase test, TestRunLineResultBase line) : base(header, test, line)
        {
        }
    }



}
