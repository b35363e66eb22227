/*
 * Code-behind for a WPF settings control that loads its XAML content and selects all text in a
 * focused text box.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for SettingsControl.xaml
    /// </summary>
    public partial class SettingsControl : UserControl
    {
        public SettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A sender other than a TextBox casts to null and is ignored, so the handler never throws
        /// here.
        /// </summary>
        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var sendingTextBox = sender as TextBox;
            sendingTextBox?.SelectAll();
        }
    }
}
