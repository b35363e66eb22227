using System.Windows.Controls;

namespace Melmevo.SetupUI.CAN02
{
    /// <summary>
    /// Interaction logic for GeneralPage.xaml.
    /// </summary>
    public partial class GeneralPage : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralPage"/> class.
        /// </summary>
        public GeneralPage()
        {
            // Builds the title, load and save buttons, and the hosted GeneralControl declared in
            // the markup.
            InitializeComponent();
        }

        #endregion
    }
}
