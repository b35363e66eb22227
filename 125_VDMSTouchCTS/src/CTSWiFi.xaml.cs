/*
 * Provides the WiFi test page and a control that saves WLAN settings. The control's command is
 * enabled only while both the SSID and password boxes hold text. Running it asks for a folder and
 * writes a file named WLAN there, with the trimmed SSID on the first line and the trimmed password
 * on the second.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.WPF.Controls;

using System.Windows.Threading;

namespace VDMSTouchCTS
{
    #region Test Case WiFi
    #region Page
    /// <summary>
    /// Interaction logic for CTSWiFiPage.xaml
    /// </summary>
    public partial class CTSWiFiPage : UserControl
    {
        public CTSWiFiPage()
        {
            InitializeComponent();
        }
    }
    #endregion

    #region Control
    /// <summary>
    /// Interaction logic for CTSWiFiControl.xaml
    /// </summary>
    public partial class CTSWiFiControl : UserControl
    {
        public CTSWiFiControl()
        {
            // Created before InitializeComponent so the command already exists when the XAML is
            // loaded.
            this.WLANCreatorButton_Click = new Melmevo.Core.Win.MelmevoCommand(this.CreateWLAN, this.CanCreateWLAN);
            InitializeComponent();
        }

        private void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox sen = sender as TextBox;
            // Returns without action when the event came from something other than a TextBox.
            if (sen == null) return;
            // Select all now we have focus
            sen.SelectAll();
        }

        #region WLAN Configurator

        public ICommand WLANCreatorButton_Click { get; private set; }

        private void CreateWLAN(object parameter)
        {
            var folderBrowserDialog = new FolderBrowserDialog();

            if (folderBrowserDialog.ShowDialog().Value)
            {
                using (TextWriter writer = new StreamWriter(Path.Combine(folderBrowserDialog.FileName, "WLAN")))
                {
                    writer.WriteLine(this.SsidTextBox.Text.Trim());
                    writer.WriteLine(this.PasswordTextBox.Text.Trim());
                }
            }
        }

        private bool CanCreateWLAN(object parameter)
        {
            // Checks the untrimmed text, so a box holding only spaces counts as filled.
            return !string.IsNullOrEmpty(this.SsidTextBox.Text) && !string.IsNullOrEmpty(this.PasswordTextBox.Text);
        }
        #endregion
    }
    #endregion
    #endregion
}
