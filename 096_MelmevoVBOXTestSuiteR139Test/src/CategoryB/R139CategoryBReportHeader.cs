/*
 * Category B report header that copies the session dictionary into a new one, with each value
 * upcast to R139SessionData, because the base constructor takes that value type.
 */
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class R139CategoryBReportHeader : ReportHeaderBase
    {
        public R139CategoryBReportHeader(Dictionary<string, R139CategoryBSessionData> data, R139CategoryBSettings settings, Func<string> title)
            : base(data.ToDictionary(c => c.Key, d => (R139SessionData)d.Value), settings, title)
        {
        }
    }
}
