using System.Windows.Controls;

namespace Melmevo.SetupUI.VB05_100SPS
{
    /// <summary>
    /// Interaction logic for TestsPage.xaml
    /// </summary>
    public partial class TestsPage : UserControl
    {
        /// <summary>
        /// Hosts a TestsControl under a title and load/save config buttons, all declared in the
        /// XAML.
        /// </summary>
        public TestsPage()
        {
            InitializeComponent();
        }
    }
}
