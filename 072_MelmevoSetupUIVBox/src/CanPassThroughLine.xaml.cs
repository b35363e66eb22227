using System.Windows.Controls;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for CanPassThroughLine.xaml
    /// </summary>
    public partial class CanPassThroughLine : UserControl
    {
        /// <summary>
        /// Its five columns match the header grid of CanPassThroughTabPage, so layout changes need
        /// making in both.
        /// </summary>
        public CanPassThroughLine()
        {
            InitializeComponent();
        }
    }
}
