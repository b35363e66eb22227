/*
 * Code-behind for the CAN ECU tab. It only loads the tab's XAML content.
 */
using Melmevo.WPF.Controls;
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for CanEcuTabPage.xaml
    /// </summary>
    public partial class CanEcuTabPage : UserControl
    {
        public CanEcuTabPage()
        {
            InitializeComponent();
        }
    }
}
