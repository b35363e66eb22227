using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for VinExtractionTabPage.xaml
    /// </summary>
    public partial class VinExtractionTabPage : UserControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="VinExtractionTabPage"/> class.
        /// </summary>
        public VinExtractionTabPage()
        {
            // Builds the list and combo boxes declared in the markup; the named elements exist
            // only after this call.
            InitializeComponent();          
        }
        #endregion
    }
}
