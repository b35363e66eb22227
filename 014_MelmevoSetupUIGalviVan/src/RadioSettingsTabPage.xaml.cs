namespace Melmevo.SetupUI.GalviVan
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RadioSettingsTabPage.xaml
    /// </summary>
    public partial class RadioSettingsTabPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RadioSettingsTabPage"/> class.
        /// </summary>
        public RadioSettingsTabPage()
        {
            // Creates the XAML elements, so the MAC address, system ID and channel spinners exist
            // only after this call.
            this.InitializeComponent();
        }
    }
}
