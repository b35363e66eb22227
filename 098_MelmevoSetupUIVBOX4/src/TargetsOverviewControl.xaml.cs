using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for TargetsOverviewControl.xaml
    /// </summary>
    public partial class TargetsOverviewControl : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML and adds no behaviour.
        /// </summary>
        public TargetsOverviewControl()
        {
            InitializeComponent();
        }
    }
}
