using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for LinesOverviewControl.xaml
    /// </summary>
    public partial class LinesOverviewControl : UserControl
    {
        /// <summary>
        /// The constructor only loads the XAML. There is no code-behind logic.
        /// </summary>
        public LinesOverviewControl()
        {
            InitializeComponent();
        }
    }
}
