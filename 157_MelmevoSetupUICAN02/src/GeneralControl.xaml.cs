using System.Windows.Controls;

namespace Melmevo.SetupUI.CAN02
{
    /// <summary>
    /// Interaction logic for GeneralControl.xaml.
    /// </summary>
    public partial class GeneralControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralControl"/> class.
        /// </summary>
        public GeneralControl()
        {
            // Builds the connection, device details and language groups declared in the markup.
            this.InitializeComponent();
        }

        #endregion Constructor
    }
}
