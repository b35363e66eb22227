/*
 * Holds one MAF curve point for a Category B report: a run number, a deceleration and force pair,
 * a caption and an order value. All are set in the constructor, and the header goes to
 * ReportDataBase.
 */
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;

    public class MAFCurveReportData : ReportDataBase
    {
        public MAFCurveReportData(R139CategoryBReportHeader header, string runno, double decel, double force, string caption, int order)
            : base(header)
        {
            this.RunNo = runno;
            this.Order = order;
            this.Decel = decel;
            this.Force = force;
            this.Caption = caption;
        }

        public string RunNo { get; set; }

        public int Order { get; set; }

        public double Decel { get; set; }

        public double Force { get; set; }

        public string Caption { get; set; }
    }
}
