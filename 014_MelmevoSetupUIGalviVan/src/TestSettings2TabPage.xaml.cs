/*
 * Code-behind for a tab page that only builds its XAML-declared content when constructed.
 */
namespace Melmevo.SetupUI.GalviVan
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TestSettings2TabPage.xaml
    /// </summary>
    public partial class TestSettings2TabPage : UserControl
    {
        public TestSettings2TabPage()
        {
            // Loads the controls declared in the XAML; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
