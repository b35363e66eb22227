using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for GeneralPage.xaml
    /// </summary>
    public partial class GeneralPage : UserControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralPage"/> class.
        /// </summary>
        public GeneralPage()
        {
            // Builds the header buttons and the embedded general control; the named elements exist
            // only after this call.
            InitializeComponent();           
        }     
        #endregion
    }
}
