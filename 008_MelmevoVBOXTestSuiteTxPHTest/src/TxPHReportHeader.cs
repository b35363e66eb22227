/*
 * Report header for this test that ties ReportHeaderBase to its session data and settings types.
 * It passes the session, the settings and the lazily evaluated title straight to the base.
 */
using System;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    public class TxPHReportHeader : ReportHeaderBase<TxPHSessionData, TxPHTestSettings>
    {
        public TxPHReportHeader(TxPHSessionData sessionData, TxPHTestSettings settings, Func<string> title)
            : base(sessionData, settings, title)
        {
        }
    }
}
