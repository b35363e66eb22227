/*
 * Holds one row of the custom coast-down report: the selection flag, run count, start time, the
 * interval and its caption, direction, notes and end speed, all built on a shared report header.
 */
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.CoastDownABNT_NBRTest
{
    public class CoastDownCustomReportDataSet : ReportDataBase
    {
        public CoastDownCustomReportDataSet(ReportHeaderBase header) : base(header)
        {
        }

        public bool IsSelected { get; set; }

        public int Runs { get; set; }

        public string StartTime { get; set; }

        public string IntervalCaption { get; set; }

        public double Interval { get; set; }

        public int Direction { get; set; }

        public string Notes { get; set; }

        public bool HasNotes { get; set; }

        public double EndSpeedInUserUnit { get; set; }

        /// <summary>
        /// Both decimal counts are read from the global format options on every access, so they
        /// follow any later change to those options.
        /// </summary>
        public int TimeDecimals { get { return FormatOptions.Instance.TimeAlwaysInSeconds.DecimalPlaces; } }

        public int SpeedDecimals { get { return FormatOptions.Instance.Speed.DecimalPlaces; } }
    }
}
