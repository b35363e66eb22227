namespace Melmevo.SetupUI.ADC03
{
    using System.Windows.Controls;

    public partial class ChannelsControl : UserControl
    {
        /// <summary>
        /// Builds the channel editor. Name and Units text boxes hook TextBox_TextChanged, which
        /// rewrites characters as they are typed.
        /// </summary>
        public ChannelsControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Assigned to the textbox's changed event. If a user inputs some special characters then insert the
        /// correct ones instead
        /// </summary>
        /// <param name="sender">textbox</param>
        /// <param name="e">event arguments</param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                int selectionStart = textBox.SelectionStart;
                string text = textBox.Text;
                // Spaces become underscores and square brackets become round ones. Each swap keeps
                // the length, so the saved caret index still points to the same place.
                text = text.Replace(' ', '_');
                text = text.Replace('[', '(');
                text = text.Replace(']', ')');
                // Only write back when something changed. Setting Text raises TextChanged again,
                // and the second pass finds nothing to swap and stops.
                if (!string.Equals(textBox.Text, text))
                {
                    textBox.Text = text;
                }
                // Assigning Text resets the caret, so put it back where the user was typing.
                textBox.SelectionStart = selectionStart;
            }
        }
    }
}
