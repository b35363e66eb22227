/*
 * Rewrites text typed into a text box as it changes: spaces become underscores and square brackets
 * become parentheses, and the caret is kept in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.IMU04
{
    /// <summary>
    /// Interaction logic for ChannelsControl.xaml
    /// </summary>
    public partial class ChannelsControl : UserControl
    {
        public ChannelsControl()
        {
            InitializeComponent();
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;

            if (textBox != null)
            {
                // Each replacement swaps one character for one, so the saved caret stays valid.
                // For example, "a b" with the caret at 3 becomes "a_b" with the caret still at 3.
                var caret = textBox.SelectionStart;

                var text = textBox.Text;
                text = text.Replace(' ', '_');
                text = text.Replace('[', '(');
                text = text.Replace(']', ')');

                // Setting Text raises TextChanged again. Writing only when something changed ends
                // that second pass.
                if (!string.Equals(textBox.Text, text))
                {
                    textBox.Text = text;
                }

                textBox.SelectionStart = caret;
            }
        }
    }
}
