using System.Windows.Controls;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for CanPage.xaml
    /// </summary>
    public partial class CanPage : UserControl
    {
        /// <summary>
        /// Loads the title bar, the CAN control and the channel usage table from XAML.
        /// </summary>
        public CanPage()
        {
            InitializeComponent();
        }
    }
}
