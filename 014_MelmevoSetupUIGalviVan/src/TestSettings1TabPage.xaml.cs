using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan 
{
    /// <summary>
    /// Interaction logic for TestSettings1TabPage.xaml
    /// </summary>
    public partial class TestSettings1TabPage : UserControl
    {
        /// <summary>
        /// All gate, width and display time controls are declared in XAML; nothing is wired here.
        /// </summary>
        public TestSettings1TabPage()
        {
            InitializeComponent();
        }
    }
}
