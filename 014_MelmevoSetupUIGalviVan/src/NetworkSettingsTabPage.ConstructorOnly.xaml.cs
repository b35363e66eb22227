/*
 * Code-behind for a WPF settings tab page whose only code is a constructor that loads the content
 * declared in its XAML.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for NetworkSettingsTabPage.xaml
    /// </summary>
    public partial class NetworkSettingsTabPage : UserControl
    {
        #region Constructors and Destructor

        public NetworkSettingsTabPage()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
