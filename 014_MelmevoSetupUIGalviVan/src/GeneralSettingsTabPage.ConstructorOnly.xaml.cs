/*
 * Code-behind for a WPF settings tab page; its constructor only loads the XAML-declared content,
 * and no other logic is defined here.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for GeneralSettingsTabPage.xaml
    /// </summary>
    public partial class GeneralSettingsTabPage : UserControl
    {
        #region Constructors and Destructor

        public GeneralSettingsTabPage()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
