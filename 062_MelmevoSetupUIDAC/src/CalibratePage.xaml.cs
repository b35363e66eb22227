using System.Windows.Controls;

namespace Melmevo.SetupUI.DAC
{
    /// <summary>
    /// Interaction logic for CalibratePage.xaml
    /// </summary>
    public partial class CalibratePage : UserControl
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CalibratePage"/> class.
        /// </summary>
        public CalibratePage()
        {
            // Builds the title bar with Load and Save buttons over an empty Original group box.
            InitializeComponent();
        }
        #endregion
    }
}
