/*
 * Report header for this test. It passes the string-keyed session data, the settings and the title
 * callback to the base class unchanged.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using System;
using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.CoastdownGTR15Test
{
    public class CoastDownGTR15ReportHeader : ReportHeaderBase<CoastdownGTR15SessionData, CoastdownGTR15Settings>
    {
        public CoastDownGTR15ReportHeader(Dictionary<string, CoastdownGTR15SessionData> data, CoastdownGTR15Settings settings, Func<string> title)
            : base(data, settings, title)
        {
        }
    }
}
