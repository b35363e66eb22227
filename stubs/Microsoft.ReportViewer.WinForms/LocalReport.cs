// Stand-in for the Microsoft ReportViewer WinForms control (Microsoft.Reporting.WinForms): a report
// processed on this machine. It keeps the definition and the data sources; Render gives no
// pages (an empty document), as the renderer is not here.
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport : IDisposable
    {
        private byte[] definition;

        public string DisplayName { get; set; }

        public bool EnableExternalImages { get; set; }

        public Collection<ReportDataSource> DataSources { get; } = new Collection<ReportDataSource>();

        public void LoadReportDefinition(Stream report)
        {
            using (var copy = new MemoryStream())
            {
                report.CopyTo(copy);
                definition = copy.ToArray();
            }
        }

        public void Refresh()
        {
        }

        public byte[] Render(string format, string deviceInfo = null)
        {
            return new byte[0];
        }

        public void Dispose()
        {
            DataSources.Clear();
            definition = null;
        }
    }

    public class ReportDataSource
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }
}
