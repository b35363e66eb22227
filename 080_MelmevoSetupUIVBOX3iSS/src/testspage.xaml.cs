using System.Windows;
using System.Windows.Controls;


namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for TestsPage.xaml
    /// </summary>
    public partial class TestsPage : UserControl
    {
        public TestsPage()
        {
            // Builds the title row, channel usage button and tests control from XAML.
            InitializeComponent();
        }
    }
}
