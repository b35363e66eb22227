// Stand-in for the Microsoft ReportViewer WinForms control (Microsoft.Reporting.WinForms): a report
// renderer. It keeps the report and raises RenderingComplete when asked to refresh; it draws nothing.
using System;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : UserControl
    {
        public ProcessingMode ProcessingMode { get; set; } = ProcessingMode.Remote;

        public LocalReport LocalReport { get; } = new LocalReport();

        public event RenderingCompleteEventHandler RenderingComplete;

        public void RefreshReport()
        {
            RenderingComplete?.Invoke(this, new RenderingCompleteEventArgs());
        }
    }

    public delegate void RenderingCompleteEventHandler(object sender, RenderingCompleteEventArgs e);

    public class RenderingCompleteEventArgs : EventArgs
    {
        public Exception Exception { get; }
    }

    public enum ProcessingMode
    {
        Local,
        Remote,
    }
}
