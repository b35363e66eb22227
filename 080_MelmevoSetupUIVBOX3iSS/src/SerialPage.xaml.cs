using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX3iSS
{
    /// <summary>
    /// Interaction logic for SerialPage.xaml
    /// </summary>
    public partial class SerialPage : UserControl
    {
        /// <summary>
        /// Builds the serial page from its XAML.
        /// </summary>
        public SerialPage()
        {
            InitializeComponent();
        }
    }
}
