using System.Collections.Generic;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.R117Test
{
    /// <summary>
    /// The view model's state that R117TestService reads and sets (the service does the work of the
    /// view model's hooks of the earlier generation): the headings at the start of this run and of
    /// the last one, the flag of a run in the same direction, the last GNSS record and the report data.
    /// </summary>
    public partial class R117TestViewModel
    {
        internal double? HeadingAtStartOfTest { get => headingAtStartOfTest; set => headingAtStartOfTest = value; }

        internal double? HeadingAtEndOfTest { get => headingAtEndOfTest; set => headingAtEndOfTest = value; }

        internal double ResetTestFlag { get => resetTestFlag; set => resetTestFlag = value; }

        /// <summary>The last GNSS record received before the run (its heading is the run's start heading).</summary>
        internal GNSSGroupChannelsRecord PreviousGNSSRecord { get; set; }

        internal List<R117ReportData> ReportDataSet { get => reportDataSet; set => reportDataSet = value; }
    }
}
