using System.Windows.Controls;

namespace Melmevo.SetupUI.GalviVan
{
    /// <summary>
    /// Interaction logic for CanObdRequestTabPage.xaml
    /// </summary>
    public partial class CanObdRequestTabPage : UserControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CanObdRequestTabPage"/> class.
        /// </summary>
        public CanObdRequestTabPage()
        {
            // Builds the controls declared in the markup; named elements are null until this
            // returns, so nothing may touch them before it.
            InitializeComponent();
        }
        #endregion
    }
}
