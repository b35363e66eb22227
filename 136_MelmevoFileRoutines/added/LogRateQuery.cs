using System.Windows.Forms;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Asks the user for the log rate of a file whose time column could not give one.
    /// </summary>
    internal class LogRateQuery : Form
    {
        private readonly NumericUpDown rate = new NumericUpDown { Minimum = 0.01m, Maximum = 1000m, DecimalPlaces = 2, Value = 10m, Left = 12, Top = 36, Width = 120 };

        public LogRateQuery()
        {
            Text = "Log rate";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new System.Drawing.Size(260, 100);
            var label = new Label { Text = "Log rate (Hz):", Left = 12, Top = 12, AutoSize = true };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 92, Top = 66 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 172, Top = 66 };
            Controls.AddRange(new Control[] { label, rate, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public double LogRate => (double)rate.Value;
    }
}
