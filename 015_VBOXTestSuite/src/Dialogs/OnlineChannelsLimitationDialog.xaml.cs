/*
 * Code-behind for a plain WPF window whose constructor only loads its XAML layout, with no further
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace VBOXTestSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for OnlineChannelsLimitationDialog.xaml
    /// </summary>
    public partial class OnlineChannelsLimitationDialog : Window
    {
        public OnlineChannelsLimitationDialog()
        {
            InitializeComponent();
        }
    }
}
