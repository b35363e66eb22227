using System.Windows.Controls;

namespace Melmevo.SetupUI.CAN02
{
    /// <summary>
    /// Interaction logic for CanControl.xaml
    /// </summary>
    public partial class CanControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CanControl"/> class.
        /// </summary>
        public CanControl()
        {
            // Builds the incoming and outgoing tab pages declared in the markup; this class adds
            // no behaviour.
            InitializeComponent();
        }
        
        #endregion
    }
}
