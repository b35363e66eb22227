/*
 * Holds one reference-test report point: the session key and run number it came from, an X value,
 * an optional Y value, and an integer type with an optional caption. The header is passed to
 * ReportDataBase, and every value is fixed by the constructor.
 */
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;

    public class ReferenceTestReportData : ReportDataBase
    {
        private string sessionKey;

        public ReferenceTestReportData(R139CategoryBReportHeader header, string sessionkey, string runno, double x, double y, int type, string typeCaption = null)
            : base(header)
        {
            this.sessionKey = sessionkey;
            this.RunNo = runno;
            this.X = x;
            this.Y = y;
            this.Type = type;
            this.TypeCaption = typeCaption;
        }

        public string RunNo { get; set; }

        public double X { get; set; }

        /// <summary>
        /// Nullable, but the constructor always stores a number here, so Y is null only if
        /// something assigns null later.
        /// </summary>
        public double? Y { get; set; }

        public int Type { get; set; }

        public string TypeCaption { get; set; }

        /// <summary>
        /// Read-only, unlike the other properties, so the session key stays as constructed.
        /// </summary>
        public string SessionKey => this.sessionKey;
    }
}
