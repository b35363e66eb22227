/*
 * Gives multiple-runs report data a typed view over its non-generic base. The constructor hands
 * the header, run result and line result to the base, and each property casts the stored object
 * back to its concrete generic type when read. Session data is found in the header by SessionKey,
 * and settings come straight from the header.
 */
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public abstract class MultipleRunsReportDataBase<SessionDataClass,SettingsClass,TestRunClass,TestLineClass> : MultipleRunsReportDataBase
        where  SessionDataClass : SessionDataBase
        where  SettingsClass : SettingsBase
        where  TestRunClass : TestRunResultBase
        where  TestLineClass : TestRunLineResultBase
    {
        public MultipleRunsReportDataBase(ReportHeaderBase<SessionDataClass, SettingsClass> header, TestRunClass testResult, TestLineClass lineResult) : base(header,testResult,lineResult)
        {
        }

        protected ReportHeaderBase<SessionDataClass, SettingsClass> Header
        {
            get
            {
                // This cast, like those in TestResult and LineResult, throws InvalidCastException
                // if the base holds an object of another type.
                return (ReportHeaderBase<SessionDataClass, SettingsClass>)base.Header;
            }
        }

        public SessionDataClass Session
        {
            get
            {
                // Not cached: every read repeats the header lookup with the current SessionKey.
                return Header.GetSessionData(SessionKey);
            }
        }

        public SettingsClass Settings
        {
            get
            {
                return Header.Settings;
            }
        }

        public TestRunClass TestResult
        {
            get
            {
                return (TestRunClass)base.TestResult;
            }
        }

        public TestLineClass LineResult
        {
            get
            {
                return (TestLineClass)base.LineResult;
            }
        }
    }
}
