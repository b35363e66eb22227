using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for BusUsageControl.xaml
    /// </summary>
    public partial class BusUsageControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML; this control adds no logic of its own.
        /// </summary>
        public BusUsageControl()
        {
            InitializeComponent();
        }
    }
}
