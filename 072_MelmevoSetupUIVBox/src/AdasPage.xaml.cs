using System.Windows.Controls;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for AdasPage.xaml
    /// </summary>
    public partial class AdasPage : UserControl
    {
        /// <summary>
        /// Loads the title bar, the ADAS control and the channel usage table from XAML.
        /// </summary>
        public AdasPage()
        {
            InitializeComponent();
        }
    }
}
