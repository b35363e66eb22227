using System.Windows.Controls;

namespace Melmevo.SetupUI.CAN02
{
    /// <summary>
    /// Interaction logic for OutgoingCanTabPage.xaml.
    /// </summary>
    public partial class OutgoingCanTabPage : UserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OutgoingCanTabPage"/> class.
        /// </summary>
        public OutgoingCanTabPage()
        {
            // Builds the send mode, send options and channel groups declared in the markup.
            InitializeComponent();
        }

        #endregion
    }
}
