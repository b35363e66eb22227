using System;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    /// <summary>
    /// Report header whose title comes from a delegate and which uses the graph screenshot as its
    /// image.
    /// </summary>
    public class ReportHeader : ReportHeaderBase
    {
        public ReportHeader(Func<string> title) : base(title)
        {
        }

        protected override bool UsesGraphScreenShotAsImageInReport { get { return true; } }  // set false if you do not have a Graph View
    }
}
