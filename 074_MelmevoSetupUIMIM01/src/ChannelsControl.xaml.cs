/*
 * WPF user control code-behind that rewrites spaces and square brackets typed into its text boxes.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.MIM01
{
    public partial class ChannelsControl : UserControl
    {
        public ChannelsControl()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox t)
            {
                int cur = t.SelectionStart;
                string s = t.Text;
                s = s.Replace(' ', '_');
                s = s.Replace('[', '(');
                s = s.Replace(']', ')');
                // Assigning Text raises this handler again, and the equality check ends that
                // second pass because the text no longer changes.
                if (!string.Equals(t.Text, s)) t.Text = s;
                // Each replacement keeps the length, so the saved caret index still fits the
                // rewritten text.
                t.SelectionStart = cur;
            }
        }
    }
}
