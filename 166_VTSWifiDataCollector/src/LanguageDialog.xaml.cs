/*
 * Code-behind for a window that loads its XAML layout and closes itself when its button is
 * clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace VTSWifiDataCollector
{
    /// <summary>
    /// Interaction logic for LanguageDialog.xaml
    /// </summary>
    public partial class LanguageDialog : Window
    {
        public LanguageDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any button bound to this handler closes the window and does nothing else.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
