/*
 * Code-behind for a WPF test settings tab page; its constructor only loads the XAML-declared
 * content, with no other logic.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for TestSettings2TabPage.xaml
    /// </summary>
    public partial class TestSettings2TabPage : UserControl
    {
        #region Constructors and Destructor

        public TestSettings2TabPage()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
