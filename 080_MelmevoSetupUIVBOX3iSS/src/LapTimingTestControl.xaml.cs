using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for LapTimingTestControl.xaml
    /// </summary>
    public partial class LapTimingTestControl : UserControl
    {
        /// <summary>
        /// Builds the lap timing test control from its XAML; holds no logic of its own.
        /// </summary>
        public LapTimingTestControl()
        {
            InitializeComponent();
        }
    }
}
