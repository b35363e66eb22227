using System.Collections.Generic;
using System.Linq;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// The report's graph data set: the points of the runs' speed and sound pressure against
    /// distance (R51TestResult's Distance, Speed, Spl1 and Spl2 series), one row a point.
    /// </summary>
    public class R51ReportGraphData : ReportDataBase
    {
        public R51ReportGraphData(ReportHeaderBase header)
            : base(header)
        {
        }

        public R51ReportGraphData(ReportHeaderBase header, R51TestResult testResult, int index)
            : base(header)
        {
            RunId = testResult.Id.ToString();
            Category = testResult.Category;
            Distance = testResult.Distance[index];
            Speed = testResult.Speed[index];
            Spl1 = testResult.Spl1?[index];
            Spl2 = testResult.Spl2?[index];
        }

        public string RunId { get; }

        public string Category { get; }

        public double Distance { get; }

        public double Speed { get; }

        public double? Spl1 { get; }

        public double? Spl2 { get; }

        /// <summary>The points of the given runs, run after run.</summary>
        internal static List<R51ReportGraphData> FromResults(ReportHeaderBase header, IEnumerable<R51TestResult> results)
        {
            return results.Where(r => r.Distance != null)
                .SelectMany(r => Enumerable.Range(0, r.Distance.Length).Select(i => new R51ReportGraphData(header, r, i)))
                .ToList();
        }
    }
}
