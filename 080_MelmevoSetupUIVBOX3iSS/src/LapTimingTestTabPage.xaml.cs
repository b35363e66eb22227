using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for LapTimingTestTabPage.xaml
    /// </summary>
    public partial class LapTimingTestTabPage : UserControl
    {
        /// <summary>
        /// Builds the lap timing tab from its XAML; holds no logic of its own.
        /// </summary>
        public LapTimingTestTabPage()
        {
            InitializeComponent();
        }
    }
}
