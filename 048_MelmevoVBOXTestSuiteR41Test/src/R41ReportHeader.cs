/*
 * Report header for this test; its constructor only forwards the session data, settings and title
 * callback to the generic base header.
 */
using System;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.R41Test
{
    public class R41ReportHeader : ReportHeaderBase<R41SessionData, R41Settings>
    {
        public R41ReportHeader(Dictionary<string, R41SessionData> data, Func<string> title, R41Settings settings)
            : base(data, settings, title)
        {
        }
    }
}
