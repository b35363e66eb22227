/*
 * Code-behind for a WPF settings tab page; the constructor just loads the XAML-declared content,
 * and nothing else is defined.
 */
using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for RadioSettingsTabPage.xaml
    /// </summary>
    public partial class RadioSettingsTabPage : UserControl
    {
        #region Constructors and Destructor

        public RadioSettingsTabPage()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
