namespace Melmevo.SetupUI.GalviVan
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for GeneralSettingsTabPage.xaml.
    /// </summary>
    public partial class GeneralSettingsTabPage : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralSettingsTabPage"/> class.
        /// </summary>
        public GeneralSettingsTabPage()
        {
            // Creates the XAML elements, so the named user, test order and test settings controls
            // exist only after this call.
            this.InitializeComponent();
        }
    }
}
