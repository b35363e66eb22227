namespace Melmevo.SetupUI.GalviVan
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for NetworkSettingsTabPage.xaml.
    /// </summary>
    public partial class NetworkSettingsTabPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSettingsTabPage"/> class.
        /// </summary>
        public NetworkSettingsTabPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Method called when keyboard focus got on this text box.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyboardFocusChangedEventArgs"/> instance containing the event data.</param>
        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Wired to both the SSID and password boxes, so the sender tells which one got focus.
            var textBox = sender as TextBox;
            // A sender that is not a TextBox is ignored rather than throwing.
            if (textBox == null)
            {
                return;
            }

            // Selecting everything on focus lets the next keystroke replace the whole value
            // instead of inserting into it.
            textBox.SelectAll();
        }
    }
}
