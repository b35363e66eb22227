/*
 * Report header for R138 sessions. It passes the keyed session data, settings and title delegate
 * to the base, swapping the title and settings arguments into the base order.
 */
using System;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.R138Test
{
    public class R138ReportHeader : ReportHeaderBase<R138SessionData, R138Settings>
    {
        public R138ReportHeader(Dictionary<string, R138SessionData> data, Func<string> title, R138Settings settings) : base(data, settings, title)
        {
        }
    }
}
