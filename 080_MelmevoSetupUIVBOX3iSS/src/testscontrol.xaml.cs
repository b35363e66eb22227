using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for TestsControl.xaml
    /// </summary>
    public partial class TestsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestsControl"/> class.
        /// </summary>
        public TestsControl()
        {
            // Loads the tab layout from XAML, holding the Brake Test and Lap Timing pages. This
            // class adds no logic of its own.
            InitializeComponent();
        }
    }
}
