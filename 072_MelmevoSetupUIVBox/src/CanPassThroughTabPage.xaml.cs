using System.Windows.Controls;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for CanPassThroughTabPage.xaml
    /// </summary>
    public partial class CanPassThroughTabPage : UserControl
    {
        /// <summary>
        /// Builds the column headers that line up with the CanPassThroughLine columns.
        /// </summary>
        public CanPassThroughTabPage()
        {
            InitializeComponent();
        }
    }
}
