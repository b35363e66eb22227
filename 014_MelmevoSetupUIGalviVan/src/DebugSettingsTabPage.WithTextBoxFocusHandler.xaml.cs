/*
 * Code-behind for a WPF tab page that loads its XAML content and offers a focus handler that
 * selects all of a text box's text.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for DebugSettingsTabPage.xaml
    /// </summary>
    public partial class DebugSettingsTabPage : UserControl
    {
        #region Constructors and Destructor

        public DebugSettingsTabPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The as cast yields null for a sender that is not a TextBox, so the null-conditional call
        /// then does nothing.
        /// </summary>
        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var sendingTextBox = sender as TextBox;
            sendingTextBox?.SelectAll();
        }

        #endregion
    }
}
