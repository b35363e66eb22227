using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for MfdLapTimesTab.xaml
    /// </summary>
    public partial class MfdLapTimesTab : UserControl
    {
        public MfdLapTimesTab()
        {
            // Only builds the lap time, split point and option groups.
            this.InitializeComponent();
        }
    }
}
