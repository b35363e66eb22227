/*
 * Report header for friction runs, carrying request number, date, track, driver and car text, with
 * the title supplied lazily by the caller's delegate.
 */
using System;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.FrictionTest
{
    public class FrictionTestReportHeader : ReportHeaderBase
    {
        protected override bool UsesGraphScreenShotAsImageInReport => true;
        public string RequestNo { get; set; }
        public string Date { get; set; }
        public string Track { get; set; }
        public string Driver { get; set; }
        public string Car { get; set; }

        public FrictionTestReportHeader(Func<string> title) : base(title)
        {
        }
    }
}
