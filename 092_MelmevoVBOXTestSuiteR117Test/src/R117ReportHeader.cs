/*
 * Wraps ReportHeaderBase for R117, passing the session dictionary, settings and title factory to
 * it in the base constructor's order.
 */
using System;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.R117Test
{
    public class R117ReportHeader : ReportHeaderBase<R117SessionData, R117Settings>
    {
        public R117ReportHeader(Dictionary<string, R117SessionData> data, System.Func<string> title, R117Settings settings) : base(data, settings, title)
        {
        }
    }
}
