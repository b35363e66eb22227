using System.Windows.Controls;

namespace Melmevo.SetupUI.CAN02
{
    /// <summary>
    /// Interaction logic for CanPage.xaml.
    /// </summary>
    public partial class CanPage : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CanPage"/> class.
        /// </summary>
        public CanPage()
        {
            // Builds the title, load and save buttons, and the hosted CanControl declared in the
            // markup.
            InitializeComponent();
        }

        #endregion
    }
}
