using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for BrakeTestsControl.xaml
    /// </summary>
    public partial class BrakeTestsControl : UserControl
    {
        /// <summary>
        /// Builds the brake tests control from its XAML.
        /// </summary>
        public BrakeTestsControl()
        {
            InitializeComponent();
        }
    }
}
