using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for GeneralPage.xaml
    /// </summary>
    public partial class GeneralPage
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralPage"/> class.
        /// </summary>
        public GeneralPage()
        {
            // Only loads its XAML; the channel usage table sits in a Reveal over the general
            // control in the same grid cell.
            InitializeComponent();
        }
        #endregion
    }
}
