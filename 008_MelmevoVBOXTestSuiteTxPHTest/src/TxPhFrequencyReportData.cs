/*
 * Holds one row of a frequency report, the circuit, category band, occurrence count, band minimum
 * and colour, and passes the report header to the base class.
 */
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    public class TxPhFrequencyReportData : ReportDataBase
    {
        public TxPhFrequencyReportData(ReportHeaderBase header)
            : base(header)
        {
        }

        public string Circuit { get; set; }

        public string TxPhCategory { get; set; }

        public int Occurrences { get; set; }

        public int MinTxPh { get; set; }

        public string Color { get; set; }
    }
}
