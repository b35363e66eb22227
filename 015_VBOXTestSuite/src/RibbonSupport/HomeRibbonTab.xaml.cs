/*
 * Code-behind for a ribbon tab whose content comes entirely from its XAML, loaded by
 * InitializeComponent in the constructor.
 */
using System.Windows.Controls.Ribbon;
using VBOXTestSuite.Properties;

namespace VBOXTestSuite.RibbonSupport
{
    /// <summary>
    /// Interaction logic for HomeRibbonTab.xaml
    /// </summary>
    public partial class HomeRibbonTab : RibbonTab
    {
        public HomeRibbonTab()
        {
            InitializeComponent();
        }
    }
}
